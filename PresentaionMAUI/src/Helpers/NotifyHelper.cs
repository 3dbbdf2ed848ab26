/*
 * Keeps push notifications for the current account in step with a stored setting. Init registers
 * the device's FCM token with the server when the cached setting is on. SetEnable first sends the
 * new on/off state and token through IToggleNotifyCommand. Only after that succeeds does it save
 * the setting through ISetSettingCommand and update XSetting.Cst. Both requests take the account
 * from XSetting.Config.CurrentAccount.
 */
using Common;
using Common.Commands;
using Common.Helpers;
using Common.Models;
using CommunityToolkit.Maui.Core.Extensions;
using Domain.Helpers;
using Plugin.Firebase.Bundled.Shared;
using Plugin.Firebase.CloudMessaging;

namespace Presentaion.MAUI.Helpers
{
    /// <summary>
    /// NotifyHelperクラス。
    /// </summary>
    internal static class NotifyHelper
    {
        private const string NOTIFY_TYPE_FCM = "fcm";

        /// <summary>
        /// 通知の有無。
        /// </summary>
        public static bool IsNotify { get { return StringHelper.NumString2Bool(XSetting.Cst[SettingKey.COM_NOTFY]); } }

        /// <summary>
        /// スラット：クロスプラットフォーム、入力した通知プラグインを初期化。
        /// </summary>
        public static void Init()
        {
            if (IsNotify)
            {
                // The returned task is not awaited. Init therefore returns before registration
                // finishes, and the result is not checked.
                Register(true);
            }
        }

        /// <summary>
        /// スラット：クロスプラットフォーム、通知の実施状況を管理。
        /// </summary>
        /// <param name="isEnable">通知を有効の場合、テルー私。</param>
        /// <returns>処理の成功失敗。</returns>
        public async static Task<bool> SetEnable(bool isEnable)
        {
            // If the server registration fails, the setting is neither saved nor cached, and false
            // is returned.
            if (!await Register(isEnable))
            {
                return false;
            }

            // 設定更新
            var request = new TRequest();
            request.Body.AccountName = XSetting.Config.CurrentAccount;
            request.Body.Key = SettingKey.COM_NOTFY;
            request.Body.Value = StringHelper.Bool2NumString(isEnable);
            var response = await Application.ServiceProvider.Instance.Get<ISetSettingCommand>().Execute(request);
            // The cached value changes only on an OK response, and a failed save returns false.
            if (Status.OK == response.Code)
            {
                XSetting.Cst[SettingKey.COM_NOTFY] = StringHelper.Bool2NumString(isEnable);
            }
            return Status.OK == response.Code;
        }

        /// <summary>
        /// スラット：単一プラットフォーム、FCM プラグインを使用し登録オペレーション。
        /// </summary>
        /// <param name="isEnable">通知を有効の場合、テルー私。</param>
        /// <returns>処理の成功失敗。</returns>
        private async static Task<bool> Register(bool isEnable)
        {
            var request = new TRequest();
            request.Body.OemId = XSetting.All[SettingKey.APP].Brand.Id;
            request.Body.User = XSetting.Config.CurrentAccount;
            request.Body.Notify = StringHelper.Bool2NumString(isEnable);
            request.Body.Dev = NOTIFY_TYPE_FCM;
            // The FCM token is fetched on every call, so the server receives the device's current
            // token together with the flag.
            request.Body.Dt = await CrossFirebaseCloudMessaging.Current.GetTokenAsync();
            var response = await Application.ServiceProvider.Instance.Get<IToggleNotifyCommand>().Execute(request);
            return Status.OK == response.Code;
        }

        public static CrossFirebaseSettings CreateCrossFirebaseSettings()
        {
            return new CrossFirebaseSettings(false, true, true);
        }
    }
}
