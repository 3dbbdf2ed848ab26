/*
 * Checks one of three permissions and asks for it only if needed. Each enum value maps to a MAUI
 * permission object, and the notification and media-access checks come from PlatformHelper.
 */
using Microsoft.Maui.ApplicationModel;
using static Microsoft.Maui.ApplicationModel.Permissions;

namespace Presentaion.MAUI.Helpers
{
    /// <summary>
    /// PermissionHelperクラス。
    /// </summary>
    public class PermissionHelper
    {
        /// <summary>
        /// 権限種別（通知、カメラ、読み書き）
        /// </summary>
        public enum Permission { NOTIFY, CAMERA, INSTANT }

        /// <summary>
        /// スラット：単一プラットフォーム、権限する前に更新リクエスト。
        /// </summary>
        /// <param name="request">リクエスト：申請の権限名。</param>
        /// <returns>処理の成功失敗。</returns>
        public static async Task<bool> RequestPermissions(Permission request)
        {
            BasePermission permission = request switch
            {
                Permission.NOTIFY => new PlatformHelper.NotifyPermission(),
                Permission.CAMERA => new Camera(),
                Permission.INSTANT => new PlatformHelper.InstantUploadPermission(),
                _ => null
            };

            // A value outside the three cases maps to null and counts as granted. An already
            // granted permission returns true without prompting.
            if (permission is null || PermissionStatus.Granted == await permission.CheckStatusAsync())
            {
                return true;
            }
            return PermissionStatus.Granted == await permission.RequestAsync();
        }
    }
}
