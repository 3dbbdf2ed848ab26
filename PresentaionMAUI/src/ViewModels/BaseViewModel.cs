using System.Runtime.CompilerServices;

using Common;

using I18NPortable;

using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Networking;

using Presentaion.MAUI.Helpers;
using Presentaion.MAUI.Models;

namespace Presentaion.MAUI.ViewModels;

public class BaseViewModel : BindableObject
{
    #region #### Constructors ####
    public BaseViewModel() { }
    #endregion

    #region #### Private Fields ####
    private readonly static Task DummyTask = Task.Run(() => { });
    protected IDisposable? _currentActionSheet;

    private bool _isButtonsEnabled = true;
    private bool _isBusy;
    #endregion

    #region #### Properties ####
    public bool IsBusy
    {
        get => _isBusy;
        set
        {
            _isBusy = value;
            OnPropertyChanged(nameof(IsBusy));
        }
    }

    public bool IsButtonsEnabled
    {
        get => _isButtonsEnabled;
        set
        {
            _isButtonsEnabled = value;
            OnPropertyChanged(nameof(IsButtonsEnabled));
        }
    }

    public static II18N Strings => XSetting.Strings;
    #endregion

    #region #### Public Method ####
    public virtual Task InitializeAsync(object? parameter) => DummyTask;

    public virtual Task PostInitializeAsync(object? parameter) => DummyTask;
    #endregion

    #region #### Protected Method ####
    protected static bool CheckOffline(string? message = null)
    {
        var isOffline = NetworkAccess.Internet != Connectivity.NetworkAccess;
        if (isOffline)
            Task.Run(async () =>
            {
                await Task.Delay(500);
                var sb = new System.Text.StringBuilder();
                if (!string.IsNullOrEmpty(message))
                    sb.AppendLine(message);
                DialogHelper.ShowToast(sb.Append(Strings["common.error.offline"]).ToString());
            });
        return isOffline;
    }

    protected static async Task UnauthorizedAction()
    {
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            // Show the message
            await DialogHelper.ShowAlert(Strings["mobile.error.unauthorized"]);

            using (DialogHelper.ShowProgress())
            {
                // Stop InstantCapture if it running
                if (InstantUploadManager.IsEnabled) await InstantUploadManager.Disable();

                // Clear all caches
                Common.Helpers.CacheHelper.Default.Dispose(false);

                // Reset the password
                XSetting.Config.CurrentPassword = null;

                // Navigate to login page
                await AppContainer.Resolve<Services.Interfaces.INavigationService>().NavigateToAsync<LoginViewModel>();
            }
        });
    }

    protected static void DebugPrintMethod(object? message = null, [CallerMemberName] string method = null!)
    {
#if DEBUG && TRACE
        var args = message == null
            ? string.Empty
            : string.Concat("(", message, ")");
        System.Diagnostics.Debug.WriteLine($"{method}\t{args}");
#endif
    }
    #endregion
}
