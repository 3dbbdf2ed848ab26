// The net10.0 counterpart of Helpers/PlatformHelper.Android.cs (which needs Android): the same
// members; this machine has no lifecycle hooks, keyboard or runtime permissions to ask for.
using Application.Helpers;
using Microsoft.Maui.LifecycleEvents;
using static Microsoft.Maui.ApplicationModel.Permissions;

namespace Presentaion.MAUI.Helpers
{
    public class PlatformHelper
    {
        public static UIType UIType { get { return UIType.Android; } }

        public static void ConfigureLifecycle(ILifecycleBuilder builder)
        {
        }

        public static void AdditionalInitialization()
        {
        }

        public static void HideKeyboard()
        {
        }

        /// <summary>
        /// A permission this machine does not ask for: granted.
        /// </summary>
        public class GrantedPermission : BasePermission
        {
            public override Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(PermissionStatus.Granted);

            public override Task<PermissionStatus> RequestAsync() => Task.FromResult(PermissionStatus.Granted);

            public override void EnsureDeclared()
            {
            }

            public override bool ShouldShowRationale() => false;
        }

        public class InstantUploadPermission : GrantedPermission
        {
        }

        public class NotifyPermission : GrantedPermission
        {
        }
    }
}
