/*
 * Keeps a local folder and the remote tree under /Sync/ in step, in both directions, on a
 * background thread. Run stores the cancellation source and queues TaskExecutor, which loads the
 * local base and account id into fields that every helper reads, then starts the walk at
 * SyncDirectory. SyncDirectory and SyncRemote recurse into each other: each remote child is
 * handled first, through SyncDirectory or SyncFile, and then local entries with no remote twin are
 * uploaded or deleted. A per-account status store decides whether an item found on one side only
 * is new or was deleted on the other side, and the helpers poll the cancellation source between
 * steps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Application;
using Application.Infrastructure.ThreadPool;
using Application.Interfaces;
using Common.Helpers;
using Common.Models;
using Common.Services;
using Domain.Models;
using Newtonsoft.Json.Linq;

namespace Common.Tasks
{
    public class SyncTask : ISyncTask
    {
        /// <summary>
        /// Read by every helper. Cancellation is seen only at the IsCancellationRequested checks
        /// between steps.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Overwritten from the payload by each TaskExecutor call, and read by ToLocalPath.
        /// </summary>
        private string _localSyncBase;
        /// <summary>
        /// Account key for every sync-status record. SyncFile's resume lookup uses
        /// XSetting.Config.CurrentId instead.
        /// </summary>
        private int _accountId;
        /// <summary>
        /// Returns true as soon as the work is queued, and the sync runs later on the thread pool.
        /// The context must expose CTSource, plus a Payload whose Body has LocalSyncBase and
        /// AccountId.
        /// </summary>
        public bool Run(dynamic context)
        {
            _cancellationTokenSource = context.CTSource;
            ServiceProvider.Instance.Get<IThreadPool>().AddWorkItem(new WaitCallback(TaskExecutor), context);

            return true;
        }

        private void TaskExecutor(dynamic context)
        {
            // Body is read dynamically and is later cast to IDictionary, so a missing
            // LocalSyncBase or AccountId fails here with a binder exception.
            dynamic payload = context.Payload;
            _localSyncBase = payload.Body.LocalSyncBase;
            _accountId = payload.Body.AccountId;

            // This callback only logs. Stopping the work is left to the checks inside the walk.
            CancellationTokenRegistration registration = _cancellationTokenSource.Token.Register(() =>
            {
                LoggerHelper.Info(string.Format("Task has been cancelled: Payload=[ {0} ]", payload));
            });

            try
            {
                // The lambda is not awaited, so TaskExecutor returns and its finally block runs
                // once the task is scheduled.
                Task.Run(async () =>
                {
                    LoggerHelper.Info("Sync Start");
                    try
                    {
                        // The root starts with the current time as its stamp, so its listing is
                        // fetched unless the folder was written in that same second. An
                        // IOException ends the whole walk, but Finish is still logged.
                        await SyncDirectory(SYNC_BASE_HREF, DateTime.Now.TruncateSecond().Ticks);
                    }
                    catch (IOException)
                    {
                    }

                    LoggerHelper.Info("Sync Finish");
                    // OnCompleted is optional, and ContainsKey avoids a binder exception when it
                    // is absent. It runs even after cancellation or an IOException.
                    if (((IDictionary<string, object>)payload.Body).ContainsKey("OnCompleted"))
                    {
                        dynamic onCompleted = payload.Body.OnCompleted;
                        onCompleted?.Invoke();
                    }
                });
            }
            finally
            {
                registration.Dispose();
            }
        }

        /// <summary>
        /// ToLocalPath strips exactly this many characters (6) from every href, so each href must
        /// begin with this prefix.
        /// </summary>
        public const string SYNC_BASE_HREF = "/Sync/";

        /// <summary>
        /// Reconciles one directory. update is the remote time in ticks, or the start time for the
        /// root. If it equals the local folder's truncated last-write time, the folder counts as
        /// unchanged and only its status is recorded again.
        /// </summary>
        private async Task SyncDirectory(string href, long update)
        {
            if (_cancellationTokenSource.IsCancellationRequested)
            {
                return;
            }

            LoggerHelper.Debug("SyncDirectory:" + href);
            try
            {
                string localPath = ToLocalPath(href);
                if (localPath == null)
                {
                    LoggerHelper.Warn("Skipping path outside sync folder:" + href);
                    return;
                }

                var localDirectory = new DirectoryInfo(localPath);
                if (localDirectory.Exists)
                {
                    long lastWriteTime = localDirectory.LastWriteTime.TruncateSecond().Ticks;
                    if (update != lastWriteTime)
                    {
                        // SyncRemote has already synced every remote child when it returns. A null
                        // result means the listing failed or cancellation was seen, so the local
                        // pass and the status write are skipped.
                        List<dynamic> remoteList = await SyncRemote(href);
                        if (remoteList == null)
                        {
                            return;
                        }

                        FileSystemInfo[] localList = localDirectory.GetFileSystemInfos("*", SearchOption.TopDirectoryOnly);
                        foreach (FileSystemInfo info in localList)
                        {
                            if (_cancellationTokenSource.IsCancellationRequested)
                            {
                                return;
                            }

                            try
                            {
                                bool isDirectory = info.Attributes.HasFlag(FileAttributes.Directory);
                                // A local entry matches a remote one by name (culture-sensitive
                                // CompareTo) and by kind, so a file and a folder with the same
                                // name do not match. Matched entries were already handled by
                                // SyncRemote.
                                dynamic remoteInfo = remoteList.Find(remote => 0 == info.Name.CompareTo(remote.Name) && remote.IsDirectory == isDirectory);
                                if (remoteInfo != null)
                                {
                                    remoteList.Remove(remoteInfo);
                                    continue;
                                }

                                // Builds the remote href for a local-only entry: "/Sync/docs/"
                                // plus "a.txt" gives "/Sync/docs/a.txt". Any backslashes that
                                // Path.Combine adds are turned into slashes.
                                string fileName = Path.Combine(href, info.Name).Replace('\\', '/');
                                TResponse response = await GetSyncStatus(fileName, isDirectory);
                                // A failed status lookup abandons the rest of this directory, not
                                // just this entry.
                                if (Status.NG == response.Code || _cancellationTokenSource.IsCancellationRequested)
                                {
                                    return;
                                }
                                else if (response.Body != null)
                                {
                                    // There is a record but no remote entry, which the code treats
                                    // as deleted on the server. The local copy is removed,
                                    // recursively for folders, and then its record.
                                    if (isDirectory)
                                    {
                                        (info as DirectoryInfo).Delete(true);
                                    }
                                    else
                                    {
                                        info.Delete();
                                    }
                                    await DeleteSyncStatus(fileName, isDirectory);
                                }
                                else
                                {
                                    // There is no record, so the entry is new locally. It is
                                    // uploaded under this directory, folders with all their
                                    // contents.
                                    await UploadItem(info, href);
                                }
                            }
                            catch (IOException)
                            {
                            }
                        }
                        if (_cancellationTokenSource.IsCancellationRequested)
                        {
                            return;
                        }

                        // Example: update 100 and local 90 set the folder to 100 and record 100,
                        // while update 80 and local 90 record 90. A failure to set the time is
                        // ignored, and update is still recorded.
                        if (update > lastWriteTime)
                        {
                            try
                            {
                                localDirectory.LastWriteTime = new DateTime(update, DateTimeKind.Local);
                            }
                            catch (IOException)
                            {
                            }
                        }
                        else
                        {
                            update = lastWriteTime;
                        }
                    }
                    // Reached both when the stamps matched and after a full pass.
                    await SetSyncStatus(href, true, update);
                }
                else
                {
                    // The folder exists remotely but not locally. A record means it was synced and
                    // then removed locally, so it is deleted on the server. No record means it is
                    // new remotely, so it is downloaded with its contents.
                    TResponse response = await GetSyncStatus(href, true);
                    if (Status.NG == response.Code || _cancellationTokenSource.IsCancellationRequested)
                    {
                        return;
                    }
                    else if (response.Body != null)
                    {
                        await DeleteItem(href, true);
                    }
                    else
                    {
                        await DownLoadItem(href, 0, true, update);
                    }
                }
            }
            catch (PathTooLongException e)
            {
                // Only this directory is abandoned, and the caller's loop carries on.
                LoggerHelper.Warn(e.Message);
            }
        }

        /// <summary>
        /// Compares the remote ticks with the local truncated last-write ticks. A newer remote time
        /// downloads, a newer local time uploads, and equal times do nothing and write no status.
        /// </summary>
        private async Task SyncFile(string href, long size, long update)
        {
            string localPath = ToLocalPath(href);
            if (localPath == null)
            {
                LoggerHelper.Warn("Skipping path outside sync folder:" + href);
                return;
            }

            var localFile = new FileInfo(localPath);
            if (localFile.Exists)
            {
                if (update > localFile.LastWriteTime.TruncateSecond().Ticks)
                {
                    await DownLoadItem(href, size, false, update);
                }
                else if (update < localFile.LastWriteTime.TruncateSecond().Ticks)
                {
                    // The local file looks newer, but a ResumeInfo for this href and local target
                    // sends it back to DownLoadItem instead of uploading it.
                    var request = new TRequest();
                    request.Body.AccountId = XSetting.Config.CurrentId;
                    request.Body.FilePath = href;
                    request.Body.Target = localFile.FullName;

                    TResponse response = await ServiceProvider.Instance.Get<ISqliteService>().GetResumeInfo(request);
                    if (response.Body is ResumeInfo)
                    {
                        await DownLoadItem(href, size, false, update);
                    }
                    else
                    {
                        // The upload target is the parent href: "/Sync/docs/a.txt" gives
                        // "/Sync/docs". GetDirectoryName can return backslashes, hence the
                        // Replace.
                        string target = Path.GetDirectoryName(href).Replace('\\', '/');
                        await UploadItem(localFile, target);
                    }
                }
            }
            else
            {
                TResponse response = await GetSyncStatus(href, false);
                // Any non-OK code stops here, not only NG as in SyncDirectory.
                if (Status.OK != response.Code)
                {
                    return;
                }

                // A record with no local file counts as deleted locally, so the server copy is
                // removed. With no record the file is new remotely and is downloaded.
                if (response.Body != null)
                {
                    await DeleteItem(href, false);
                }
                else
                {
                    await DownLoadItem(href, size, false, update);
                }
            }
        }

        /// <summary>
        /// Lists a remote directory and syncs each child before adding it to the result, so the
        /// walk is depth-first. Returns null on an NG code or on cancellation. Other non-OK codes
        /// still parse the body.
        /// </summary>
        private async Task<List<dynamic>> SyncRemote(string href)
        {
            var request = new TRequest();
            request.Body.Href = href;
            TResponse response = await ServiceProvider.Instance.Get<IBasicService>().GetList(request);
            if (Status.NG == response.Code)
            {
                return null;
            }

            var list = new List<dynamic>();
            // Expects response.items[] with name, href and prop.datetime/contenttype/actualsize. A
            // missing key or a date or size that cannot be parsed throws up through the recursion.
            foreach (JObject item in JObject.Parse(response.Body)["response"]["items"])
            {
                if (_cancellationTokenSource.IsCancellationRequested)
                {
                    return null;
                }

                dynamic data = new System.Dynamic.ExpandoObject();
                data.Name = item["name"].ToString();
                data.Href = item["href"].ToString();
                data.Update = DateTime.Parse(item["prop"]["datetime"].ToString()).Ticks;
                // Only the content type httpd/unix-directory marks a folder; anything else is a
                // file.
                data.IsDirectory = "httpd/unix-directory".Equals(item["prop"]["contenttype"].ToString());

                if (data.IsDirectory)
                {
                    await SyncDirectory(data.Href, data.Update);
                }
                else
                {
                    await SyncFile(data.Href, long.Parse(item["prop"]["actualsize"].ToString()), data.Update);
                }
                list.Add(data);
            }

            return list;
        }

        /// <summary>
        /// Uploads to target/name and records the local truncated last-write time. A folder is
        /// created remotely first and then filled child by child. A failed Mkdir skips the subtree
        /// and its record.
        /// </summary>
        private async Task UploadItem(FileSystemInfo info, string target)
        {
            if (_cancellationTokenSource.IsCancellationRequested)
            {
                return;
            }

            string href = Path.Combine(target, info.Name).Replace('\\', '/');

            LoggerHelper.Debug("Uploading:" + href);
            bool isDirectory = info.Attributes.HasFlag(FileAttributes.Directory);
            if (isDirectory)
            {
                var request = new TRequest();
                request.Body.Href = href;
                TResponse response = await ServiceProvider.Instance.Get<IBasicService>().Mkdir(request);
                if (Status.OK != response.Code)
                {
                    return;
                }

                foreach (FileSystemInfo item in (info as DirectoryInfo).GetFileSystemInfos("*", SearchOption.TopDirectoryOnly))
                {
                    await UploadItem(item, href);
                }
            }
            else
            {
                // A synchronous helper, passed 3 for its retries. On failure no record is written,
                // so the next run sees the file as new again.
                TResponse response = UploadHelper.UploadFileRetry(info.FullName, target, null, null, 3);
                if (Status.OK != response.Code)
                {
                    return;
                }
            }
            await SetSyncStatus(href, isDirectory, info.LastWriteTime.TruncateSecond().Ticks);
        }

        /// <summary>
        /// Mirrors a remote file or folder locally, then records its status at update.
        /// </summary>
        private async Task DownLoadItem(string href, long size, bool isDirectory, long update)
        {
            if (_cancellationTokenSource.IsCancellationRequested)
            {
                return;
            }

            LoggerHelper.Debug("DownLoading:" + href);
            string local = ToLocalPath(href);
            if (local == null)
            {
                LoggerHelper.Warn("Skipping path outside sync folder:" + href);
                return;
            }
            if (isDirectory)
            {
                LoggerHelper.Debug("CreateDirectory:" + local);
                DirectoryInfo directory = Directory.CreateDirectory(local);

                var request = new TRequest();
                request.Body.Href = href;
                TResponse response = await ServiceProvider.Instance.Get<IBasicService>().GetList(request);
                if (Status.NG == response.Code)
                {
                    return;
                }

                foreach (JObject item in JObject.Parse(response.Body)["response"]["items"])
                {
                    // Each child is downloaded outright, without the status or timestamp checks
                    // that SyncDirectory makes.
                    await DownLoadItem(item["href"].ToString(), long.Parse(item["prop"]["actualsize"].ToString()), "httpd/unix-directory".Equals(item["prop"]["contenttype"].ToString()), DateTime.Parse(item["prop"]["datetime"].ToString()).Ticks);
                }
                // Set after the children are written, because creating them changes the folder's
                // last-write time, and SyncDirectory compares that time with the remote one.
                directory.LastWriteTime = new DateTime(update, DateTimeKind.Local);
                directory.CreationTime = directory.LastWriteTime;
            }
            else
            {
                // The remote time is passed as a local-kind DateTime string, and 3 is passed for
                // the retries.
                TResponse response = await DownloadHelper.DownloadFileRetry(href, size, new DateTime(update, DateTimeKind.Local).ToString(), local, null, 3);
                if (Status.OK != response.Code)
                {
                    return;
                }
            }
            // Failed listings or downloads return earlier and leave no record.
            await SetSyncStatus(href, isDirectory, update);
        }

        /// <summary>
        /// Returns null when the mapped path would leave _localSyncBase. Both paths are made
        /// absolute and end in a separator, so base C:\data accepts C:\data\a but not C:\data2\a.
        /// Example: "/Sync/a/../../x" resolves to C:\x\ and is rejected, while "/Sync/" maps to the
        /// base itself. The combined path is returned unnormalised.
        /// </summary>
        private string ToLocalPath(string href)
        {
            // Removes the first six characters without checking that they are /Sync/, and a
            // shorter href throws. A rooted remainder replaces the base in Path.Combine, and the
            // prefix test then judges it like any other path.
            string local = Path.Combine(_localSyncBase, href.Remove(0, SYNC_BASE_HREF.Length));
            string separator = Path.DirectorySeparatorChar.ToString();
            // An empty base falls back to the current directory, because GetFullPath rejects an
            // empty string.
            string root = Path.GetFullPath(string.IsNullOrEmpty(_localSyncBase) ? "." : _localSyncBase);
            if (!root.EndsWith(separator))
            {
                root += separator;
            }

            string full = Path.GetFullPath(string.IsNullOrEmpty(local) ? "." : local);
            if (!full.EndsWith(separator))
            {
                full += separator;
            }

            // The comparison is ordinal, so the prefix test is case-sensitive.
            return full.StartsWith(root, StringComparison.Ordinal) ? local : null;
        }

        /// <summary>
        /// If the server delete fails, the record stays, and the next run takes the same branch
        /// again.
        /// </summary>
        private async Task DeleteItem(string href, bool isDirectory)
        {
            if (_cancellationTokenSource.IsCancellationRequested)
            {
                return;
            }

            LoggerHelper.Debug("Deleting:" + href);
            var request = new TRequest();
            request.Body.Href = href;
            TResponse response = await ServiceProvider.Instance.Get<IBasicService>().Delete(request);
            if (Status.OK != response.Code)
            {
                return;
            }

            response = await DeleteSyncStatus(href, isDirectory);
            if (Status.OK != response.Code)
            {
                return;
            }
        }

        /// <summary>
        /// Callers treat a non-null Body as synced before and a null Body as never synced.
        /// </summary>
        private async Task<TResponse> GetSyncStatus(string fileName, bool isDirectory)
        {
            var request = new TRequest();
            request.Body.AccountId = _accountId;
            request.Body.FileName = fileName;
            request.Body.Type = SyncStatusType.Convert(isDirectory);
            return await ServiceProvider.Instance.Get<ISqliteService>().GetSyncStatus(request);
        }

        private async Task<TResponse> SetSyncStatus(string fileName, bool isDirectory, long updatedAt)
        {
            var request = new TRequest();
            request.Body.AccountId = _accountId;
            request.Body.FileName = fileName;
            request.Body.Type = SyncStatusType.Convert(isDirectory);
            request.Body.UpdatedAt = updatedAt;
            return await ServiceProvider.Instance.Get<ISqliteService>().SetSyncStatus(request);
        }

        /// <summary>
        /// After this the item counts as never synced, so if it still exists somewhere the next run
        /// will transfer it again.
        /// </summary>
        private async Task<TResponse> DeleteSyncStatus(string fileName, bool isDirectory)
        {
            TRequest request = new TRequest();
            request.Body.AccountId = _accountId;
            request.Body.FileName = fileName;
            request.Body.Type = SyncStatusType.Convert(isDirectory);
            return await ServiceProvider.Instance.Get<ISqliteService>().DeleteSyncStatus(request);
        }
    }
}
