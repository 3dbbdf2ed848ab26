/*
 * Upload, download, copy and sync task contracts, each adding nothing to IWork.
 */
using Application.Interfaces;

namespace Common.Tasks
{
    public interface IUploadTask : IWork
    {
    }

    public interface IDownloadTask : IWork
    {
    }

    public interface ICopyTask : IWork
    {
    }

    public interface ISyncTask : IWork
    {
    }
}
