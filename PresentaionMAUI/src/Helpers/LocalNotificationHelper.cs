/*
 * Shows a local notification whose title is the given message. It uses one fixed notification ID
 * and, on Android, the "icon" resource as the small icon.
 */
using Plugin.LocalNotification;

namespace Presentaion.MAUI.Helpers
{
    public class LocalNotificationHelper
    {
        /// <summary>
        /// Every notification raised here shares this ID.
        /// </summary>
        private const int LOCAL_NOTIFICATION_ID = 1001;
        private const string LOCAL_NOTIFICATION_ICON = "icon";

        public static void Notify(string message)
        {
            var notification = new NotificationRequest
            {
                NotificationId = LOCAL_NOTIFICATION_ID,
                Title = message,
                Android =
                {
                    // ローカル通知アイコン
                    IconSmallName = { ResourceName = LOCAL_NOTIFICATION_ICON },
                }
            };
            notification.Show();
        }
    }
}
