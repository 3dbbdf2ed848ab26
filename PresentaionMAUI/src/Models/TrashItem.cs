/*
 * Wraps a RemoteFile for the trash list and forwards Delete and Restore to it. The file's modified
 * time is shown as the deletion date, and the directory of its href is shown as the original path.
 */
using Common.Models;

namespace Presentaion.MAUI.Models;

public class TrashItem : BindableObject
{
    private readonly RemoteFile _remoteFile;

    public TrashItem(RemoteFile remoteFile)
    {
        _remoteFile = remoteFile;
    }

    public RemoteFile RemoteFile => _remoteFile;

    public string Href => _remoteFile.Href;

    public string Name => _remoteFile.Name;

    public string DateDeleted => _remoteFile.DateModified;

    public string OriginalPath => Path.GetDirectoryName(Href);

    public long Size => _remoteFile.Size;

    public string ReadableSize => _remoteFile.ReadableSize;

    public bool IsDirectory => _remoteFile.IsDirectory;

    /// <summary>
    /// A null href is passed through unchanged to CompDelete.
    /// </summary>
    public async Task<TResponse> Delete(string href = default)
    {
        return await _remoteFile.CompDelete(href);
    }

    public async Task<TResponse> Restore(string href = default)
    {
        return await _remoteFile.Restore(href);
    }
}
