/*
 * Chooses the image resource name for an entry in a file list. Folders get the shared folder icon
 * from MConstantHelper. Files are matched by lowercased extension to a few type icons, with a
 * generic fallback. Every name gains a dark suffix when the app's requested theme is dark.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace Presentaion.MAUI.Helpers
{
    /// <summary>
    /// IconHelperクラス。
    /// </summary>
    public class IconHelper
    {
        private const string ICON_FILE = "icon_file";
        private const string ICON_FILE_TXT = "icon_file_txt";
        private const string ICON_FILE_PDF = "icon_file_pdf";
        private const string ICON_FILE_DOC = "icon_file_doc";
        private const string ICON_FILE_PPT = "icon_file_ppt";
        private const string ICON_FILE_MOVIE = "filled_movie";
        private const string ICON_FILE_DARK = "_dark";

        private const string EXTENSION_TXT = ".txt";
        private const string EXTENSION_PDF = ".pdf";
        private const string EXTENSION_DOC = ".doc";
        private const string EXTENSION_DOCX = ".docx";
        private const string EXTENSION_PPT = ".ppt";
        private const string EXTENSION_PPTX = ".pptx";
        private const string EXTENSION_MOV = ".mov";
        private const string EXTENSION_MP4 = ".mp4";

        public static string GetFileIcon(string fileName, bool isDirectory)
        {
            string icon;
            if (isDirectory)
            {
                icon = MConstantHelper.ICON_FOLDER;
            }
            else
            {
                // A name whose extension is ".PDF" is lowercased to ".pdf" and maps to
                // "icon_file_pdf". ".doc" and ".docx" share one icon, as do ".ppt"/".pptx" and
                // ".mov"/".mp4". An unlisted extension such as ".zip" falls to "icon_file".
                icon = Common.Helpers.StringHelper.GetExtension(fileName).ToLower() switch
                {
                    EXTENSION_TXT => ICON_FILE_TXT,
                    EXTENSION_PDF => ICON_FILE_PDF,
                    EXTENSION_DOC or EXTENSION_DOCX => ICON_FILE_DOC,
                    EXTENSION_PPT or EXTENSION_PPTX => ICON_FILE_PPT,
                    EXTENSION_MOV or EXTENSION_MP4 => ICON_FILE_MOVIE,
                    _ => ICON_FILE
                };
            }
            // The suffix is added for folders too, so a directory under a dark theme gives
            // "outline_folder_dark".
            if (AppTheme.Dark == Microsoft.Maui.Controls.Application.Current.RequestedTheme)
            {
                icon += ICON_FILE_DARK;
            }
            return icon;
        }
    }
}
