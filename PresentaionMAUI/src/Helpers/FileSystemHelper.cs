/*
 * Copies a file obtained through MAUI storage into a local folder under a given name. The copy
 * keeps the source's last-write time, and the method returns the new path, or null on failure.
 */
using Microsoft.Maui.Storage;
using System.IO;

namespace Presentaion.MAUI.Helpers
{
    /// <summary>
    /// FlieSystemHelperクラス。
    /// </summary>
    public class FileSystemHelper
    {
        /// <summary>
        /// スラット：名前空間下、外部ファイル持込。
        /// </summary>
        /// <param name="file">対象ファイル。</param>
        /// <param name="localDir">格納用フォルダー。</param>
        /// <param name="alias">ファイル名。</param>
        /// <returns>格納先パス（失敗時はnull）。</returns>
        public static async Task<string> CopyFileFromFileBase(FileBase file, string localDir, string alias)
        {
            try
            {
                // FileMode.Create replaces any file already present at localDir/alias.
                var localPath = Path.Combine(localDir, alias);
                using (var stream = await file.OpenReadAsync())
                using (var localFileStream = new FileStream(localPath, FileMode.Create, FileAccess.ReadWrite))
                {
                    stream.CopyTo(localFileStream);
                }
                // The time is read from the source's FullPath, so the copy carries the original
                // timestamp rather than the time of copying.
                File.SetLastWriteTime(localPath, File.GetLastWriteTime(file.FullPath));
                return localPath;
            }
            catch (Exception)
            {
                // Any failure, whether in opening, copying or setting the time, yields null
                // instead of an exception.
                return null;
            }
        }
    }
}
