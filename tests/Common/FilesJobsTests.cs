/*
 * Runs file operations end to end against a server whose stored files the tests read directly
 * through Boot.OnServer. The operations are listing, properties, folder creation, chunked and
 * cancelled uploads, resumable downloads with their ResumeInfo rows, thumbnails, copy, move,
 * delete and trash, and the removal of old cache records. Each test signs in and makes its own
 * folder through Boot. It then drives the registered commands or the RemoteFile, CacheHelper and
 * UploadHelper helpers, and compares server files, the local cache and the SQLite tables with what
 * it sent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application;
using Application.Infrastructure.SQLiter;
using Common.Commands;
using Common.Helpers;
using Common.Models;
using Domain.Models;
using Xunit;

namespace Tests.Common
{
    public class FilesJobsTests
    {
        /// <summary>
        /// Puts the path into the request Body as Href, which is the form the path commands here
        /// take.
        /// </summary>
        private static TRequest Href(string href)
        {
            var request = new TRequest();
            request.Body.Href = href;
            return request;
        }

        /// <summary>
        /// A fixed seed gives the same bytes on every run, so an upload can be compared byte for
        /// byte with what the server stored; a different seed gives different contents of the same
        /// length.
        /// </summary>
        private static byte[] Bytes(int length, int seed = 1)
        {
            var bytes = new byte[length];
            new Random(seed).NextBytes(bytes);
            return bytes;
        }

        [Fact]
        public async Task ListingGivesTheStoredItemsAndComesFromTheCacheWhileTheFolderIsUnchanged()
        {
            Boot.SignIn();
            var folder = Boot.NewFolder("list");
            Assert.Equal(Status.OK, Boot.Upload(folder + "/a.txt", Bytes(5)));
            Assert.Equal(Status.OK, Boot.Upload(folder + "/b.png", Bytes(70)));

            var response = await ServiceProvider.Instance.Get<IGetListCommand>().Execute(Href(folder));
            List<RemoteFile> items = RemoteFile.GenerateList(response.Body);
            Assert.Equal(new[] { "a.txt", "b.png" }, items.Select(i => i.Name));
            Assert.Equal(new long[] { 5, 70 }, items.Select(i => i.Size));
            Assert.Equal(new[] { "text/plain", "image/png" }, items.Select(i => i.Contenttype));
            // The listed date must equal the server file's own write time after TruncateSecond, so
            // it is compared at whole seconds.
            Assert.Equal(File.GetLastWriteTime(Boot.OnServer(folder + "/a.txt")).TruncateSecond(), DateTime.Parse(items[0].DateModified));
            Assert.True(items[1].IsImage);
            List<string> names = (await ServiceProvider.Instance.Get<IGetNameListCommand>().Execute(Href(folder))).Body;
            Assert.Equal(new[] { "a.txt", "b.png" }, names);

            var folderItem = RemoteFile.FromHref(folder);
            List<RemoteFile> listed = null;
            // GetList hands its result to a callback instead of returning it; this first call is
            // what leaves the .list_cache file that is edited next.
            await CacheHelper.Default.GetList(folderItem, false, list => listed = list);
            Assert.Equal(2, listed.Count);
            // The cached listing is what a second call gives while the folder's date stays.
            var cacheFile = Path.Combine(CacheHelper.Default.CacheDirectory(folder), ".list_cache");
            var time = File.GetLastWriteTime(cacheFile);
            // The cache file is edited and its write time put back, so the renamed entry can only
            // come from a read of the cache and not from the server.
            File.WriteAllText(cacheFile, File.ReadAllText(cacheFile).Replace("a.txt", "cached.txt"));
            File.SetLastWriteTime(cacheFile, time);
            await CacheHelper.Default.GetList(folderItem, false, list => listed = list);
            Assert.Equal("cached.txt", listed[0].Name);
            // The path is passed here with a trailing slash, and the cache file must be gone
            // afterwards.
            CacheHelper.Default.DeleteListCache(folder + "/");
            Assert.False(File.Exists(cacheFile));

            Assert.Equal(Status.NotFound, (await ServiceProvider.Instance.Get<IGetListCommand>().Execute(Href(folder + "/missing"))).Code);
        }

        [Fact]
        public async Task PropertiesOfAFileAndOfAMissingPath()
        {
            Boot.SignIn();
            var folder = Boot.NewFolder("property");
            Boot.Upload(folder + "/p.txt", Bytes(12));
            var response = await ServiceProvider.Instance.Get<IGetPropertyCommand>().Execute(Href(folder + "/p.txt"));
            var item = ((List<RemoteFile>)RemoteFile.GenerateList(response.Body)).Single();
            Assert.Equal(folder + "/p.txt", item.Href);
            Assert.Equal(12, item.Size);
            Assert.False(item.IsDirectory);
            // A path that does not exist still yields an item, flagged IsNotFound, with no
            // exception.
            Assert.True(RemoteFile.FromHref(folder + "/none.txt").IsNotFound);
        }

        [Fact]
        public async Task NewFolderAndNewFolderWithMissingParents()
        {
            Boot.SignIn();
            var folder = Boot.NewFolder("mkdir");
            Assert.Equal(Status.OK, (await ServiceProvider.Instance.Get<ICreateDirectoryCommand>().Execute(Href(folder))).Code);
            Assert.True(RemoteFile.FromHref(folder).IsDirectory);
            // One call must create all three missing levels a, b and c.
            Assert.Equal(Status.OK, (await UploadHelper.MkdirParents(folder + "/a/b/c")).Code);
            Assert.True(RemoteFile.FromHref(folder + "/a/b/c").IsDirectory);
        }

        [Fact]
        public async Task UploadsArriveByteForByteInChunksAndIntoMissingFolders()
        {
            Boot.SignIn();
            var folder = Boot.NewFolder("upload");
            // The three sizes are an empty file, one of 1000 bytes, and one of 1300 KiB (1,331,200
            // bytes) that is large enough to be sent in chunks.
            foreach (var (name, bytes) in new[] { ("empty.bin", new byte[0]), ("small.bin", Bytes(1000)), ("large.bin", Bytes(1300 * 1024)) })
            {
                Assert.Equal(Status.OK, Boot.Upload(folder + "/" + name, bytes));
                Assert.Equal(bytes, File.ReadAllBytes(Boot.OnServer(folder + "/" + name)));
            }
            // The folders new and deeper do not exist yet, so the upload has to create them.
            Assert.Equal(Status.OK, Boot.Upload(folder + "/new/deeper/x.bin", Bytes(10)));
            Assert.True(File.Exists(Boot.OnServer(folder + "/new/deeper/x.bin")));

            var local = Path.Combine(Boot.DataPath, "cancelled.bin");
            File.WriteAllBytes(local, Bytes(1300 * 1024));
            var calls = 0;
            // Returning true from the progress callback cancels. Here the first call returns false
            // and the second returns true, so the upload stops partway, and no partial file may be
            // left on the server.
            var response = await UploadHelper.UploadFile(local, folder, "cancelled.bin", (total, done) => ++calls == 2);
            Assert.Equal(Status.Cancel, response.Code);
            Assert.False(File.Exists(Boot.OnServer(folder + "/cancelled.bin")));
        }

        [Fact]
        public async Task DownloadTakesTheRemoteDateKeepsAResumeRecordAndResumesAfterCancel()
        {
            Boot.SignIn();
            var folder = Boot.NewFolder("download");
            // 300 KiB is 307,200 bytes, and seed 7 keeps this content apart from the other tests.
            var bytes = Bytes(300 * 1024, 7);
            Boot.Upload(folder + "/d.bin", bytes);
            var item = RemoteFile.FromHref(folder + "/d.bin");
            var db = ServiceProvider.Instance.Get<ISQLiter>().DBC();
            Assert.Equal(CacheStatus.NOT_CACHE, CacheHelper.Default.GetCacheStatus(item, out var cache));

            // Cancelling on the very first progress call still leaves a ResumeInfo row for the
            // href.
            var cancelled = await CacheHelper.Default.Download(item, (total, done) => true);
            Assert.Equal(Status.Cancel, cancelled.Code);
            var record = db.Table<ResumeInfo>().Single(r => r.FilePath == item.Href);
            // The stored position lies within the second 64 KiB block, from 65,536 to 131,071
            // bytes.
            Assert.InRange(record.Position, 64 * 1024, 128 * 1024 - 1);

            long firstProgress = -1;
            // The first progress value is recorded and the download is never cancelled.
            var response = await CacheHelper.Default.Download(item, (total, done) => { if (firstProgress < 0) firstProgress = done; return false; });
            Assert.Equal(Status.OK, response.Code);
            // Resumed where it stopped: the first progress is past the second 64 KiB boundary.
            Assert.True(firstProgress >= 2 * 64 * 1024);
            Assert.Equal(bytes, File.ReadAllBytes(cache));
            // The cached file takes the remote modification date as its write time.
            Assert.Equal(DateTime.Parse(item.DateModified), File.GetLastWriteTime(cache));
            Assert.Equal(CacheStatus.CACHE, CacheHelper.Default.GetCacheStatus(item, out _));
            // Once the download finishes, its ResumeInfo row is removed.
            Assert.Empty(db.Table<ResumeInfo>().Where(r => r.FilePath == item.Href));

            // The cached file follows a move into a folder that has no cache yet.
            CacheHelper.Default.MoveCache(item, folder + "/moved/d.bin");
            Assert.Equal(bytes, File.ReadAllBytes(CacheHelper.Default.CacheFile(folder + "/moved/d.bin")));
            // A fresh download over a longer file leaves only the downloaded bytes.
            File.WriteAllBytes(cache, Bytes(400 * 1024));
            // This call has no progress callback; the old 400 KiB content must not leave bytes
            // past the 300 KiB download.
            Assert.Equal(Status.OK, (await CacheHelper.Default.Download(item)).Code);
            Assert.Equal(bytes, File.ReadAllBytes(cache));
        }

        [Fact]
        public async Task ThumbnailIsFetchedOnceThenServedFromTheThumbnailFolder()
        {
            Boot.SignIn();
            var folder = Boot.NewFolder("thumb");
            var bytes = Bytes(2000, 3);
            Boot.Upload(folder + "/t.png", bytes);
            // The ticks of the remote modification date are passed with every thumbnail request
            // for t.png.
            var ticks = DateTime.Parse(RemoteFile.FromHref(folder + "/t.png").DateModified).Ticks;
            var fetched = new ManualResetEventSlim();
            // A missing image asked for without a time does not stop the thumbnails after it.
            Assert.Null(CacheHelper.Default.GetThumbnailPath(folder + "/gone.png", 0, null));
            // The first call for t.png returns null and calls fetched.Set once the fetch is done;
            // the test waits up to 10 seconds for it.
            Assert.Null(CacheHelper.Default.GetThumbnailPath(folder + "/t.png", ticks, fetched.Set));
            Assert.True(fetched.Wait(10000));
            // This callback throws if it is called, so the second call must be served from the
            // thumbnail folder without a new fetch.
            var thumbnail = CacheHelper.Default.GetThumbnailPath(folder + "/t.png", ticks, () => throw new InvalidOperationException("fetched again"));
            Assert.Equal(bytes, File.ReadAllBytes(thumbnail));
            Assert.StartsWith(global::Common.XSetting.ThumbnailPath, thumbnail);
        }

        [Fact]
        public async Task CopyMoveAndDeleteLeaveTheItemsWhereTheServerSays()
        {
            Boot.SignIn();
            var folder = Boot.NewFolder("copy");
            Boot.Upload(folder + "/src/f.txt", Bytes(9));
            // One request object is reused, and Srcpath and Destpath are changed before each step.
            var request = new TRequest();
            request.Body.Srcpath = folder + "/src";
            request.Body.Destpath = folder + "/copied";
            Assert.Equal(Status.OK, (await ServiceProvider.Instance.Get<ICopyCommand>().Execute(request)).Code);
            Assert.False(RemoteFile.FromHref(folder + "/copied/f.txt").IsNotFound);

            request.Body.Srcpath = folder + "/copied/f.txt";
            request.Body.Destpath = folder + "/moved.txt";
            Assert.Equal(Status.OK, (await ServiceProvider.Instance.Get<IMoveCommand>().Execute(request)).Code);
#pragma warning disable CS0618
            Assert.Equal(Status.OK, (await ServiceProvider.Instance.Get<IMoveCommand>().Execute(folder + "/moved.txt", folder + "/moved2.txt")).Code);
#pragma warning restore CS0618
            Assert.True(RemoteFile.FromHref(folder + "/copied/f.txt").IsNotFound);
            Assert.Equal(9, RemoteFile.FromHref(folder + "/moved2.txt").Size);

            Assert.Equal(Status.OK, (await ServiceProvider.Instance.Get<IDeleteCommand>().Execute(Href(folder + "/src"))).Code);
            Assert.Equal(Status.OK, (await RemoteFile.FromHref(folder + "/moved2.txt").Delete()).Code);
            Assert.True(RemoteFile.FromHref(folder + "/src").IsNotFound);
            List<RemoteFile> trash = null;
            // GetDelList delivers the trash through a callback. The deleted folder must appear
            // there as a directory and the file with its size of 9.
            await RemoteFile.GetDelList(list => trash = list);
            Assert.Contains(trash, t => t.Href == folder + "/src" && t.IsDirectory);
            Assert.Contains(trash, t => t.Href == folder + "/moved2.txt" && t.Size == 9);
        }

        [Fact]
        public void OldCacheFilesAreRemovedWithTheirRecords()
        {
            Boot.SignIn();
            var db = ServiceProvider.Instance.Get<ISQLiter>().DBC();
            var old = Path.Combine(Boot.DataPath, "old-cache.bin");
            var fresh = Path.Combine(Boot.DataPath, "fresh-cache.bin");
            File.WriteAllText(old, "old");
            File.WriteAllText(fresh, "fresh");
            // One record is three days old; the other leaves UpdatedAt at its default.
            db.Insert(new CacheInfo { FilePath = old, UpdatedAt = DateTime.Now.AddDays(-3).Ticks });
            db.Insert(new CacheInfo { FilePath = fresh });
            try
            {
                // Init is called again with a second argument of 2. The three-day-old file and its
                // record must go, and the other file must stay.
                CacheHelper.Init(100, 2);
                // Removal can finish after Init returns, so the test polls up to 100 times at 50
                // ms, about 5 seconds.
                for (var i = 0; i < 100 && (File.Exists(old) || db.Table<CacheInfo>().Where(c => c.FilePath == old).Count() > 0); i++) Thread.Sleep(50);
                Assert.False(File.Exists(old));
                Assert.True(File.Exists(fresh));
                Assert.Empty(db.Table<CacheInfo>().Where(c => c.FilePath == old));
            }
            finally
            {
                // Init is run again with the single argument, so later tests get the usual setup
                // even if an assertion failed.
                CacheHelper.Init(100);
            }
        }
    }
}
