using Common.Helpers;
using Presentaion.MAUI.Services.Interfaces;

namespace Presentaion.MAUI;

public partial class App : Microsoft.Maui.Controls.Application
{
    public const int THUMBNAIL_SIZE = 256;
    public const int CACHE_RETENTION_DAYS = 30;

    public App()
    {
        InitializeComponent();
        AppContainer.RegisterDependencies();
    }

    /// <summary>
    /// True while the app is in the background.
    /// </summary>
    public static bool IsSleeping { get; private set; }

    /// <summary>
    /// Opens the window, then the first page: the privacy policy until it is agreed, then the
    /// main view or the login.
    /// </summary>
    protected override Window CreateWindow(Microsoft.Maui.IActivationState? activationState)
    {
        var window = new Window(new ContentPage());
        // Started once the window is open, so that the first page replaces its blank one.
        Dispatcher.Dispatch(() => _ = StartAsync());
        return window;
    }

    private static async Task StartAsync()
    {
        var navigation = AppContainer.Resolve<INavigationService>();
        if (await Task.Run(() => PrivacypolicyHelper.Default.IsAgreed))
        {
            await navigation.InitializeAsync();
        }
        else
        {
            await navigation.NavigateToAsync<ViewModels.PrivacypolicyViewModel>(true);
        }
    }

    protected override void OnSleep() => IsSleeping = true;

    protected override void OnResume() => IsSleeping = false;
}
