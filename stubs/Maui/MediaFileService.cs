// The net10.0 counterpart of Services/MediaFileService.cs (which writes to Android's media
// store): saves a captured photo or video into the user's Pictures or Videos folder here.
using Presentaion.MAUI.Helpers;
using Presentaion.MAUI.Services.Interfaces;

namespace Presentaion.MAUI.Services
{
    public class MediaFileService : IMediaFileService
    {
        public string SaveToGallery(FileBase file, bool isImage)
        {
            FileInfo info = new(file.FullPath);
            if (!info.Exists) { return null; }

            string fileName = $"{(isImage ? MConstantHelper.PREFIX_IMG : MConstantHelper.PREFIX_VID)}{info.LastWriteTime.ToString(MConstantHelper.DATE_PATTERN_FILENAME)}{info.Extension}";
            string gallery = Environment.GetFolderPath(isImage ? Environment.SpecialFolder.MyPictures : Environment.SpecialFolder.MyVideos, Environment.SpecialFolderOption.Create);
            if (string.IsNullOrEmpty(gallery)) { gallery = Path.Combine(Common.XSetting.DataPath, "Gallery"); }
            Directory.CreateDirectory(gallery);
            info.CopyTo(Path.Combine(gallery, fileName), true);
            return fileName;
        }
    }
}
