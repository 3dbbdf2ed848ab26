/*
 * Checks the start path from launch to the first screen: privacy policy, then login, then main
 * view. Each test resets config or the stored policy agreement, relaunches with Screen.Launch, and
 * waits for the view model it expects. The last test checks that the main view's menu entries open
 * trash, settings and help.
 */
using System.Collections.Generic;
using System.Linq;
using Application;
using Common;
using Common.Commands;
using Common.Helpers;
using Common.Models;
using Domain.Helpers;
using Domain.Models;
using Presentaion.MAUI.Helpers;
using Presentaion.MAUI.ViewModels;
using Xunit;

namespace Tests.App
{
    public class StartTests
    {
        /// <summary>
        /// Launches signed in first, so data is set up and the policy agreed, then clears the
        /// current account and password so the next launch stops at login.
        /// </summary>
        private static void SignedOut()
        {
            Screen.LaunchSignedIn();
            XSetting.Config.CurrentAccount = null;
            XSetting.Config.CurrentPassword = null;
        }

        [Fact]
        public void FirstStartShowsThePolicyAndAgreeingLeadsToLoginLaterStartsSkipIt()
        {
            SignedOut();
            // Removing the stored hash and restarting the helper leaves the policy unagreed, so
            // the launch shows it with the agree button.
            XSetting.Cst.Remove(SettingKey.COM_PHASH);
            Boot.RestartPrivacyPolicy();
            Screen.Launch();
            var policy = Screen.Shown<PrivacypolicyViewModel>();
            Assert.True(policy.AgreeButtonIsVisible);
            Screen.Run(policy.AgreeCommand);
            Screen.Shown<LoginViewModel>();
            Screen.Until(() => XSetting.Cst.ContainsKey(SettingKey.COM_PHASH), "the stored agreement");

            // A later launch skips the policy and goes to login; after Boot.SignIn it goes
            // straight to the main view.
            Screen.Launch();
            Screen.Shown<LoginViewModel>();
            Boot.SignIn();
            Screen.Launch();
            Screen.Shown<MainViewModel>();
        }

        [Fact]
        public void LoginReachesTheMainViewAndStoresTheAccountOrShowsTheError()
        {
            SignedOut();
            Screen.Launch();
            var login = Screen.Shown<LoginViewModel>();
            Screen.Until(() => login.UrlResetPass == Server.Url + "/reset", "the reset link");

            Screen.OnMain(() => { login.Name = Server.Account; login.Password = ""; return 0; });
            Screen.Run(login.SiginCommand);
            // Checked without a wait, so the empty-password error is set while the command runs,
            // before any server reply.
            Assert.Equal(XSetting.Strings["mobile.login.error.empty"], login.ErrorText);
            Screen.OnMain(() => login.Password = "wrong");
            Screen.Run(login.SiginCommand);
            // The refusal of a wrong password arrives asynchronously, hence the wait.
            Screen.Until(() => login.ErrorText == XSetting.Strings["mobile.login.error.unauthorized"], "the refusal");

            Screen.OnMain(() => login.Password = Server.Password);
            Screen.Run(login.SiginCommand);
            Screen.Shown<MainViewModel>();
            List<Account> accounts = ServiceProvider.Instance.Get<IGetAccountsCommand>().Execute(new TRequest()).Result.Body.Accounts;
            // Exactly one stored account is marked current, and its Id must equal the config's
            // CurrentId.
            var stored = accounts.Single(a => a.IsCurrent == 1);
            Assert.Equal((Server.Account, Server.Password, stored.Id), (stored.Name, stored.Password, XSetting.Config.CurrentId));
        }

        [Fact]
        public void MainShowsTheUsageAndTheMenuOpensTrashSettingsAndHelp()
        {
            Screen.LaunchSignedIn();
            var main = Screen.Shown<MainViewModel>();
            Screen.Until(() => main.Usage != null, "the usage");
            StorageInfo storage = StorageInfo.Parse(ServiceProvider.Instance.Get<IGetStorageCommand>().Execute(new TRequest()).Result.Body);
            // The usage text is built from the server's storage figures with Long2Readable; the
            // rate is compared to 6 decimal places.
            Assert.Equal(string.Format(XSetting.Strings["mobile.format.usage"], storage.UsedSize.Long2Readable(), storage.MaxSize.Long2Readable()), main.Usage);
            Assert.Equal(storage.UsedRate, main.UsedRate, 6);
            Screen.Run(main.MenuCommand, MConstantHelper.MENUV_MNITEM_T);
            Screen.Shown<TrashViewModel>();
            Screen.Run(main.MenuCommand, MConstantHelper.MENUV_MNITEM_S);
            Screen.Shown<SettingViewModel>();
            Screen.Run(main.MenuCommand, MConstantHelper.MENUV_MNITEM_H);
            Screen.Shown<HelpViewModel>();
        }
    }
}
