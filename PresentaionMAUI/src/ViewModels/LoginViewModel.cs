/*
 * Drives the login page: it fills the name with the current account, loads the reset-password link
 * when online, and on sign-in sends the name and password to IAuthCommand. On OK it stores the
 * account, looks up its id, switches XSetting.Config to it, resets API auth, sets up the cache and
 * opens the main view; any other code sets ErrorText. IsButtonsEnabled keeps a second tap from
 * starting another sign-in while one is running.
 */
using System.Windows.Input;
using Common;
using Common.Commands;
using Common.Helpers;
using Common.Models;
using Domain.Models;
using Presentaion.MAUI.Services.Interfaces;

namespace Presentaion.MAUI.ViewModels;

public class LoginViewModel : BaseViewModel
{
    private string _name;
    private string _password;
    private string _errorText;
    private string _urlResetPass;
    private bool _isHidePassword = true;

    public string Name
    {
        get => _name;
        set { _name = value; OnPropertyChanged(nameof(Name)); }
    }

    public string Password
    {
        get => _password;
        set { _password = value; OnPropertyChanged(nameof(Password)); }
    }

    public bool IsHidePassword
    {
        get => _isHidePassword;
        set { _isHidePassword = value; OnPropertyChanged(nameof(IsHidePassword)); }
    }

    public string ErrorText
    {
        get => _errorText;
        set { _errorText = value; OnPropertyChanged(nameof(ErrorText)); }
    }

    /// <summary>
    /// The reset-password link of the OEM info; null hides the link.
    /// </summary>
    public string UrlResetPass
    {
        get => _urlResetPass;
        set { _urlResetPass = value; OnPropertyChanged(nameof(UrlResetPass)); }
    }

    public ICommand TogglePassword => new Command(() => IsHidePassword = !IsHidePassword);

    public ICommand SiginCommand => new Command(async () => await SignInAction());

    public ICommand ResetPassCommand => new Command(async () => await Browser.OpenAsync(UrlResetPass, BrowserLaunchMode.External));

    public override async Task InitializeAsync(object? parameter)
    {
        Name = XSetting.Config.CurrentAccount;
        // When CheckOffline reports true, the link is not fetched and stays null, which hides it.
        if (!CheckOffline())
        {
            UrlResetPass = await OemInfoHelper.GetUrlResetPass();
        }
    }

    /// <summary>
    /// Checks the credentials with the server, stores the account as the current one and opens
    /// the main view; a refusal or an empty field shows the error text.
    /// </summary>
    private async Task SignInAction()
    {
        // Ignores taps while a sign-in runs; the flag is cleared below and restored in finally.
        if (!IsButtonsEnabled) return;
        if (string.IsNullOrEmpty(Name) || string.IsNullOrEmpty(Password))
        {
            ErrorText = Strings["mobile.login.error.empty"];
            return;
        }
        // Comes after the empty-field test, so empty fields are reported even when offline.
        if (CheckOffline()) return;

        IsButtonsEnabled = false;
        try
        {
            var request = new TRequest();
            request.Body.Name = Name;
            request.Body.Password = Password;
            var response = await Application.ServiceProvider.Instance.Get<IAuthCommand>().Execute(request);
            switch (response.Code)
            {
                case Status.OK:
                    ErrorText = null;
                    var account = new TRequest();
                    // The new row has no Id yet; it is read back from the account list below.
                    account.Body.Account = new Account { Name = Name, Password = Password };
                    await Application.ServiceProvider.Instance.Get<IAddAccountCommand>().Execute(account);
                    List<Account> accounts = (await Application.ServiceProvider.Instance.Get<IGetAccountsCommand>().Execute(new TRequest())).Body.Accounts;
                    XSetting.Config.CurrentAccount = Name;
                    XSetting.Config.CurrentPassword = Password;
                    // First throws when no stored row has this name, so this step depends on the
                    // add above having stored it.
                    XSetting.Config.CurrentId = accounts.First(a => a.Name == Name).Id;
                    // Called only after Config holds the new name and password; moved above the
                    // Config lines, it would act while the earlier account's values are still set.
                    ApiHelper.ResetAuth();
                    CacheHelper.Init(App.THUMBNAIL_SIZE, App.CACHE_RETENTION_DAYS);
                    await AppContainer.Resolve<INavigationService>().NavigateToAsync<MainViewModel>();
                    break;
                case Status.Unauthorized:
                    ErrorText = Strings["mobile.login.error.unauthorized"];
                    break;
                // OffLine can still come back here if the connection is lost after the
                // CheckOffline test.
                case Status.OffLine:
                    ErrorText = Strings["common.error.offline"];
                    break;
                default:
                    ErrorText = Strings["common.error.noexpected"];
                    break;
            }
        }
        finally
        {
            // Re-enables the buttons on every path, including an exception thrown by a command or
            // by navigation.
            IsButtonsEnabled = true;
        }
    }
}
