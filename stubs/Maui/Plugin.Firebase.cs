// Stand-in for the Plugin.Firebase package (a sign-in and push service, not served here): the
// members the app calls. Its push token is made on this machine, once per process; no push
// message ever arrives, so the two events are never raised.
namespace Plugin.Firebase.Auth
{
    public interface IFirebaseAuth
    {
    }

    public static class CrossFirebaseAuth
    {
        public static IFirebaseAuth Current { get; } = new FirebaseAuth();

        private class FirebaseAuth : IFirebaseAuth
        {
        }
    }
}

namespace Plugin.Firebase.CloudMessaging
{
    public class FCMNotificationTappedEventArgs : EventArgs
    {
    }

    public class FCMNotificationReceivedEventArgs : EventArgs
    {
    }

    public interface IFirebaseCloudMessaging
    {
        event EventHandler<FCMNotificationTappedEventArgs> NotificationTapped;
        event EventHandler<FCMNotificationReceivedEventArgs> NotificationReceived;
        Task<string> GetTokenAsync();
    }

    public static class CrossFirebaseCloudMessaging
    {
        public static IFirebaseCloudMessaging Current { get; } = new FirebaseCloudMessaging();

        private class FirebaseCloudMessaging : IFirebaseCloudMessaging
        {
            private readonly string _token = Guid.NewGuid().ToString("N");

            public event EventHandler<FCMNotificationTappedEventArgs> NotificationTapped { add { } remove { } }
            public event EventHandler<FCMNotificationReceivedEventArgs> NotificationReceived { add { } remove { } }

            public Task<string> GetTokenAsync() => Task.FromResult(_token);
        }
    }
}

namespace Plugin.Firebase.Bundled.Shared
{
    public class CrossFirebaseSettings
    {
        public CrossFirebaseSettings(bool isAuthEnabled, bool isCloudMessagingEnabled, bool isAnalyticsEnabled)
        {
            IsAuthEnabled = isAuthEnabled;
            IsCloudMessagingEnabled = isCloudMessagingEnabled;
            IsAnalyticsEnabled = isAnalyticsEnabled;
        }

        public bool IsAuthEnabled { get; }
        public bool IsCloudMessagingEnabled { get; }
        public bool IsAnalyticsEnabled { get; }
    }
}
