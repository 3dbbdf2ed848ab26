/*
 * Builds the MAUI app by chaining the toolkit, local notifications, lifecycle hooks and icon font
 * onto the builder. It then registers Firebase auth and two DependencyService services and
 * initializes platform, bootstrap and helper state. Building the app is the last step.
 */
using Common;
using Common.Helpers;
using CommunityToolkit.Maui;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.LifecycleEvents;
using Plugin.Firebase.Auth;
using Plugin.Firebase.CloudMessaging;
using Plugin.LocalNotification;
using Presentaion.MAUI.Helpers;
using Presentaion.MAUI.Services;
using Presentaion.MAUI.Services.Interfaces;
using Presentaion.MAUI.Views;

namespace Presentaion.MAUI;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>()
            .UseMauiCommunityToolkit()
            .UseLocalNotification()
            .ConfigureLifecycleEvents(PlatformHelper.ConfigureLifecycle)
            .ConfigureFonts(fonts =>
            {
                // Views refer to this font by the alias "Material".
                fonts.AddFont("MaterialIconsRegular.ttf", "Material");
            });

        // The factory returns the plugin's shared instance, so the container hands out that same
        // object.
        builder.Services.AddSingleton<IFirebaseAuth>((_) => CrossFirebaseAuth.Current);
        CrossFirebaseCloudMessaging.Current.NotificationTapped += (sender, e) =>
        {
        };

        CrossFirebaseCloudMessaging.Current.NotificationReceived += (sender, e) =>
        {
        };

        PlatformHelper.AdditionalInitialization();
        BootstrapperService.Initialize();


        LoggerHelper.Debug("*");

        DependencyService.Register<IMediaFileService, MediaFileService>();
        DependencyService.Register<IInstantUploadService, InstantUploadService>();

        // Both helpers get their settings here, before the app is built: the data path, the
        // thumbnail size and the cache retention days.
        PrivacypolicyHelper.Init(XSetting.DataPath);
        CacheHelper.Init(App.THUMBNAIL_SIZE, App.CACHE_RETENTION_DAYS);

        return builder.Build();
    }
}
