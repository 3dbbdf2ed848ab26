/*
 * Copies a local photo or video into Android's shared media store. A gallery name is built from
 * the file's last write time, and a row with that name and the file's content type is inserted
 * into the image or video collection. The file's bytes are then streamed into that row, and the
 * name is returned.
 */
using Presentaion.MAUI.Helpers;
using Presentaion.MAUI.Services.Interfaces;

namespace Presentaion.MAUI.Services
{
    public class MediaFileService : IMediaFileService
    {
        /// <summary>
        /// Returns null when the file does not exist, otherwise the generated gallery name.
        /// </summary>
        public string SaveToGallery(FileBase file, bool isImage)
        {
            Android.Net.Uri target;
            FileInfo info = new(file.FullPath);
            // A missing file returns before any media store row is inserted.
            if (!info.Exists) { return null; }

            // Same IMG_/VID_ and timestamp pattern as instant upload, taken from the file's last
            // write time.
            string fileName = $"{(isImage ? MConstantHelper.PREFIX_IMG : MConstantHelper.PREFIX_VID)}{info.LastWriteTime.ToString(MConstantHelper.DATE_PATTERN_FILENAME)}{info.Extension}";

            Android.Content.ContentValues cv = new();
            cv.Put(Android.Provider.MediaStore.MediaColumns.MimeType, file.ContentType);
            cv.Put(Android.Provider.MediaStore.MediaColumns.Title, fileName);
            cv.Put(Android.Provider.MediaStore.MediaColumns.DisplayName, fileName);
            Android.Content.ContentResolver cr = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity.ContentResolver;
            if (isImage)
            {
                // Insert gives the content URI of the new row, which receives the copied bytes
                // below.
                target = cr.Insert(Android.Provider.MediaStore.Images.Media.ExternalContentUri, cv);
            }
            else { target = cr.Insert(Android.Provider.MediaStore.Video.Media.ExternalContentUri, cv); }

            using (Stream input = info.OpenRead())
            using (Stream output = cr.OpenOutputStream(target))
            {
                input.CopyTo(output);
            }

            // The caller gets the generated display name, not the content URI.
            return fileName;
        }
    }
}
