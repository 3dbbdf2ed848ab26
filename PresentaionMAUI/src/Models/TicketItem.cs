/*
 * Represents one share ticket, built either from an existing server TicketInfo (through GetList or
 * Detail) or from a RemoteFileItem when a new share is being set up. The two paths fill different
 * fields. Existing tickets derive the name, parent path and summary lazily from TicketInfo. New
 * ones copy the name, parent path and icon from the file item and have no TicketInfo. Release
 * sends the current settings to ITicketService, and for an existing ticket it includes the access
 * code.
 */
using Common;
using Common.Helpers;
using Common.Models;
using Common.Services;
using Presentaion.MAUI.Helpers;

namespace Presentaion.MAUI.Models;

/// <summary>
/// 分享项目
/// </summary>
public class TicketItem : BindableObject
{
    /// <summary>
    /// 分享物体的名称
    /// </summary>
    private string _name;

    /// <summary>
    /// 文件的父目录完整路径
    /// </summary>
    private string _parentPath;

    /// <summary>
    /// 图片的缓存图片
    /// </summary>
    private ImageSource _thumbnail;

    /// <summary>
    /// 文件夹的图标
    /// </summary>
    private ImageSource _icon;

    /// <summary>
    /// ticketItem 的概演
    /// </summary>
    private string _summary;

    /// <summary>
    /// accessPassword
    /// </summary>
    private string _accessPassword;

    /// <summary>
    /// 分享模式
    /// </summary>
    private ShareKind _shareKind;

    /// <summary>
    /// 是否为图片
    /// </summary>
    private readonly bool _isImage;

    /// <summary>
    /// 仅限获取已存在 ticketItem 时携带的属性，新建时不会携带该属性
    /// </summary>
    public TicketInfo TicketInfo { get; }

    /// <summary>
    /// 分享的物体名称
    /// </summary>
    public string Name
    {
        get
        {
            if (string.IsNullOrEmpty(_name))
            {
                // This is only needed for items built from a TicketInfo. The RemoteFileItem
                // constructor sets _name up front.
                _name = Path.GetFileName(TicketInfo.FilePath);
            }

            return _name;
        }
    }

    /// <summary>
    /// 分享物体的父目录完整路径
    /// </summary>
    public string ParentPath
    {
        get
        {
            if (string.IsNullOrEmpty(_parentPath))
            {
                _parentPath = Path.GetDirectoryName(TicketInfo.FilePath);
            }

            return _parentPath;
        }
    }

    /// <summary>
    /// 用于显示的图标
    /// </summary>
    public ImageSource Icon
    {
        get
        {
            // A thumbnail that is already resolved wins over the icon. Images keep asking the
            // cache until a thumbnail path comes back.
            if (!ImageSource.IsNullOrEmpty(_thumbnail))
            {
                return _thumbnail;
            }

            if (_isImage)
            {
                // The version argument is 0, unlike RemoteFileItem, which passes the modified
                // time. The path is the stored ticket path or, for a new share, the parent path
                // joined with the name.
                _thumbnail = CacheHelper.Default.GetThumbnailPath(TicketInfo?.FilePath ?? Path.Combine(ParentPath, Name),
                    0, () => { OnPropertyChanged(); });
                if (!ImageSource.IsNullOrEmpty(_thumbnail))
                {
                    return _thumbnail;
                }
            }

            if (!ImageSource.IsNullOrEmpty(_icon))
            {
                return _icon;
            }

            // When copied from a RemoteFileItem, _icon is already set from its string Icon through
            // ImageSource's implicit conversion from string. Otherwise a file-type icon is looked
            // up and stored here.
            _icon = IconHelper.GetFileIcon(Name, IsDirectory);
            return _icon;
        }
    }

    /// <summary>
    /// 访问密码
    /// </summary>
    public string AccessPassword
    {
        get { return _accessPassword; }
        set
        {
            _accessPassword = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// 是否为文件夹
    /// </summary>
    public bool IsDirectory { get; }

    /// <summary>
    /// 最大访问次数
    /// </summary>
    public string AccessCountLimit { get; set; }

    /// <summary>
    /// 最长访问时间
    /// </summary>
    public string AccessDateLimit { get; set; }

    /// <summary>
    /// 分享的模式
    /// </summary>
    public ShareKind ShareKind
    {
        get { return _shareKind; }
        set
        {
            _shareKind = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// ticketItem 的概演
    /// </summary>
    public string Summary
    {
        get
        {
            // Only existing tickets have a summary. For a new share this stays null.
            if (TicketInfo != null && string.IsNullOrEmpty(_summary))
            {
                _summary = StringHelper.GetTicketSummary(TicketInfo);
            }

            return _summary;
        }
    }

    #region 初始化部分

    /// <summary>
    /// 初始化
    /// </summary>
    private TicketItem(TicketInfo ticketInfo)
    {
        TicketInfo = ticketInfo;
        IsDirectory = ticketInfo.IsDirectory;
        if (IsDirectory)
        {
            // Only folder tickets carry a share mode, so file tickets keep the enum's default
            // value.
            ShareKind = ticketInfo.ShareKind;
        }

        // The image check looks only at the MIME type guessed from the path's extension.
        _isImage = MimeTypeHelper.MimeTypeIsImage(MimeTypeHelper.GetMimeType(ticketInfo.FilePath));
        AccessPassword = ticketInfo.AccessPassword;
        AccessCountLimit = ticketInfo.AccessCountLimit;
        AccessDateLimit = ticketInfo.AccessDateLimit;
    }

    /// <summary>
    /// 初始化
    /// </summary>
    public TicketItem(RemoteFileItem remoteFile)
    {
        _name = remoteFile.Name;
        // The parent path is the directory part of the remote href. Together with Name, it
        // rebuilds the full path in Release and Icon.
        _parentPath = Path.GetDirectoryName(remoteFile.Href);
        _icon = remoteFile.Icon;
        IsDirectory = remoteFile.IsDirectory;
        if (IsDirectory)
        {
            // A new folder share starts as download-only until the user changes it.
            ShareKind = ShareKind.ONLY_DOWNLOAD;
        }

        _isImage = MimeTypeHelper.MimeTypeIsImage(MimeTypeHelper.GetMimeType(_name));
    }

    /// <summary>
    /// 将 ticketItem 发布给服务器
    /// </summary>
    public async Task<TResponse> Release()
    {
        var request = new TRequest();
        // For a new share there is no TicketInfo, so AccessCode is sent as null.
        request.Body.FilePath = TicketInfo?.FilePath ?? Path.Combine(ParentPath, Name);
        request.Body.AccessCode = TicketInfo?.AccessCode;
        request.Body.AccessPassword = AccessPassword;
        request.Body.AccessDateLimit = AccessDateLimit;
        // Folders send the share mode as its numeric value in string form, and no count limit.
        // Files send the access count limit instead of a share mode.
        if (IsDirectory)
        {
            request.Body.FileFolderFlag = (int)NodeType.FOLDER;
            request.Body.ShareKind = ((int)ShareKind).ToString();
        }
        else
        {
            request.Body.FileFolderFlag = (int)NodeType.FILE;
            request.Body.AccessCountLimit = AccessCountLimit;
        }

        return await Application.ServiceProvider.Instance.Get<ITicketService>().Release(request);
    }
    #endregion

    /// <summary>
    /// 获取全部 ticketItems
    /// </summary>
    public static async Task<TResponse> GetList(Action<List<TicketItem>> callback)
    {
        var ticketItems = new List<TicketItem>();
        // The callback fills the list with a wrapper for each ticket, but the caller's callback
        // gets the list only when the response is OK. The response is returned in every case.
        var response = await TicketInfo.GetList(tickets =>
        {
            foreach (var ticket in tickets)
            {
                ticketItems.Add(new TicketItem(ticket));
            }
        });

        if (Status.OK == response.Code)
        {
            callback?.Invoke(ticketItems);
        }

        return response;
    }

    /// <summary>
    /// 获取指定 ticketItems
    /// </summary>
    public static async Task<TResponse> Detail(string href, Action<List<TicketItem>> callback)
    {
        var ticketItems = new List<TicketItem>();
        // Works like GetList, but asks for the tickets of one href.
        var response = await TicketInfo.Detail(href, tickets =>
        {
            foreach (var ticket in tickets)
            {
                ticketItems.Add(new TicketItem(ticket));
            }
        });

        if (Status.OK == response.Code)
        {
            callback?.Invoke(ticketItems);
        }

        return response;
    }
}
