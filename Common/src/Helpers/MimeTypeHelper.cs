/*
 * Maps the extension of a file name to a MIME type through a fixed table, and tells whether a MIME
 * type is an image. An extension missing from the table, no extension at all, or a null name gives
 * null.
 */
using System.Collections.Generic;
using System.IO;

namespace Common.Helpers
{
    public static class MimeTypeHelper
    {
        /// <summary>
        /// OrdinalIgnoreCase lets PHOTO.JPG and photo.jpg both give image/jpeg.
        /// </summary>
        private static readonly Dictionary<string, string> MimeTypes = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase)
        {
            { ".txt", "text/plain" }, { ".csv", "text/csv" }, { ".html", "text/html" }, { ".htm", "text/html" },
            { ".xml", "text/xml" }, { ".json", "application/json" }, { ".pdf", "application/pdf" },
            { ".zip", "application/zip" }, { ".doc", "application/msword" }, { ".xls", "application/vnd.ms-excel" },
            { ".ppt", "application/vnd.ms-powerpoint" },
            { ".docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" },
            { ".xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" },
            { ".pptx", "application/vnd.openxmlformats-officedocument.presentationml.presentation" },
            { ".jpg", "image/jpeg" }, { ".jpeg", "image/jpeg" }, { ".png", "image/png" }, { ".gif", "image/gif" },
            { ".bmp", "image/bmp" }, { ".webp", "image/webp" }, { ".heic", "image/heic" },
            { ".mp3", "audio/mpeg" }, { ".wav", "audio/wav" }, { ".m4a", "audio/mp4" },
            { ".mp4", "video/mp4" }, { ".mov", "video/quicktime" }, { ".avi", "video/x-msvideo" },
        };

        public static string GetMimeType(string name)
        {
            // Path.GetExtension keeps the dot and takes only the last part, so report.final.PDF
            // gives .PDF and maps to application/pdf; a name without an extension gives an empty
            // string, which matches no key.
            return MimeTypes.TryGetValue(Path.GetExtension(name ?? string.Empty), out var mimeType) ? mimeType : null;
        }

        /// <summary>
        /// Null gives false; the prefix must be lower case, as it is for every image type in the
        /// table.
        /// </summary>
        public static bool MimeTypeIsImage(string mimeType) => mimeType?.StartsWith("image/") ?? false;
    }
}
