/*
 * Tests the common layer directly through the command service provider and helpers, without the
 * UI: sign-in, password change, storage figures, size text, OEM links, policy agreement and push
 * registration. Tests that change the shared password restore it in finally, then call Boot.SignIn
 * so later tests can still sign in with Server.Password.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Application;
using Common;
using Common.Commands;
using Common.Helpers;
using Common.Models;
using Common.Services;
using Domain.Helpers;
using Xunit;

namespace Tests.Common
{
    public class AccountJobsTests
    {
        /// <summary>
        /// Returns only the status code of the auth command for the name and password.
        /// </summary>
        private static async Task<Status> SignIn(string name, string password)
        {
            var request = new TRequest();
            request.Body.Name = name;
            request.Body.Password = password;
            return (await ServiceProvider.Instance.Get<IAuthCommand>().Execute(request)).Code;
        }

        [Fact]
        public async Task SignInAcceptsTheRightPasswordOnly()
        {
            Boot.SignIn();
            Assert.Equal(Status.OK, await SignIn(Server.Account, Server.Password));
            Assert.Equal(Status.Unauthorized, await SignIn(Server.Account, "wrong"));
            Assert.Equal(Status.Unauthorized, await SignIn("", Server.Password));
            // Points the shared client back at the server account after the attempts.
            Boot.SignIn();
        }

        [Fact]
        public async Task ChangedPasswordSignsInAndTheOldOneIsRefused()
        {
            Boot.SignIn();
            var request = new TRequest();
            request.Body.NewPassword = "changed-2";
            // Changes the password of the account the shared client is signed in as.
            Assert.Equal(Status.OK, (await ServiceProvider.Instance.Get<IUpdPasswordCommand>().Execute(request)).Code);
            try
            {
                Assert.Equal(Status.OK, await SignIn(Server.Account, "changed-2"));
                Assert.Equal(Status.Unauthorized, await SignIn(Server.Account, Server.Password));
            }
            finally
            {
                // Signs in with the new password first, then sets Server.Password back.
                await SignIn(Server.Account, "changed-2");
                request.Body.NewPassword = Server.Password;
                await ServiceProvider.Instance.Get<IUpdPasswordCommand>().Execute(request);
                Boot.SignIn();
            }
        }

        [Fact]
        public async Task StorageFiguresFollowTheFilesStored()
        {
            Boot.SignIn();
            async Task<StorageInfo> Storage() => StorageInfo.Parse((await ServiceProvider.Instance.Get<IGetStorageCommand>().Execute(new TRequest())).Body);
            var before = await Storage();
            var local = Path.Combine(Boot.DataPath, "storage.bin");
            File.WriteAllBytes(local, new byte[3000]);
            Assert.Equal(Status.OK, (await UploadHelper.UploadFile(local, "/Documents/storage-" + Guid.NewGuid().ToString("N"), "storage.bin")).Code);

            var uploaded = await Storage();
            // Uploading 3000 bytes must raise both the real and the used size by exactly 3000, and
            // free space must equal max minus used.
            Assert.Equal(before.RealSize + 3000, uploaded.RealSize);
            Assert.Equal(before.UsedSize + 3000, uploaded.UsedSize);
            Assert.Equal(uploaded.MaxSize - uploaded.UsedSize, uploaded.FreeSize);
        }

        [Fact]
        public void SizesReadWithTheirUnitUpToGB()
        {
            Assert.Equal("0B", 0L.Long2Readable());
            Assert.Equal("7B", 7L.Long2Readable());
            // 1024 stays in bytes, so the unit changes only above 1024. 300123 / 1024 = 293.088…,
            // shown as 293.09KB, and 5 << 40 bytes shows as 5,120GB because GB is the largest
            // unit.
            Assert.Equal("1,024B", 1024L.Long2Readable());
            Assert.Equal("293.09KB", 300123L.Long2Readable());
            Assert.Equal("5,120GB", (5L << 40).Long2Readable());
        }

        [Fact]
        public async Task OemInfoGivesTheExtensionLinksAndTheResetLink()
        {
            Boot.SignIn();
            var links = new Dictionary<string, string>();
            // GetExtensions reports each link through the callback; the Help title maps to the
            // server's /help.
            Assert.True(await OemInfoHelper.GetExtensions((title, url) => links[title] = url));
            Assert.Equal(Server.Url + "/help", links["Help"]);
            Assert.Equal(Server.Url + "/reset", await OemInfoHelper.GetUrlResetPass());
        }

        [Fact]
        public async Task PrivacyPolicyIsAgreedOnlyAfterAgreeOrWhenTheServerHasNone()
        {
            _ = Boot.DataPath;
            XSetting.Cst.Remove(SettingKey.COM_PHASH);
            PrivacypolicyHelper Restart() => Boot.RestartPrivacyPolicy();

            // With no stored hash, the policy is not agreed, yet its file is still saved at
            // LocalFile.
            Assert.False(Restart().IsAgreed);
            Assert.True(File.Exists(PrivacypolicyHelper.Default.LocalFile));
            PrivacypolicyHelper.Default.AgreeAsync();
            // AgreeAsync is not awaited, so the test polls up to 100 times at 50 ms.
            for (var i = 0; i < 100 && !PrivacypolicyHelper.Default.IsAgreed; i++) Thread.Sleep(50);
            Assert.True(PrivacypolicyHelper.Default.IsAgreed);

            // What a restart reads: the hash stored for no account.
            var request = new TRequest();
            request.Body.Key = SettingKey.COM_PHASH;
            List<Domain.Models.Setting> stored = (await ServiceProvider.Instance.Get<ISqliteService>().GetSettings(request)).Body;
            // Loads the single stored row into Cst the way a restart would, so the next helper
            // counts as agreed.
            XSetting.Cst[SettingKey.COM_PHASH] = Assert.Single(stored).Value;
            Assert.True(Restart().IsAgreed);

            // With the server's policy file removed and no hash stored, a restart counts as
            // agreed; the file is written back in finally.
            var policy = File.ReadAllText(Server.PrivacyPolicy);
            File.Delete(Server.PrivacyPolicy);
            try
            {
                XSetting.Cst.Remove(SettingKey.COM_PHASH);
                Assert.True(Restart().IsAgreed);
            }
            finally
            {
                File.WriteAllText(Server.PrivacyPolicy, policy);
            }
        }

        [Fact]
        public async Task PushRegistrationOnAndOffReachTheNotifyEndpoint()
        {
            Boot.SignIn();
            // Registration is sent on and then off, and each call must return OK.
            foreach (var notify in new[] { "1", "0" })
            {
                var request = new TRequest();
                request.Body.OemId = "oem";
                request.Body.User = Server.Account;
                request.Body.Dev = "device-1";
                request.Body.Notify = notify;
                request.Body.Dt = "token";
                Assert.Equal(Status.OK, (await ServiceProvider.Instance.Get<IToggleNotifyCommand>().Execute(request)).Code);
            }
        }
    }
}
