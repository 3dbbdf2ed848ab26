/*
 * Drives the signed-in app through its screens as a person would, using Screen's main-thread
 * commands and TestDialogs' scripted answers, then checks the result on the server through
 * TicketInfo.Detail, RemoteFile, the command service provider and Boot.OnServer. Before each More
 * or Sort command, a test queues the action-sheet option it wants, because TestDialogs takes one
 * queued choice per sheet and runs the option whose text matches. Waits go through Screen.Until,
 * which polls 300 times with 50 ms between tries, so a state that never arrives fails after
 * roughly 15 seconds. Tests share one account and its settings, and Boot turns off parallel runs,
 * so the session test restores the password and relaunches in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Application;
using Common;
using Common.Commands;
using Common.Helpers;
using Common.Models;
using CommunityToolkit.Maui.Views;
using Domain.Helpers;
using Domain.Models;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Controls;
using Presentaion.MAUI.Helpers;
using Presentaion.MAUI.Models;
using Presentaion.MAUI.ViewModels;
using Xunit;

namespace Tests.App
{
    public class ScreensTests
    {
        /// <summary>
        /// Reads the UI text for a key from XSetting.Strings, so assertions compare against the
        /// same text the app shows.
        /// </summary>
        private static string S(string key) => XSetting.Strings[key];

        /// <summary>
        /// Blocks on TicketInfo.Detail and returns the list its callback stored; the result stays
        /// null if the callback never runs.
        /// </summary>
        private static List<TicketInfo> Tickets(string path)
        {
            List<TicketInfo> tickets = null;
            TicketInfo.Detail(path, list => tickets = list).Wait();
            return tickets;
        }

        /// <summary>
        /// Applies edit to the shown editor on the main thread, saves, and waits for the success
        /// toast. Clearing Toasts afterwards stops the next save from passing on this save's toast.
        /// </summary>
        private static TicketEditViewModel SaveEdit(Action<TicketEditViewModel> edit)
        {
            var editor = Screen.Shown<TicketEditViewModel>();
            Screen.OnMain(() => { edit(editor); return 0; });
            Screen.Run(editor.SaveCommand);
            Screen.Until(() => Screen.Dialogs.Toasts.Contains(S("common.message.success")), "the saved link");
            Screen.Dialogs.Toasts.Clear();
            return editor;
        }

        [Fact]
        public void ShareLinksAreIssuedChangedListedCopiedDeletedAndFiltered()
        {
            Boot.SignIn();
            var folder = Boot.NewFolder("links");
            Screen.Upload(folder + "/dir/s.txt", 3, DateTime.Now);
            var files = Screen.OpenFolder(folder + "/dir");
            Screen.Until(() => files.FileList?.Count == 1, "the listing");

            // The choice must be queued before MoreCommand runs, because TestDialogs dequeues it
            // when the sheet opens and runs that option's action.
            Screen.Dialogs.SheetChoices.Enqueue(S("common.text.new.ticket"));
            Screen.Run(files.MoreCommand, files.FileList[0]);
            // DateAnswer is read when DatePickerCommand opens the date prompt inside the edit, so
            // it has to be set before SaveEdit.
            Screen.Dialogs.DateAnswer = new DateTime(2030, 1, 31);
            var editor = SaveEdit(e =>
            {
                // The count is picked by index into CountList, so the option "5" is looked up
                // rather than assumed to sit at a fixed position.
                e.AccessCountIndex = e.CountList.IndexOf("5");
                e.Ticket.AccessPassword = "abc123";
                e.DatePickerCommand.Execute(null);
            });
            Assert.Equal(S("common.text.new.ticket"), editor.Title);
            var ticket = Assert.Single(Tickets(folder + "/dir/s.txt"));
            // The stored expiry reads back as a yyyy/MM/dd string, so 31 January 2030 becomes
            // "2030/01/31".
            Assert.Equal(("5", "abc123", "2030/01/31"), (ticket.AccessCountLimit, ticket.AccessPassword, ticket.AccessDateLimit));

            // Listing the file's links shows a TicketInfoViewModel, whose list loads
            // asynchronously; hence the wait for one entry.
            Screen.Dialogs.SheetChoices.Enqueue(S("common.text.list.ticket"));
            Screen.Run(files.MoreCommand, files.FileList[0]);
            var links = Screen.Shown<TicketInfoViewModel>();
            Screen.Until(() => links.TicketList?.Count == 1, "the links of the file");
            Screen.Dialogs.SheetChoices.Enqueue(S("common.text.change.ticket"));
            Screen.Run(links.MoreCommand, links.TicketList[0]);
            SaveEdit(e =>
            {
                // The change editor must open with the stored limit, so the index maps back to
                // "5". Only the count changes, and the check below expects the password to stay
                // abc123.
                Assert.Equal("5", e.CountList[e.AccessCountIndex]);
                e.AccessCountIndex = e.CountList.IndexOf("10");
            });
            var changed = Tickets(folder + "/dir/s.txt").Single();
            Assert.Equal(("10", "abc123"), (changed.AccessCountLimit, changed.AccessPassword));

            // Waits until this same link-list instance is shown again after the save, before
            // refreshing it.
            Screen.Until(() => Screen.Shown<TicketInfoViewModel>() == links, "the links again");
            Screen.Run(links.RefreshCommand);
            Screen.Until(() => links.TicketList?.Count == 1, "the refreshed links");
            Screen.Dialogs.SheetChoices.Enqueue(S("common.text.copy.url"));
            Screen.Run(links.MoreCommand, links.TicketList[0]);
            // Compares with the URL read right after creation, so the change must have kept the
            // link's URL.
            Screen.Until(() => Clipboard.Default.GetTextAsync().Result == ticket.AccessUrl, "the copied URL");

            // Makes a second link from the list's own new-link command with count index 0, which
            // leaves two links on the file.
            Screen.Run(Screen.Shown<TicketInfoViewModel>().NewTicketCommand);
            SaveEdit(e => e.AccessCountIndex = 0);
            Assert.Equal(2, Tickets(folder + "/dir/s.txt").Count);

            // Builds the folder's item from its href instead of taking it from a listing, and
            // passes it straight to MoreCommand.
            var folderItem = RemoteFileItemOf(folder + "/dir");
            files = Screen.OpenFolder(folder);
            Screen.Dialogs.SheetChoices.Enqueue(S("common.text.new.ticket"));
            Screen.Run(files.MoreCommand, folderItem);
            // Makes a folder link with ShareKind.ALL, then reads it back from the folder's own
            // path.
            SaveEdit(e => e.Ticket.ShareKind = ShareKind.ALL);
            Assert.Equal(ShareKind.ALL, Tickets(folder + "/dir").Single().ShareKind);

            // Flattens the Shell's items and selects the second content, which hosts the all-links
            // TicketListViewModel.
            Screen.OnMain(() => { var shell = (Shell)Screen.Window.Page; shell.CurrentItem = shell.Items.SelectMany(i => i.Items).ElementAt(1); return 0; });
            var all = Screen.Shown<TicketListViewModel>();
            Screen.Run(all.RefreshCommand);
            // Waits for three links under this test's folder: two on s.txt and one on dir. The
            // ParentPath prefix keeps out links left by other runs.
            Screen.Until(() => all.TicketList?.Count(t => t.ParentPath.StartsWith(folder)) == 3, "all the links");
            Screen.OnMain(() => all.TicketFilter = TicketFilter.FOLDER);
            // Each filter takes effect when TicketFilter is set. The waits check both that the
            // other kind is gone and that this test's entries remain.
            Screen.Until(() => all.TicketList.All(t => t.IsDirectory) && all.TicketList.Any(t => t.Name == "dir"), "the folder links");
            Screen.OnMain(() => all.TicketFilter = TicketFilter.FILE);
            Screen.Until(() => all.TicketList.All(t => !t.IsDirectory) && all.TicketList.Count(t => t.Name == "s.txt") == 2, "the file links");

            // ToList takes a snapshot because each deletion replaces TicketList. Each removal is
            // confirmed by its AccessCode leaving the list before the next choice is queued.
            foreach (var item in all.TicketList.Where(t => t.ParentPath.StartsWith(folder)).ToList())
            {
                Screen.Dialogs.SheetChoices.Enqueue(S("common.text.delete.ticket"));
                Screen.Run(all.MoreCommand, item);
                Screen.Until(() => all.TicketList.All(t => t.TicketInfo.AccessCode != item.TicketInfo.AccessCode), "the deleted link");
            }
            // The list is filtered to files here, so the loop removes the file's two links, and
            // only those are checked on the server.
            Assert.Empty(Tickets(folder + "/dir/s.txt"));
        }

        /// <summary>
        /// Wraps the remote file for href in the item type that MoreCommand takes.
        /// </summary>
        private static RemoteFileItem RemoteFileItemOf(string href) => new RemoteFileItem(RemoteFile.FromHref(href));

        [Fact]
        public void TrashListsSortsRestoresAndDeletesForGood()
        {
            Boot.SignIn();
            var folder = Boot.NewFolder("bin");
            Screen.Upload(folder + "/x.txt", 10, DateTime.Now);
            Screen.Upload(folder + "/y.txt", 20, DateTime.Now);
            // y is deleted first and x more than a second later, so the date sort has distinct
            // times to order by.
            RemoteFile.FromHref(folder + "/y.txt").Delete().Wait();
            System.Threading.Thread.Sleep(1100);
            RemoteFile.FromHref(folder + "/x.txt").Delete().Wait();
            Screen.LaunchSignedIn();
            Screen.Run(Screen.Shown<MainViewModel>().MenuCommand, MConstantHelper.MENUV_MNITEM_T);
            var trash = Screen.Shown<TrashViewModel>();
            // Gives the names of this test's trash entries in shown order and ignores anything
            // else in the trash.
            string[] Mine() => trash.FileList.Where(i => i.Href.StartsWith(folder)).Select(i => i.Name).ToArray();
            Screen.Until(() => trash.FileList?.Count(i => i.Href.StartsWith(folder)) == 2, "the trash");
            var offMainThread = 0;
            // Counts FileList changes raised off the main thread; every sort below must replace
            // the list on the main thread, which is asserted afterwards.
            trash.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(trash.FileList) && !MainThread.IsMainThread) offMainThread++; };

            // The option text is the sort-by format filled with the type's description. Picking a
            // type again reverses the order, as the expected pairs show: name gives y,x then x,y,
            // and date gives x,y then y,x. The wait needs a new FileList instance, so an unchanged
            // list cannot pass.
            void SortBy(TrashSortType type, params string[] expected)
            {
                Screen.Dialogs.SheetChoices.Enqueue(string.Format(S("mobile.format.sortby"), type.GetDescription()));
                var shown = trash.FileList;
                Screen.Run(trash.SortMenuCommand);
                Screen.Until(() => trash.FileList != shown && Mine().SequenceEqual(expected), $"the order by {type}");
            }
            SortBy(TrashSortType.NAME, "y.txt", "x.txt");
            SortBy(TrashSortType.NAME, "x.txt", "y.txt");
            SortBy(TrashSortType.DATE, "x.txt", "y.txt");
            SortBy(TrashSortType.DATE, "y.txt", "x.txt");
            Assert.Equal(0, offMainThread);

            // This option's result is checked as a restore: x leaves the trash and its file exists
            // again at its server path.
            Screen.Dialogs.SheetChoices.Enqueue(S("common.opetype.302"));
            Screen.Run(trash.MoreCommand, trash.FileList.Single(i => i.Href == folder + "/x.txt"));
            Screen.Until(() => Mine().SequenceEqual(new[] { "y.txt" }), "the restored item gone from the trash");
            Assert.True(File.Exists(Boot.OnServer(folder + "/x.txt")));

            // This option takes y out of the trash and also removes its file from server storage.
            Screen.Dialogs.SheetChoices.Enqueue(S("common.opetype.301"));
            Screen.Run(trash.MoreCommand, trash.FileList.Single(i => i.Href == folder + "/y.txt"));
            Screen.Until(() => Mine().Length == 0, "the emptied trash");
            Assert.False(File.Exists(Boot.OnServer(folder + "/y.txt")));
        }

        [Fact]
        public void AccountPopupShowsTheAccountAndSignOutRemovesItAndReturnsToLogin()
        {
            Screen.LaunchSignedIn();
            // Stores the server account so that signing out has a stored entry to remove.
            var account = new TRequest();
            account.Body.Account = new Account { Name = Server.Account, Password = Server.Password };
            ServiceProvider.Instance.Get<IAddAccountCommand>().Execute(account).Wait();
            Screen.Run(Screen.Shown<FileViewModel>().AcctCommand);
            var popup = Screen.Shown<AcctViewModel>();
            Assert.Equal(Server.Account, popup.Account);
            // LogoutCommand takes the open popup as its parameter, read on the main thread.
            Screen.Run(popup.LogoutCommand, Screen.OnMain(() => Popup.Opened.Last()));
            Screen.Shown<LoginViewModel>();
            // Signing out closes the popup as well as returning to login, and clears the stored
            // account and the config password.
            Assert.Empty(Popup.Opened);
            List<Account> accounts = ServiceProvider.Instance.Get<IGetAccountsCommand>().Execute(new TRequest()).Result.Body.Accounts;
            Assert.DoesNotContain(accounts, a => a.Name == Server.Account);
            Assert.Null(XSetting.Config.CurrentPassword);
        }

        [Fact]
        public void SettingsSwitchPushNotificationsAndInstantUpload()
        {
            Screen.LaunchSignedIn();
            Screen.Run(Screen.Shown<MainViewModel>().MenuCommand, MConstantHelper.MENUV_MNITEM_S);
            var settings = Screen.Shown<SettingViewModel>();
            Screen.OnMain(() => settings.IsNotify = false);
            // IsNotify is saved as "0" or "1" under COM_NOTFY, asynchronously, hence the waits.
            Screen.Until(() => XSetting.Cst[SettingKey.COM_NOTFY] == "0", "push off");
            Screen.OnMain(() => settings.IsNotify = true);
            Screen.Until(() => XSetting.Cst[SettingKey.COM_NOTFY] == "1", "push on");

            Screen.OnMain(() => settings.IsInstant = true);
            // Both the manager flag and the running service must follow the switch.
            Screen.Until(() => InstantUploadManager.IsEnabled && Presentaion.MAUI.Services.InstantUploadService.IsRunning, "instant upload on");
            Screen.OnMain(() => settings.IsInstant = false);
            Screen.Until(() => !InstantUploadManager.IsEnabled && !Presentaion.MAUI.Services.InstantUploadService.IsRunning, "instant upload off");
        }

        [Fact]
        public void HelpShowsAppInfoWithLicencesThePolicyAndOpensTheOemLinks()
        {
            Screen.LaunchSignedIn();
            Screen.Run(Screen.Shown<MainViewModel>().MenuCommand, MConstantHelper.MENUV_MNITEM_H);
            var help = Screen.Shown<HelpViewModel>();
            // The OEM links load from the server, so the test waits for the Help entry before
            // using it.
            Screen.Until(() => help.Items?.Any(i => i.Description == "Help") == true, "the OEM links");
            Screen.Run(help.OpenCommand, help.Items.Single(i => i.Description == "Help"));
            // HostPlatform.Opened records the URLs the app asked to open.
            Screen.Until(() => MauiHost.HostPlatform.Opened.Contains(Server.Url + "/help"), "the browser");
            // Each open waits for IsButtonsEnabled first, so no command runs while the buttons are
            // off.
            Screen.Until(() => help.IsButtonsEnabled, "the help menu");
            // A malformed URL must produce the unexpected-error toast and leave the buttons
            // enabled again.
            Screen.Run(help.OpenCommand, new Item { Key = "http://[bad", Description = "bad" });
            Screen.Until(() => help.IsButtonsEnabled && Screen.Dialogs.Toasts.Contains(S("common.error.noexpected")), "the failed link reported");

            Screen.Until(() => help.IsButtonsEnabled, "the help menu");
            Screen.Run(help.OpenCommand, help.Items.Single(i => i.Key == "INFO"));
            var info = Screen.Shown<AppInfoViewModel>();
            Assert.Equal((string)XSetting.All[SettingKey.APP].Brand.Copyright, info.Copyright);
            Assert.False(string.IsNullOrEmpty(info.Version));
            Screen.Until(() => info.Licenses?.Count > 0, "the licences");
            var licence = info.Licenses.First();
            Screen.Run(info.OpenCommand, licence);
            // Opening a licence sets its IsVisible.
            Assert.True(licence.IsVisible);

            Screen.Until(() => help.IsButtonsEnabled, "the help menu");
            Screen.Run(help.OpenCommand, help.Items.Single(i => i.Key == "POLICY"));
            // The policy opened from Help is read-only, with no agree button.
            Assert.False(Screen.Shown<PrivacypolicyViewModel>().AgreeButtonIsVisible);
        }

        [Fact]
        public void SessionRefusedByTheServerShowsTheAlertAndReturnsToLogin()
        {
            Screen.LaunchSignedIn();
            var files = Screen.Shown<FileViewModel>();
            // Changes the password through the server API with Basic auth on the old password,
            // outside the app, so the app's stored credentials stop working.
            static void ChangePassword(string from, string to)
            {
                using var client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes($"{Server.Account}:{from}")));
                client.PostAsync(Server.Url + "/diskapi/contract/changePassword", new FormUrlEncodedContent(new Dictionary<string, string> { ["password"] = to })).Result.EnsureSuccessStatusCode();
            }
            ChangePassword(Server.Password, "elsewhere");
            try
            {
                // Console output is captured because the alert shows up only as a line written
                // there. The writer is restored in finally even if the wait fails.
                var output = new StringWriter();
                var console = Console.Out;
                Console.SetOut(output);
                try
                {
                    Screen.Run(files.RefreshCommand);
                    Screen.Shown<LoginViewModel>();
                }
                finally
                {
                    Console.SetOut(console);
                }
                // The two spaces after "[alert]" are part of the expected line.
                Assert.Contains($"[alert]  {S("mobile.error.unauthorized")}", output.ToString());
                Assert.Null(XSetting.Config.CurrentPassword);
            }
            finally
            {
                // Restores the password and relaunches signed in even when the test fails, since
                // later tests use the same account.
                ChangePassword("elsewhere", Server.Password);
                Screen.LaunchSignedIn();
            }
        }
    }
}
