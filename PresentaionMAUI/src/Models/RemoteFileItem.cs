/*
 * Wraps a RemoteFile for binding in a file list, passing most properties straight through and
 * adding display values: a sort key, a localized size and type label, an icon and a preview path.
 * Icon and Preview may start background work through CacheHelper and raise a change notification
 * once it finishes, so the view reads them again. The Downloading flag is shared by Preview and
 * Download so that only one download per item runs at a time. Labels come from the
 * XSetting.Strings table.
 */
using Common;
using Common.Helpers;
using Common.Models;
using Presentaion.MAUI.Helpers;

namespace Presentaion.MAUI.Models;

public class RemoteFileItem : BindableObject
{
    private string _icon;
    private bool _downloading;
    private string _cachePath;
    private readonly string _mimeType;

    /// <summary>
    /// The MIME type is resolved once, from the file name first and the server's content type
    /// second. Directories leave it null, which makes IsPreviewable false for them.
    /// </summary>
    public RemoteFileItem(RemoteFile remoteFile)
    {
        RemoteFile = remoteFile;
        if (!IsDirectory)
        {
            _mimeType = MimeTypeHelper.GetMimeType(Name);
            if (string.IsNullOrEmpty(_mimeType))
            {
                _mimeType = RemoteFile.Contenttype;
            }
        }
    }

    /// <summary>
    /// 传递过来的 RemoteFile 对象
    /// </summary>
    public RemoteFile RemoteFile { get; }

    /// <summary>
    /// RemoteFile.Href
    /// </summary>
    public string Href => RemoteFile.Href;

    /// <summary>
    /// RemoteFile.Name
    /// </summary>
    public string Name => RemoteFile.Name;

    /// <summary>
    /// 用于排序的 Name 字段，目录名前则带有空格，初始化目录后面会带有两个空格
    /// </summary>
    public string NameForSorting
    {
        get
        {
            if (!RemoteFile.IsDirectory)
            {
                return Name;
            }

            // Leading spaces sort before letters in ordinal order, so "  a" (init dir) sorts
            // before " a" (directory), which sorts before "a" (file).
            return RemoteFile.IsInitDir ? $"  {Name}" : $" {Name}";
        }
    }

    /// <summary>
    /// 图标
    /// </summary>
    public string Icon
    {
        get
        {
            if (IsImage)
            {
                // Image items ask for the thumbnail on every read, keyed by the modified time in
                // ticks. The callback runs inside the Icon getter, so it raises a change for Icon
                // when the thumbnail is ready.
                _icon = CacheHelper.Default.GetThumbnailPath(Href, DateTime.Parse(DateModified).Ticks,
                    () => { OnPropertyChanged(); });
            }

            if (!string.IsNullOrEmpty(_icon))
            {
                return _icon;
            }

            // This is reached for non-images, or when no thumbnail path is available yet. The
            // result is stored, so later reads return it from the check above.
            _icon = IconHelper.GetFileIcon(Name, IsDirectory);
            return _icon;
        }
    }

    /// <summary>
    /// RemoteFile.DateModified
    /// </summary>
    public string DateModified => RemoteFile.DateModified;

    /// <summary>
    /// RemoteFile.Size
    /// </summary>
    public long Size => RemoteFile.Size;

    /// <summary>
    /// RemoteFile.ReadableSize
    /// </summary>
    public string ReadableSize => RemoteFile.ReadableSize.Replace(" B", $" {XSetting.Strings["common.text.byte"]}");

    /// <summary>
    /// 类型：文件夹或者文件
    /// </summary>
    public string FileType
    {
        get
        {
            if (IsDirectory)
            {
                return XSetting.Strings["common.text.folder"];
            }

            var extension = StringHelper.GetExtension(Name);
            if (string.IsNullOrEmpty(extension))
            {
                return XSetting.Strings["common.text.file"];
            }

            // For example, "report.pdf" gives the upper-case extension "PDF" followed by the
            // localized file word.
            return $"{extension.TrimStart('.').ToUpper()} {XSetting.Strings["common.text.file"]}";
        }
    }

    /// <summary>
    /// RemoteFile.IsDirectory
    /// </summary>
    public bool IsDirectory => RemoteFile.IsDirectory;

    /// <summary>
    /// RemoteFile.IsInitDir
    /// </summary>
    public bool IsInitDir => RemoteFile.IsInitDir;

    /// <summary>
    /// RemoteFile.IsImage
    /// </summary>
    public bool IsImage => RemoteFile.IsImage;

    /// <summary>
    /// 是否正在下载
    /// </summary>
    public bool Downloading
    {
        get { return _downloading; }
        set
        {
            _downloading = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// 下载缓存完成后的缓存路径，还没有下载完成将会自动下载并更新
    /// </summary>
    public string Preview
    {
        get
        {
            if (IsPreviewable && !Downloading)
            {
                // A stale cache path is not shown, and once a path has been stored it is kept
                // rather than replaced on later reads.
                var cacheStatus = CacheHelper.Default.GetCacheStatus(RemoteFile, out var cachePath);
                if (CacheStatus.OLD_CACHE != cacheStatus && string.IsNullOrEmpty(_cachePath))
                {
                    _cachePath = cachePath;
                }

                // Any status except CACHE triggers a refresh download; Downloading is set first
                // to stop repeated reads from starting more.
                if (CacheStatus.CACHE != cacheStatus)
                {
                    Downloading = true;
                    Task.Run(async () =>
                    {
                        var response = await CacheHelper.Default.Download(RemoteFile);
                        Downloading = false;
                        if (Status.OK == response.Code)
                        {
                            // Once the refreshed cache path is stored, the change notification
                            // makes the view read Preview again and pick it up.
                            _cachePath = response.Body.Cache;
                            OnPropertyChanged();
                        }
                    });
                }
            }

            return _cachePath;
        }
    }

    /// <summary>
    /// 是否可以预览
    /// </summary>
    public bool IsPreviewable
    {
        get
        {
            //如果不能识别类型则不能预览
            if (string.IsNullOrEmpty(_mimeType))
            {
                return false;
            }

            //如果当前设备没有连接互联网则看不了缩略图
            if (NetworkAccess.Internet != Connectivity.NetworkAccess)
            {
                return false;
            }

            //图片类型可以预览
            if (IsImage)
            {
                return true;
            }

            return false;
        }
    }

    public bool HasTicket => RemoteFile.HasTicket;

    /// <summary>
    /// 下载文件
    /// </summary>
    /// <param name="notifyProgress">下载进度，0 到 1 之间的比例</param>
    /// <returns>下载的结果</returns>
    public async Task<TResponse> Download(Func<float, bool> notifyProgress)
    {
        // When called on the UI thread, the method runs itself again on a worker thread. This
        // keeps the download and its progress callbacks off the main thread.
        if (MainThread.IsMainThread)
        {
            return await Task.Run(() => Download(notifyProgress));
        }

        // A download already running, from here or from Preview, makes this call return null
        // instead of starting another.
        if (Downloading)
        {
            return null;
        }

        Downloading = true;
        //开始下载
        var response = await CacheHelper.Default.Download(RemoteFile, (total, current) =>
        {
            // The progress is the fraction received, so 250 of 1000 bytes reports 0.25. When
            // current reaches total, or total is 0, it reports 1. The callback's bool result is
            // passed back to the cache download.
            return notifyProgress.Invoke(current < total ? (float)current / total : 1);
        });
        Downloading = false;

        return response;
    }

    /// <summary>
    /// 删除
    /// </summary>
    public async Task<TResponse> Delete()
    {
        return await RemoteFile.Delete();
    }
}
