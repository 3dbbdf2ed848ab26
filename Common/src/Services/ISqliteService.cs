/*
 * Persistence calls for saved accounts, settings, bookmarks, backup settings, sync status, resume
 * info and cache info, every call asynchronous over the shared TRequest and TResponse.
 */
using Application.Interfaces;
using Common.Models;
using System.Threading.Tasks;

namespace Common.Services
{
    public interface ISqliteService : IService
    {
        /// <summary>
        /// Accounts support listing, adding, updating, deleting and choosing a default.
        /// </summary>
        Task<TResponse> GetAllAccounts(TRequest request);
        Task<TResponse> SetDefaultAccount(TRequest request);
        Task<TResponse> DelAccount(TRequest request);
        Task<TResponse> UpdAccount(TRequest request);
        Task<TResponse> AddNewAccount(TRequest request);
        Task<TResponse> GetSettings(TRequest request);
        Task<TResponse> UpdateSetting(TRequest request);
        Task<TResponse> DeleteSetting(TRequest request);
        /// <summary>
        /// Bookmarks, backup settings, sync status and resume info each follow a get, add or set,
        /// and delete pattern.
        /// </summary>
        Task<TResponse> GetBookmarks(TRequest request);
        Task<TResponse> DelBookmark(TRequest request);
        Task<TResponse> AddBookmark(TRequest request);
        Task<TResponse> GetBackupSettings(TRequest request);
        Task<TResponse> AddBackupSetting(TRequest request);
        Task<TResponse> DelBackupSetting(TRequest request);
        Task<TResponse> GetSyncStatus(TRequest request);
        Task<TResponse> SetSyncStatus(TRequest request);
        Task<TResponse> DeleteSyncStatus(TRequest request);
        Task<TResponse> GetResumeInfo(TRequest request);
        Task<TResponse> SetResumeInfo(TRequest request);
        Task<TResponse> DeleteResumeInfo(TRequest request);
        /// <summary>
        /// Cache info has set, delete and an old-entries query, but no single-entry getter.
        /// </summary>
        Task<TResponse> SetCacheInfo(TRequest request);
        Task<TResponse> DeleteCacheInfo(TRequest request);
        Task<TResponse> GetOldCacheInfos(TRequest request);
    }
}
