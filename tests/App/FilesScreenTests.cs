/*
 * Drives the app's file screens end to end. Each test signs in through Boot, makes its own server
 * folder, uploads files to it and opens that folder's FileViewModel through Screen. It then runs
 * the view model's commands as a user's taps would, with Screen.Dialogs holding the answers to
 * sheets and prompts queued ahead of each command. Screen.Until polls for the asynchronous
 * results, and the tests then check the server, the cache or the trash.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Common;
using Common.Helpers;
using Common.Models;
using CommunityToolkit.Maui.Views;
using Presentaion.MAUI.Models;
using Presentaion.MAUI.ViewModels;
using Xunit;

namespace Tests.App
{
    public class FilesScreenTests
    {
        private static FileViewModel OpenFolder(string folder) => Screen.OpenFolder(folder);

        private static string[] Names(FileViewModel files) => files.FileList.Select(i => i.Name).ToArray();

        private static void Upload(string href, int size, DateTime time) => Screen.Upload(href, size, time);

        [Fact]
        public void FolderListsOpensSortsEachWayAndRefreshes()
        {
            Boot.SignIn();
            var folder = Boot.NewFolder("screen");
            // The sizes (5, 1, 3) and dates (Jan 2, Jan 3, Jan 1) differ on every key, so each
            // sort gives its own order. By size, largest first is b.txt(5), c.bin(3), a.png(1); by
            // date, newest first is a.png, b.txt, c.bin.
            Upload(folder + "/b.txt", 5, new DateTime(2024, 1, 2));
            Upload(folder + "/a.png", 1, new DateTime(2024, 1, 3));
            Upload(folder + "/c.bin", 3, new DateTime(2024, 1, 1));
            var files = OpenFolder(folder);
            Screen.Until(() => files.FileList?.Count == 3, "the listing");
            Assert.Equal(new[] { "a.png", "b.txt", "c.bin" }, Names(files));

            // The sheet choice must be queued before the command runs, because the command's
            // action sheet takes its answer from that queue. Its text is the localized "sort by"
            // format filled with the type's description.
            void SortBy(SortType type, params string[] expected)
            {
                Screen.Dialogs.SheetChoices.Enqueue(string.Format(XSetting.Strings["mobile.format.sortby"], type.GetDescription()));
                Screen.Run(files.SortMenuCommand);
                Screen.Until(() => Names(files).SequenceEqual(expected), $"the order by {type}: {string.Join(",", expected)}");
            }
            // Each key is chosen twice in a row, and the expected orders show the second choice
            // reversing the first. Type sorts by extension: bin, png, txt, then txt, png, bin.
            SortBy(SortType.SIZE, "b.txt", "c.bin", "a.png");
            SortBy(SortType.SIZE, "a.png", "c.bin", "b.txt");
            SortBy(SortType.DATE, "a.png", "b.txt", "c.bin");
            SortBy(SortType.DATE, "c.bin", "b.txt", "a.png");
            SortBy(SortType.TYPE, "c.bin", "a.png", "b.txt");
            SortBy(SortType.TYPE, "b.txt", "a.png", "c.bin");
            SortBy(SortType.NAME, "a.png", "b.txt", "c.bin");
            SortBy(SortType.NAME, "c.bin", "b.txt", "a.png");

            // A fourth file, added after the listing loaded, appears only once RefreshCommand
            // reloads the folder.
            Upload(folder + "/d.txt", 2, DateTime.Now);
            Screen.Run(files.RefreshCommand);
            Screen.Until(() => files.FileList.Count == 4, "the refreshed listing");
        }

        /// <summary>
        /// (The picker's upload copies the picked file through FileResult.OpenReadAsync, which
        /// MAUI implements only on a platform: on plain net10.0 it throws, so that job is read
        /// through, not run.)
        /// </summary>
        [Fact]
        public void NewFolderIsCreatedWithTheNameGiven()
        {
            Boot.SignIn();
            var folder = Boot.NewFolder("add");
            // The folder holds no files, so the listing is awaited as non-null rather than by a
            // count.
            UploadHelper.MkdirParents(folder).Wait();
            var files = OpenFolder(folder);
            Screen.Until(() => files.FileList != null, "the listing");
            // AddCommand first shows a sheet, answered by the queued "new folder" entry, and then
            // a prompt answered with "made". Both answers must be in place before Run.
            Screen.Dialogs.PromptAnswer = "made";
            Screen.Dialogs.SheetChoices.Enqueue(XSetting.Strings["mobile.text.newfolder"]);
            Screen.Run(files.AddCommand);
            Screen.Until(() => files.FileList.Any(i => i.Name == "made" && i.IsDirectory), "the new folder");
            // Checks the server side as well as the listing, so a folder that only shows on screen
            // fails the test.
            Assert.True(Directory.Exists(Boot.OnServer(folder + "/made")));
        }

        [Fact]
        public void PreviewShowsImagesDownloadsOtherFilesToTheLauncherWrapsAroundAndCancels()
        {
            Boot.SignIn();
            var folder = Boot.NewFolder("preview");
            Upload(folder + "/a.png", 100, DateTime.Now);
            // The sizes are 100 bytes, 307,200 bytes and 31,457,280 bytes. The image preview and
            // the cached download are each checked against their exact byte count.
            Upload(folder + "/b.txt", 300 * 1024, DateTime.Now);
            Upload(folder + "/c.bin", 30 * 1024 * 1024, DateTime.Now);
            var files = OpenFolder(folder);
            Screen.Until(() => files.FileList?.Count == 3, "the listing");
            Screen.Run(files.OpenCommand, files.FileList.Single(i => i.Name == "b.txt"));
            var preview = Screen.Shown<FileItemViewModel>();
            Screen.Until(() => preview.Title == "b.txt", "the opened file");

            // In name order, a.png is item 0, so its preview is expected to be the 100-byte
            // upload.
            var image = preview.FileList[0];
            Screen.Until(() => image.Preview != null && File.Exists(image.Preview) && new FileInfo(image.Preview).Length == 100, "the image preview");

            Screen.Run(preview.OpenCommand, preview.FileList[1]);
            Assert.Equal(string.Format(XSetting.Strings["mobile.progress.download"], "b.txt"), Screen.Shown<ProgressViewModel>().Title);
            // Downloaded to the cache; handing it to the launcher builds an OpenFileRequest, which
            // MAUI implements only on a platform (on plain net10.0 it throws).
            string cache = null;
            // cache is set only when the status is CACHE, so it is read only after this wait
            // succeeds.
            Screen.Until(() => CacheHelper.Default.GetCacheStatus(preview.FileList[1].RemoteFile, out cache) == CacheStatus.CACHE, "the downloaded file");
            Assert.Equal(300 * 1024, new FileInfo(cache).Length);
            // The progress popup must close before navigating, or the next commands would run
            // against a covered screen.
            Screen.Until(() => Popup.Opened.Count == 0, "the closed progress popup");

            // From b.txt, Next gives c.bin, then wraps to a.png. Previous from a.png wraps back to
            // c.bin.
            Screen.Run(preview.NextCommand);
            Assert.Equal("c.bin", preview.Title);
            Screen.Run(preview.NextCommand);
            Assert.Equal("a.png", preview.Title);
            Screen.Run(preview.PreviousCommand);
            Assert.Equal("c.bin", preview.Title);

            Screen.Run(preview.OpenCommand, preview.FileList[2]);
            Screen.Run(Screen.Shown<ProgressViewModel>().CancelCommand);
            Screen.Until(() => Screen.Dialogs.Toasts.Contains(XSetting.Strings["common.information.cancel"]), "the cancel toast");
            // After the cancel toast, the large file must not be in the cache, so a cancel that
            // still finished the download fails here.
            Assert.NotEqual(CacheStatus.CACHE, CacheHelper.Default.GetCacheStatus(preview.FileList[2].RemoteFile, out _));
        }

        [Fact]
        public void DeleteMovesTheItemToTheTrash()
        {
            Boot.SignIn();
            var folder = Boot.NewFolder("del");
            Upload(folder + "/gone.txt", 4, DateTime.Now);
            var files = OpenFolder(folder);
            Screen.Until(() => files.FileList?.Count == 1, "the listing");
            // This localized operation text is the sheet entry for delete. The one confirmation
            // that follows is counted below.
            Screen.Dialogs.SheetChoices.Enqueue(XSetting.Strings["common.opetype.006"]);
            Screen.Run(files.MoreCommand, files.FileList[0]);
            Screen.Until(() => files.FileList.Count == 0, "the emptied listing");
            Assert.Single(Screen.Dialogs.Confirms);
            System.Collections.Generic.List<RemoteFile> trash = null;
            // The trash list arrives through the callback, so Wait is what makes trash non-null
            // before the assertion.
            RemoteFile.GetDelList(list => trash = list).Wait();
            Assert.Contains(trash, t => t.Href == folder + "/gone.txt");
        }
    }
}
