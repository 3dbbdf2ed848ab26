// Stand-in for the Plugin.LocalNotification package (not served here): a notification request
// that Show() writes to standard output, as this machine has no notification tray.
namespace Plugin.LocalNotification
{
    public class AndroidIcon
    {
        public string ResourceName { get; set; }
    }

    public class AndroidOptions
    {
        public AndroidIcon IconSmallName { get; } = new AndroidIcon();
    }

    public class NotificationRequest
    {
        public int NotificationId { get; set; }
        public string Title { get; set; }
        public AndroidOptions Android { get; } = new AndroidOptions();

        public Task<bool> Show()
        {
            Console.WriteLine($"[notification {NotificationId}] {Title}");
            return Task.FromResult(true);
        }
    }

    public static class LocalNotificationExtensions
    {
        public static MauiAppBuilder UseLocalNotification(this MauiAppBuilder builder) => builder;
    }
}
