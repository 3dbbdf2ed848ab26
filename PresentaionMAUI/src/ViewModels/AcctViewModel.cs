/*
 * Shows the signed-in account and signs it out: the logout command closes the calling popup and
 * asks for confirmation. Then, behind a progress dialog, it turns off instant upload, deletes the
 * account through IDelAccountCommand, disposes the caches, clears the stored password and opens
 * the login page.
 */
using System.Windows.Input;

using Autofac;

using Common;

using CommunityToolkit.Maui.Views;

using Microsoft.Maui.ApplicationModel;

using Presentaion.MAUI.Helpers;
using Presentaion.MAUI.Models;

namespace Presentaion.MAUI.ViewModels;

public class AcctViewModel : BaseViewModel
{
    public string Account => XSetting.Config.CurrentAccount;

    public AcctViewModel()
    {
    }

    /// <summary>
    /// Each read builds a new Command that is bound to the static logout handler.
    /// </summary>
    public ICommand LogoutCommand => new Command<Popup>(LogoutAction);

    private static async void LogoutAction(Popup popup)
    {
        // Close the popup
        await popup.CloseAsync();

        // Confirm the signout
        if (!await DialogHelper.ShowConfirm(Strings["mobile.confirm.signout.message"], Strings["mobile.confirm.signout.title"], Strings["mobile.text.signout"])) return;

        // The progress dialog stays up until navigation finishes, because it is disposed at the
        // end of this block.
        using (DialogHelper.ShowProgress())
        {
            // Stop instant capture if it's on
            if (InstantUploadManager.IsEnabled) await InstantUploadManager.Disable();

            // Delete the account
            var req = new Common.Models.TRequest();
            req.Body.Name = XSetting.Config.CurrentAccount;
            await Application.ServiceProvider.Instance.Get<Common.Commands.IDelAccountCommand>().Execute(req);

            // Dispose all the caches
            Common.Helpers.CacheHelper.Default.Dispose(true);

            // Clear the current password
            XSetting.Config.CurrentPassword = null;

            // Go to the login page
            await AppContainer.Resolve<Services.Interfaces.INavigationService>().NavigateToAsync<LoginViewModel>();
        }
    }
}
