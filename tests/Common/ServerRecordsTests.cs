/*
 * Tests server-side records reached through commands. These are the trash with its size, restore
 * and permanent delete; the versions kept when an upload replaces a file; share tickets; backups
 * filed under a device model; and the operation log together with the version answer. Each test
 * signs in and works in its own folder from Boot. It reads results through the RemoteFile and
 * TicketInfo helpers or by parsing the JSON body, and checks stored files directly through
 * Boot.OnServer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Application;
using Common.Commands;
using Common.Helpers;
using Common.Models;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Common
{
    public class ServerRecordsTests
    {
        /// <summary>
        /// Creates a request and lets the lambda fill its dynamic Body by member name.
        /// </summary>
        private static TRequest Body(Action<dynamic> fill)
        {
            var request = new TRequest();
            fill(request.Body);
            return request;
        }

        /// <summary>
        /// Parses the storage answer and keeps only TrashSize, which the trash test compares before
        /// and after each step.
        /// </summary>
        private static async Task<long> TrashSize()
            => StorageInfo.Parse((await ServiceProvider.Instance.Get<IGetStorageCommand>().Execute(new TRequest())).Body).TrashSize;

        private static async Task<List<RemoteFile>> Trash()
        {
            var response = await ServiceProvider.Instance.Get<IGetTrashListCommand>().Execute(new TRequest());
            // Trash entries are built with GenerateTrashList, not the normal listing parser.
            return RemoteFile.GenerateTrashList(response.Body);
        }

        [Fact]
        public async Task TrashListsRestoresToTheOriginalFolderAndDeletesForGood()
        {
            Boot.SignIn();
            var folder = Boot.NewFolder("trash");
            Boot.Upload(folder + "/keep.txt", new byte[100]);
            Boot.Upload(folder + "/sub/gone.txt", new byte[40]);
            var before = await TrashSize();
            await RemoteFile.FromHref(folder + "/keep.txt").Delete();
            await RemoteFile.FromHref(folder + "/sub").Delete();
            // 100 + 40 = 140 bytes. Deleting the folder sub counts the 40-byte file inside it.
            Assert.Equal(before + 140, await TrashSize());

            var trash = await Trash();
            var keep = trash.Single(t => t.Href == folder + "/keep.txt");
            // The item's Restore and IRestoreCommand by Href are two ways in. Both must put the
            // item back at its original path, and the trash size must return to its starting
            // value.
            Assert.Equal(Status.OK, (await keep.Restore()).Code);
            Assert.Equal(100, RemoteFile.FromHref(folder + "/keep.txt").Size);
            Assert.Equal(Status.OK, (await ServiceProvider.Instance.Get<IRestoreCommand>().Execute(Body(b => b.Href = folder + "/sub"))).Code);
            Assert.True(File.Exists(Boot.OnServer(folder + "/sub/gone.txt")));
            Assert.Equal(before, await TrashSize());

            await RemoteFile.FromHref(folder + "/keep.txt").Delete();
            await RemoteFile.FromHref(folder + "/sub").Delete();
            // After a second delete, one item is removed for good by Href and the other through
            // its trash entry's CompDelete.
            Assert.Equal(Status.OK, (await ServiceProvider.Instance.Get<IDeleteCompleteCommand>().Execute(Body(b => b.Href = folder + "/keep.txt"))).Code);
            Assert.Equal(Status.OK, (await (await Trash()).Single(t => t.Href == folder + "/sub").CompDelete()).Code);
            Assert.DoesNotContain(await Trash(), t => t.Href.StartsWith(folder));
            Assert.Equal(before, await TrashSize());
            // Once an item is deleted for good, restoring the same path answers NotFound.
            Assert.Equal(Status.NotFound, (await ServiceProvider.Instance.Get<IRestoreCommand>().Execute(Body(b => b.Href = folder + "/keep.txt"))).Code);
        }

        [Fact]
        public async Task UploadOverAFileKeepsAVersionThatCanBeFetchedRewoundAndDeleted()
        {
            Boot.SignIn();
            var href = Boot.NewFolder("history") + "/h.txt";
            // The file is uploaded three times, with sizes 1, 2 and 3. Each overwrite keeps the
            // replaced content as a version, so the versions have sizes 1 and 2.
            Boot.Upload(href, new byte[] { 1 });
            Boot.Upload(href, new byte[] { 2, 2 });
            Boot.Upload(href, new byte[] { 3, 3, 3 });

            // Reads the items array from the JSON body of the history answer.
            async Task<JArray> Versions() => (JArray)JObject.Parse((await ServiceProvider.Instance.Get<IGetHistoryListCommand>().Execute(href)).Body)["items"];
            var versions = await Versions();
            Assert.Equal(new long[] { 1, 2 }, versions.Select(v => (long)v["actualsize"]));
            // The version numbers are taken from the answer, not assumed.
            var first = (int)versions[0]["version"];
            var second = (int)versions[1]["version"];

            var got = await ServiceProvider.Instance.Get<IHistoryGetCommand>().Execute(Body(b => { b.Href = href; b.Version = first; }));
            Assert.Equal(new byte[] { 1 }, (byte[])got.Body);

            // Rewinding to the first version brings back the 1-byte content. The 3-byte content
            // that it replaces becomes a version, and the 1-byte version leaves the list, which
            // gives sizes 2 and 3.
            Assert.Equal(Status.OK, (await ServiceProvider.Instance.Get<IRewindHistoryCommand>().Execute(Body(b => { b.Href = href; b.Version = first; }))).Code);
            Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(Boot.OnServer(href)));
            Assert.Equal(new long[] { 2, 3 }, (await Versions()).Select(v => (long)v["actualsize"]));

            // Deleting the 2-byte version leaves only the 3-byte one.
            Assert.Equal(Status.OK, (await ServiceProvider.Instance.Get<IDeleteHistoryCommand>().Execute(Body(b => { b.Href = href; b.Version = second; }))).Code);
            Assert.Equal(new long[] { 3 }, (await Versions()).Select(v => (long)v["actualsize"]));
        }

        /// <summary>
        /// Builds a release-ticket request: flag 1 for a file and 2 for a folder. A null accessCode
        /// issues a new ticket, and passing an existing code changes that ticket. The other
        /// arguments default to empty strings.
        /// </summary>
        private static TRequest Ticket(string path, int flag, string accessCode = null, string countLimit = "", string shareKind = "", string password = "", string dateLimit = "")
            => Body(b =>
            {
                b.FilePath = path;
                b.FileFolderFlag = flag;
                b.AccessCode = accessCode;
                b.AccessPassword = password;
                b.AccessDateLimit = dateLimit;
                b.AccessCountLimit = countLimit;
                b.ShareKind = shareKind;
            });

        [Fact]
        public async Task TicketsAreIssuedChangedListedShownOnTheListingAndRemoved()
        {
            Boot.SignIn();
            var folder = Boot.NewFolder("ticket");
            Boot.Upload(folder + "/share/f.txt", new byte[3]);
            var release = ServiceProvider.Instance.Get<IReleaseTicketCommand>();

            var file = await release.Execute(Ticket(folder + "/share/f.txt", 1, countLimit: "5"));
            Assert.Equal(Status.OK, file.Code);
            Assert.Equal("5", (string)file.Body.accessCountLimit);
            // Folder ticket with share kind 2, a password and a date limit.
            var dir = await release.Execute(Ticket(folder + "/share", 2, shareKind: "2", password: "pw", dateLimit: "2030/01/31"));
            Assert.Equal(Status.OK, dir.Code);
            string code = dir.Body.accessCode;
            // Passing the code back with share kind 1 changes that ticket. The answer shows share
            // kind 1 and an empty password, because the password argument defaults to empty.
            var changed = await release.Execute(Ticket(folder + "/share", 2, accessCode: code, shareKind: "1"));
            Assert.Equal(1L, (long)changed.Body.shareKind);
            Assert.Equal("", (string)changed.Body.accessPassword);

            List<TicketInfo> all = null;
            await TicketInfo.GetList(list => all = list);
            var mine = all.Where(t => t.FilePath.StartsWith(folder)).ToList();
            Assert.Equal(2, mine.Count);
            var folderTicket = mine.Single(t => t.IsDirectory);
            // ShareKind.ALL is what share kind 1, set above, reads back as.
            Assert.Equal(ShareKind.ALL, folderTicket.ShareKind);
            Assert.Equal(code, folderTicket.AccessCode);
            Assert.Contains(global::Common.XSetting.Strings["common.sharekind.1"], StringHelper.GetTicketSummary(folderTicket));
            // The file ticket's summary shows 0 / 5: no accesses so far against its count limit of
            // 5.
            Assert.Contains("0 / 5", StringHelper.GetTicketSummary(mine.Single(t => !t.IsDirectory)));

            // Type 2 keeps only folder tickets. Results and Offset page the list, so Results 1
            // gives exactly one ticket.
            var folders = await ServiceProvider.Instance.Get<IGetTicketListCommand>().Execute(Body(b => { b.Type = "2"; b.Results = "100"; b.Offset = "0"; }));
            Assert.All((List<TicketInfo>)TicketInfo.GenerateList(folders.Body), t => Assert.True(t.IsDirectory));
            var page = await ServiceProvider.Instance.Get<IGetTicketListCommand>().Execute(Body(b => { b.Results = "1"; b.Offset = "0"; }));
            Assert.Single(TicketInfo.GenerateList(page.Body));

            var listing = RemoteFile.GenerateList((await ServiceProvider.Instance.Get<IGetListCommand>().Execute(Body(b => b.Href = folder))).Body);
            // The folder listing holds only share, and share is marked as having a ticket.
            Assert.True(((List<RemoteFile>)listing).Single().HasTicket);
            List<TicketInfo> detail = null;
            await TicketInfo.Detail(folder + "/share/f.txt", list => detail = list);
            Assert.False(Assert.Single(detail).IsDirectory);
            Assert.Single(TicketInfo.GenerateList((await ServiceProvider.Instance.Get<IGetTicketDetailCommand>().Execute(folder + "/share")).Body));

            // One ticket is removed through its TicketInfo item and the other by access code;
            // neither may then be listed.
            Assert.Equal(Status.OK, (await detail[0].Delete()).Code);
            Assert.Equal(Status.OK, (await ServiceProvider.Instance.Get<IDeleteTicketCommand>().Execute(Body(b => b.AccessCode = code))).Code);
            await TicketInfo.GetList(list => all = list);
            Assert.DoesNotContain(all, t => t.FilePath.StartsWith(folder));
        }

        [Fact]
        public async Task BackupsOfAModelAreListedAndFetched()
        {
            Boot.SignIn();
            // The model name holds a space and the characters #, & and -, which the listing and
            // fetch below must handle.
            var model = "model #&-" + Guid.NewGuid().ToString("N").Substring(0, 6);
            Boot.Upload($"/Backup/{model}/photo.jpg", new byte[] { 9, 8, 7 });
            var list = await ServiceProvider.Instance.Get<IGetBackupsCommand>().Execute(Body(b => { b.path = "/Backup"; b.model = model; }));
            Assert.Equal(Status.OK, list.Code);
            dynamic item = Assert.Single((List<object>)list.Body);
            Assert.Equal($"/Backup/{model}/photo.jpg", (string)item.href);
            var got = await ServiceProvider.Instance.Get<IGetBackupCommand>().Execute(Body(b => b.Href = (string)item.href));
            Assert.Equal(new byte[] { 9, 8, 7 }, (byte[])got.Body);
            // A model with no backups answers NG, not an empty list.
            Assert.Equal(Status.NG, (await ServiceProvider.Instance.Get<IGetBackupsCommand>().Execute(Body(b => { b.path = "/Backup"; b.model = "none"; }))).Code);
        }

        [Fact]
        public async Task OperationLogHoldsTheOperationsWithTheirCodesAndVersionAnswers()
        {
            Boot.SignIn();
            var folder = Boot.NewFolder("log");
            Boot.Upload(folder + "/o.txt", new byte[1]);
            await RemoteFile.FromHref(folder + "/o.txt").Delete();
            await ServiceProvider.Instance.Get<IRestoreCommand>().Execute(Body(b => b.Href = folder + "/o.txt"));
            string body = (await ServiceProvider.Instance.Get<IGetOpeHisListCommand>().Execute(new TRequest())).Body;
            var log = JObject.Parse(body)["items"]
                .Where(i => ((string)i["path"]).StartsWith(folder)).Select(i => (Operation)(int)i["operation"]);
            // The expected entries, in order, for this folder: its creation, the upload, the
            // delete and the restore.
            Assert.Equal(new[] { Operation.MKDIR, Operation.UPLOADEXT, Operation.DELETE, Operation.TRS_RESTORE }, log);

            var version = await ServiceProvider.Instance.Get<IGetVersionCommand>().Execute(new TRequest());
            Assert.Equal(Status.OK, version.Code);
            // The version answer is JSON whose version member must not be empty.
            Assert.False(string.IsNullOrEmpty((string)JObject.Parse(version.Body)["version"]));
        }
    }
}
