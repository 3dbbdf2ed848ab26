/*
 * Supplies the Android side of platform-specific calls. The UI type is always Android, and the
 * lifecycle and post-build hooks do nothing here. HideKeyboard hides the soft keyboard for the
 * focused view. The nested permission classes pick Android permissions by API level. Up to API 32
 * (Sv2), media access uses READ_EXTERNAL_STORAGE; from API 33 it needs READ_MEDIA_IMAGES and
 * READ_MEDIA_VIDEO. Notifications need POST_NOTIFICATIONS from API 33 (Tiramisu) and use the base
 * list below that.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Application.Helpers;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.LifecycleEvents;
using Microsoft.Maui.Platform;
using static Microsoft.Maui.ApplicationModel.Permissions;

namespace Presentaion.MAUI.Helpers
{
    /// <summary>
    /// PlatformHelperクラス（Android）
    /// </summary>
    public class PlatformHelper
    {
        /// <summary>
        /// プロパティ：ユーザーインターフェースタイプ。
        /// </summary>
        public static UIType UIType { get { return UIType.Android; } }

        /// <summary>
        /// スラット：単一プラットフォーム、プラットフォームビルダーの設定
        /// </summary>
        /// <param name="builder">ビルダー。</param>
        /// <returns>なし。</returns>
        public static void ConfigureLifecycle(ILifecycleBuilder builder)
        {
        }

        /// <summary>
        /// スラット：アフタービルダー、プラットフォームの追加初期化。
        /// </summary>
        /// <remarks>
        /// なし。
        /// </remarks>
        /// <returns>なし。</returns>
        public static void AdditionalInitialization()
        {
        }

        /// <summary>
        /// The keyboard is hidden against the focused view, so nothing happens when no view in the
        /// current activity has focus.
        /// </summary>
        public static void HideKeyboard()
        {
            if (Microsoft.Maui.ApplicationModel.Platform.CurrentActivity.CurrentFocus != null)
            {
                Microsoft.Maui.ApplicationModel.Platform.CurrentActivity.HideKeyboard(Microsoft.Maui.ApplicationModel.Platform.CurrentActivity.CurrentFocus);
            }
        }

        /// <summary>
        /// クラス：読み書き、通知アップロード
        /// </summary>
        public class InstantUploadPermission : BasePlatformPermission
        {
            /// <summary>
            /// プロパティ：要求される権限。
            /// </summary>
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions => Build.VERSION.SdkInt <= BuildVersionCodes.SV2
                ? [(Android.Manifest.Permission.ReadExternalStorage, true)]
                : [(Android.Manifest.Permission.ReadMediaImages, true), (Android.Manifest.Permission.ReadMediaVideo, true)];
        }

        /// <summary>
        /// クラス：通知、使用をリクエスト。
        /// </summary>
        public class NotifyPermission : BasePlatformPermission
        {
            /// <summary>
            /// プロパティ：要求される権限。
            /// </summary>
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions => Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu
                ? [(Android.Manifest.Permission.PostNotifications, true)]
                : base.RequiredPermissions;
        }
    }
}
