/*
 * Android entry activity that passes launch and later intents to Firebase Cloud Messaging, sets up
 * the dialog library on each resume, and routes back presses through the navigation service.
 */
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Extensions;
using Android.OS;
using AndroidX.Activity;
using AndroidX.Core.App;
using Common.Helpers;
using Firebase;
using Microsoft.Maui;
using Plugin.Firebase.CloudMessaging;
using Presentaion.MAUI.Services.Interfaces;

namespace Presentaion.MAUI;

[Activity(
Theme = "@style/SplashTheme",
MainLauncher = true,
ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density,
LaunchMode = LaunchMode.SingleTop)]
public class MainActivity : MauiAppCompatActivity
{
    protected override void OnCreate(Bundle savedInstanceState)
    {
        LoggerHelper.Debug("*");
        base.OnCreate(savedInstanceState);
        // Passing this activity ties the callback to its lifecycle, so the callback stops when the
        // activity is destroyed.
        OnBackPressedDispatcher.AddCallback(this, new BackPressed());
        HandleIntent(Intent);
        FirebaseApp.InitializeApp(this);
    }

    protected override void OnNewIntent(Intent? intent)
    {
        LoggerHelper.Debug("*");
        base.OnNewIntent(intent);
        // SingleTop delivers a relaunch here instead of creating a new activity, so it gets the
        // same handling as the launch intent.
        HandleIntent(intent);
    }
    protected override void OnResume()
    {
        LoggerHelper.Debug("*");
        base.OnResume();
        UserDialogs.Init(this);
    }

    private static void HandleIntent(Intent intent)
    {
        FirebaseCloudMessagingImplementation.OnNewIntent(intent);
    }

    private class BackPressed : OnBackPressedCallback
    {
        public BackPressed() : base(true) { }

        /// <summary>
        /// Because the callback stays enabled, the system never closes the activity itself, so at
        /// the root page this method finishes it.
        /// </summary>
        public override void HandleOnBackPressed()
        {
            var navigation = AppContainer.Resolve<INavigationService>();
            if (!navigation.IsRoot())
            {
                navigation.PopAsync();
            }
            else
            {
                Platform.CurrentActivity.Finish();
            }
        }

    }
}
