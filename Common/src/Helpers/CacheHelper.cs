/*
 * Caches remote directory listings, downloaded files and image thumbnails on local disk, and
 * records each cached path through an SQLite service. Cached files go under the temp path in a
 * folder named by the MD5 of the parent directory, and thumbnails go into a flat folder keyed by
 * the MD5 of the full href. A cached copy counts as current when its last-write time, after
 * TruncateSecond, equals the remote modified ticks, so every writer stamps files with the remote
 * time. Init must run before Default is used. The constructor may start a thumbnail consumer loop
 * and an expiry loop, and both stop when Dispose cancels the shared token.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application;
using Common.Commands;
using Common.Models;
using Common.Services;
using Domain.Models;
using Newtonsoft.Json;

namespace Common.Helpers
{
    public class CacheHelper
    {
        /// <summary>
        /// File name under which a directory's listing JSON is stored, inside the same folder that
        /// holds that directory's cached files.
        /// </summary>
        private const string LIST_CACHE_NAME = ".list_cache";
        /// <summary>
        /// 30 × 60 × 1000 = 1,800,000 ms, so expired entries are purged every 30 minutes.
        /// </summary>
        private const int DELETE_OLD_CACHE_INTERVAL = 30 * 60 * 1000;
        /// <summary>
        /// Assigned only by Init.
        /// </summary>
        private static CacheHelper _instance;
        private readonly int _retentionDays;
        private readonly string _tempPath;
        private readonly string _thumbnailPath;
        private readonly string _thumbnailSize;
        private readonly BlockingCollection<DownloadThumbnailQueueItem> _downloadThumbnailQueue;
        /// <summary>
        /// Shared by both background loops, GetThumbnailPath and Dispose; once cancelled, no
        /// further thumbnails are queued or downloaded.
        /// </summary>
        private readonly CancellationTokenSource _cts;

        private CacheHelper(int thumbnailSize, int retentionDays)
        {
            _tempPath = XSetting.TempPath;
            _thumbnailPath = XSetting.ThumbnailPath;

            // Thumbnails are written straight into this folder with no subfolders, so it must
            // exist up front, while temp subfolders are created when needed.
            if (!Directory.Exists(_thumbnailPath)) Directory.CreateDirectory(_thumbnailPath);

            _cts = new CancellationTokenSource();

            _downloadThumbnailQueue = new BlockingCollection<DownloadThumbnailQueueItem>();
            // A size of zero starts no consumer and leaves _thumbnailSize null; items queued by
            // GetThumbnailPath are then never processed.
            if (thumbnailSize != 0)
            {
                _thumbnailSize = thumbnailSize.ToString();
                // Cancelling _cts makes the consuming enumeration throw
                // OperationCanceledException, which ends the loop here.
                Task.Run(async () =>
                {
                    try
                    {
                        await DownloadThumbnailLoop();
                    }
                    catch (OperationCanceledException)
                    {
                        LoggerHelper.Debug("*");
                    }
                });
            }
            
            // Zero retention days starts no expiry loop.
            if (retentionDays != 0)
            {
                _retentionDays = retentionDays;
                Task.Run(DeleteOldCacheLoop);
            }
        }

        public static void Init(int thumbnailSize = 0, int retentionDays = 0)
        {
            _instance = new CacheHelper(thumbnailSize, retentionDays);
        }

        /// <summary>
        /// Throws until Init has run.
        /// </summary>
        public static CacheHelper Default => _instance ?? throw new InvalidOperationException("Call Init() first.");

        /// <summary>
        /// Cancels first so both loops stop; the icon folder is not removed.
        /// </summary>
        public void Dispose(bool deleteCache)
        {
            _cts.Cancel();
            if (deleteCache)
            {
                if (Directory.Exists(_tempPath)) Directory.Delete(_tempPath, true);

                if (Directory.Exists(_thumbnailPath)) Directory.Delete(_thumbnailPath, true);
            }
        }

        public Task<TResponse> GetList(RemoteFile item, bool forced, Action<List<RemoteFile>> callback)
        {
            // The item's remote modified time becomes the ticks that decide whether the saved
            // listing is current; the callback may run twice, first with the cached list and then
            // with the fetched one.
            return GetListString(item.Href, DateTime.Parse(item.DateModified).Ticks, forced, (json =>
            {
                callback?.Invoke(RemoteFile.GenerateList(json));
            }));
        }

        public Task<TResponse> GetListString(string href, long ticks, bool forced, Action<string> callback)
        {
            // If a saved listing exists and forced is false, it is handed to the callback at once,
            // and when its stamp matches ticks it is returned as an OK response with no server
            // call. Otherwise the server is queried, the callback runs with the fresh JSON and the
            // listing is saved. With ticks 0, as GetNameList passes, a real stamp cannot match, so
            // the server is always queried.
            LoggerHelper.Debug("Href:" + href);
            // "/docs/" and "/docs" share one cache folder, and "/" or "" becomes ROOT_DIRECTORY.
            href = href.TrimEnd('/');
            if (string.IsNullOrEmpty(href)) href = CConstantHelper.ROOT_DIRECTORY;
            // Stored at temp/MD5(href)/.list_cache, the same folder CacheFile uses for files whose
            // parent is href.
            var listCache = CacheFile(href, LIST_CACHE_NAME);
            if (File.Exists(listCache) && !forced)
            {
                try
                {
                    string json;
                    using (var sr = new StreamReader(listCache))
                    {
                        json = sr.ReadToEnd();
                        // The callback runs before the freshness check, so callers see cached data
                        // even when it turns out stale.
                        callback?.Invoke(json);
                    }

                    // SaveList stamped this file with the remote time, so equality means the
                    // directory has not changed since.
                    if (File.GetLastWriteTime(listCache).TruncateSecond().Ticks == ticks)
                    {
                        UpdateCacheInfo(listCache);
                        return Task.Run(() => new TResponse
                        {
                            Code = Status.OK,
                            Body = json
                        });
                    }
                }
                catch (IOException)
                {
                }
            }


            return Task.Run(async () =>
            {
                TRequest request = new TRequest();
                request.Body.Href = href;
                TResponse response = await ServiceProvider.Instance.Get<IBasicService>().GetList(request);
                if (Status.OK == response.Code)
                {
                    string json = response.Body;
                    callback?.Invoke(json);
                    // Root listings are never saved, so the root is fetched every time.
                    if (!RemoteFile.PathIsRoot(href))
                    {
                        // An unknown time is looked up so that the saved file gets a real stamp
                        // that can match later.
                        if (ticks == 0)
                        {
                            ticks = DateTime.Parse(RemoteFile.FromHref(href).DateModified).Ticks;
                        }

                        SaveList(listCache, json, ticks);
                    }
                }

                return response;
            });
        }

        public async Task<IList<string>> GetNameList(string href)
        {
            List<string> nameList = new List<string>();
            // No callback is passed; only the final response is used.
            TResponse response = await GetListString(href, 0, false, null);
            if (Status.OK == response.Code)
            {
                // The body is read dynamically, assuming a resultCode field and response.items
                // entries with a name field.
                dynamic body = JsonConvert.DeserializeObject<ExpandoObject>(response.Body);
                if (200 == body.resultCode)
                {
                    foreach (dynamic item in body.response.items)
                    {
                        nameList.Add(item.name);
                    }
                }

                return nameList;
            }
            // A failed request yields an empty list, the same as an empty directory.
            return nameList;
        }

        public void SaveList(string listCache, string json, long ticks)
        {
            var dir = Path.GetDirectoryName(listCache);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            try
            {
                // The content is written before the time is set, because writing would overwrite
                // the stamp.
                using (StreamWriter sw = new StreamWriter(listCache))
                {
                    sw.Write(json);
                    sw.Flush();
                }
                // The ticks are taken as local time, matching File.GetLastWriteTime, which the
                // freshness checks read.
                File.SetLastWriteTime(listCache, new DateTime(ticks, DateTimeKind.Local));
                UpdateCacheInfo(listCache);
            }
            catch (IOException)
            {

            }
        }

        public void DeleteListCache(string href)
        {
            // The same href form as GetListString saves under.
            href = href.TrimEnd('/');
            if (string.IsNullOrEmpty(href)) href = CConstantHelper.ROOT_DIRECTORY;
            var cache = CacheFile(href, LIST_CACHE_NAME);
            if (File.Exists(cache))
            {
                try
                {
                    File.Delete(cache);
                }
                catch (Exception)
                {
                }
            }

            // The record, keyed by the cache path, is removed even if no file existed or the
            // delete failed.
            var request = new TRequest()
            {
                Body = cache
            };
            ServiceProvider.Instance.Get<ISqliteService>().DeleteCacheInfo(request);
        }

        public async Task<TResponse> Download(RemoteFile item, Func<long, long, bool> notifyProgress = null)
        {
            // Directories are not downloaded; callers get null instead of a response.
            if (item.IsDirectory)
            {
                return null;
            }
            var cache = CacheFile(item.Href);
            var localDirectory = Path.GetDirectoryName(cache);
            if (!Directory.Exists(localDirectory))
            {
                Directory.CreateDirectory(localDirectory);
            }

            // The size and modified time are passed along with the target path so the download
            // helper can use them.
            TResponse response = await DownloadHelper.DownloadFile(item.Href, item.Size, item.DateModified, cache,
                notifyProgress);
            if (Status.OK == response.Code)
            {
                // Callers read the local path from the response body.
                response.Body.Cache = cache;
                UpdateCacheInfo(cache);
            }

            return response;
        }

        // 获取缓存
        public CacheStatus GetCacheStatus(RemoteFile item, out string cache)
        {
            return GetCacheStatus(item.Href, DateTime.Parse(item.DateModified).Ticks, out cache);
        }

        /// <summary>
        /// Returns CACHE when the file's stamp matches ticks, OLD_CACHE when a file exists with
        /// another stamp, and NOT_CACHE when none exists. The record is updated for both CACHE and
        /// OLD_CACHE results.
        /// </summary>
        public CacheStatus GetCacheStatus(string href, long ticks, out string cache)
        {
            cache = CacheFile(href);
            if (File.Exists(cache))
            {
                UpdateCacheInfo(cache);
                if (File.GetLastWriteTime(cache).TruncateSecond().Ticks == ticks)
                {
                    return CacheStatus.CACHE;
                }

                return CacheStatus.OLD_CACHE;
            }

            return CacheStatus.NOT_CACHE;
        }

        public void MoveCache(RemoteFile srcItem, string newHref)
        {
            MoveCache(srcItem.Href, srcItem.IsDirectory, srcItem.IsImage, newHref);
        }

        public void MoveCache(string href, bool isDirectory, bool isImage, string newHref)
        {
            // Each directory's cache is a flat folder named by the MD5 of its own path, so only
            // this directory's files and its listing are copied, while subdirectory caches keep
            // their old keys.
            if (isDirectory)
            {
                var cache = CacheFile(href, "");
                if (Directory.Exists(cache))
                {
                    var dest = CacheFile(newHref, "");
                    if (!Directory.Exists(dest))
                    {
                        Directory.CreateDirectory(dest);
                    }

                    var fileSystemEntries = Directory.GetFileSystemEntries(cache);
                    foreach (var fileSystemEntry in fileSystemEntries)
                    {
                        var path = Path.Combine(dest, Path.GetFileName(fileSystemEntry));
                        // A copy, not a move: the old entries stay until removed separately or by
                        // expiry.
                        File.Copy(fileSystemEntry, path, true);
                        UpdateCacheInfo(path);
                    }
                }
            }
            else
            {
                // The cached file is copied and kept, whereas the thumbnail below is copied and
                // then deleted.
                var cache = CacheFile(href);
                if (File.Exists(cache))
                {
                    var dest = CacheFile(newHref);
                    Directory.CreateDirectory(Path.GetDirectoryName(dest));
                    File.Copy(cache, dest, true);
                    UpdateCacheInfo(dest);
                }

                if (isImage)
                {
                    var thumb = Thumbnail(href);
                    if (File.Exists(thumb))
                    {
                        var destThumb = Thumbnail(newHref);
                        File.Copy(thumb, destThumb, true);
                        File.Delete(thumb);
                    }
                }
            }
        }

        /// <summary>
        /// Every read, write and copy routes through here so the expiry loop can later find the
        /// file by its path.
        /// </summary>
        public void UpdateCacheInfo(string path)
        {
            var request = new TRequest();
            request.Body.FilePath = path;
            ServiceProvider.Instance.Get<ISqliteService>().SetCacheInfo(request);
        }

        public void DeleteCache(string href)
        {
            // Removes the record regardless of whether the file existed or could be deleted.
            var cache = CacheFile(href);
            if (File.Exists(cache))
            {
                try
                {
                    File.Delete(cache);
                }
                catch (Exception)
                {
                }
            }

            var request = new TRequest()
            {
                Body = cache
            };
            ServiceProvider.Instance.Get<ISqliteService>().DeleteCacheInfo(request);
        }

        private async void DeleteOldCacheLoop()
        {
            // On each pass it asks for records older than _retentionDays and deletes the file and
            // then the record. A file that cannot be deleted keeps its record and is retried on
            // the next pass. A record whose file is already gone is simply dropped.
            while (!_cts.Token.IsCancellationRequested)
            {
                TRequest request = new TRequest();
                request.Body.Days = _retentionDays;
                var sqliteService = ServiceProvider.Instance.Get<ISqliteService>();
                TResponse response = await sqliteService.GetOldCacheInfos(request);
                if (response.Body is List<CacheInfo> oldCacheList)
                {
                    // One request is reused; each delete is awaited before Body is replaced.
                    TRequest deleteRequest = new TRequest();
                    foreach (CacheInfo oldCacheInfo in oldCacheList)
                    {
                        if (File.Exists(oldCacheInfo.FilePath))
                        {
                            try
                            {
                                File.Delete(oldCacheInfo.FilePath);
                            }
                            catch (Exception)
                            {
                                continue;
                            }
                        }

                        deleteRequest.Body = oldCacheInfo;
                        await sqliteService.DeleteCacheInfo(deleteRequest);
                    }
                }

                try
                {
                    // Cancellation cuts the wait short, and the loop condition then exits.
                    await Task.Delay(DELETE_OLD_CACHE_INTERVAL, _cts.Token);
                }
                catch (TaskCanceledException)
                {
                }
            }
        }

        public string IconCache(string name)
        {
            // Creates an empty hidden placeholder file per extension, so all names with the same
            // extension share one file; the folder is hidden only when created here.
            var path = XSetting.IconPath;
            if (!Directory.Exists(path))
            {
                var directoryInfo = Directory.CreateDirectory(path);
                directoryInfo.Attributes = FileAttributes.Hidden;
            }

            var cache = Path.Combine(path, "icon" + StringHelper.GetExtension(name));
            if (!File.Exists(cache))
            {
                using (File.Create(cache))
                {
                }

                File.SetAttributes(cache, FileAttributes.Hidden);
            }

            return cache;
        }

        public string GetThumbnailPath(string href, long modifiedTicks, Action callback)
        {
            // Returns the existing path even when stale while queuing a refresh, so the caller can
            // show the old image at once. Returns null when there is no file yet (the callback
            // signals completion) or after cancellation.
            if (_cts.IsCancellationRequested) return null;
            var thumbnail = Thumbnail(href);
            if (File.Exists(thumbnail))
            {
                if (modifiedTicks != File.GetLastWriteTime(thumbnail).TruncateSecond().Ticks)
                {
                    DownloadThumbnail(href, thumbnail, modifiedTicks, callback);
                }

                return thumbnail;
            }
            else
            {
                DownloadThumbnail(href, thumbnail, modifiedTicks, callback);
            }

            return null;
        }

        private async Task DownloadThumbnailLoop()
        {
            // Blocks until an item arrives or the token is cancelled, and cancellation throws out
            // of the loop.
            foreach (var item in _downloadThumbnailQueue.GetConsumingEnumerable(_cts.Token))
            {
                if (_cts.Token.IsCancellationRequested) break;
                // Downloads when the file is missing or a known time differs; with ticks 0 and an
                // existing file, only the callback runs.
                if (!File.Exists(item.Local) || (item.Ticks != 0 && item.Ticks != File.GetLastWriteTime(item.Local).TruncateSecond().Ticks))
                {
                    if (item.Ticks == 0)
                    {
                        var remoteFile = RemoteFile.FromHref(item.Href);
                        if (remoteFile != null && !remoteFile.IsNotFound)
                        {
                            // If the lookup fails, the ticks stay 0 and no stamp is set after
                            // writing.
                            item.Ticks = DateTime.Parse(remoteFile.DateModified).Ticks;
                        }
                    }

                    TRequest request = new TRequest();
                    request.Body.Href = item.Href;
                    // The size string set at Init.
                    request.Body.Size = _thumbnailSize;

                    TResponse response = await ServiceProvider.Instance.Get<IGetCommand>().Execute(request);

                    if (Status.OK == response.Code)
                    {
                        try
                        {
                            File.WriteAllBytes(item.Local, response.Body);
                            // Without a known time the file keeps the time it was written at, so
                            // the next non-zero request downloads it again.
                            if (item.Ticks != 0) File.SetLastWriteTime(item.Local, new DateTime(item.Ticks));
                        }
                        catch (IOException)
                        {

                        }
                    }
                    else if (Status.Unauthorized == response.Code)
                    {
                        // An Unauthorized response stops all caching work, because the shared
                        // token also ends the expiry loop and blocks GetThumbnailPath; this item's
                        // callback is not invoked.
                        _cts.Cancel();
                        break;
                    }
                }

                // Runs whether the download succeeded, failed or was skipped.
                item.Callback?.Invoke();
            }
        }

        private void DownloadThumbnail(string href, string localFile, long modifiedTicks, Action callback)
        {
            // Deduplicates by href among items still waiting; an item being processed has already
            // left the collection, so the same href can be queued again.
            if (_downloadThumbnailQueue.FirstOrDefault(t => t.Href.CompareTo(href) == 0) == null)
            {
                _downloadThumbnailQueue.Add(new DownloadThumbnailQueueItem()
                {
                    Href = href,
                    Local = localFile,
                    Ticks = modifiedTicks,
                    Callback = callback
                });
            }
        }

        public string CacheDirectory(string dir)
        {
            return Path.Combine(_tempPath, StringHelper.GenerateMd5(dir));
        }

        public string CacheFile(string href)
        {
            // "/docs/a.txt" splits into "/docs" and "a.txt"; backslashes from GetDirectoryName on
            // Windows are turned back into "/" so the MD5 matches the key GetListString uses for
            // "/docs".
            return CacheFile(Path.GetDirectoryName(href).Replace('\\', '/'),
                Path.GetFileName(href));
        }

        private string CacheFile(string dir, string name)
        {
            return Path.Combine(_tempPath, StringHelper.GenerateMd5(dir), name);
        }

        private string Thumbnail(string href)
        {
            // Named only by the MD5 of the full href, with no extension.
            return Path.Combine(_thumbnailPath, StringHelper.GenerateMd5(href));
        }

        private class DownloadThumbnailQueueItem
        {
            public string Href { get; set; }

            public string Local { get; set; }

            /// <summary>
            /// Zero means the remote modified time is unknown.
            /// </summary>
            public long Ticks { get; set; }
            
            public Action Callback { get; set; }
        }
    }
}
