/*
 * Maps view model types to views and opens views by view model type. Navigation creates the view,
 * relies on its constructor having set BindingContext to the view model, awaits InitializeAsync
 * with the parameter, places the page, then awaits PostInitializeAsync. Main and login pages
 * replace the app root; other pages are pushed onto MainView's current page. The pop helpers act
 * only on that stack and only when it holds more than its root.
 */
using Presentaion.MAUI.Services.Interfaces;
using Presentaion.MAUI.Views;
using CommunityToolkit.Maui.Views;
using Presentaion.MAUI.Helpers;
using Domain.Models;
using Microsoft.Maui.Controls;

namespace Presentaion.MAUI.Services;

/// <summary>
///     <see cref="INavigationService"/> implementation.
/// </summary>
public class NavigationService : INavigationService
{
    /// <summary>
    /// An unregistered view model type makes the lookups below throw KeyNotFoundException.
    /// </summary>
    private readonly Dictionary<Type, Type> _viewTypes; // ViewModel-View pairs.

    public NavigationService()
    {
        _viewTypes = new()
        {
            { typeof(ViewModels.LoginViewModel),        typeof(LoginView) },
            { typeof(ViewModels.MainViewModel),         typeof(MainView) },
            { typeof(ViewModels.AcctViewModel),         typeof(AcctView) },
            { typeof(ViewModels.FileViewModel),         typeof(FileView) },
            { typeof(ViewModels.FileItemViewModel),     typeof(FileItemView) },
            { typeof(ViewModels.TicketEditViewModel),   typeof(TicketEditView) },
            { typeof(ViewModels.TicketInfoViewModel),   typeof(TicketInfoView) },
            { typeof(ViewModels.TicketListViewModel),   typeof(TicketListView) },
            { typeof(ViewModels.TrashViewModel),        typeof(TrashView) },
            { typeof(ViewModels.SettingViewModel),      typeof(SettingView) },
            { typeof(ViewModels.HelpViewModel),         typeof(HelpView) },
            { typeof(ViewModels.AppInfoViewModel),      typeof(AppInfoView) },
            { typeof(ViewModels.PrivacypolicyViewModel),typeof(PrivacypolicyView) },
            { typeof(ViewModels.ProgressViewModel),     typeof(ProgressView)},
        };
    }

    public async Task InitializeAsync()
    {
        // Reads credentials from XSetting.Config, so the config must already be loaded.
        if (AccoutHelper.ValidAccount(new Account()
        {
            Name = Common.XSetting.Config.CurrentAccount,
            Password = Common.XSetting.Config.CurrentPassword
        }))
        {
            await NavigateToAsync<ViewModels.MainViewModel>();
            return;
        }

        await NavigateToAsync<ViewModels.LoginViewModel>();
    }

    public Task NavigateToAsync<TViewModel>(object parameter = null) where TViewModel : ViewModels.BaseViewModel
    {
        // Page creation and MainPage changes run on the UI thread; the returned task completes
        // when Navigate's task does.
        return MainThread.InvokeOnMainThreadAsync(() => Navigate(typeof(TViewModel), parameter));
    }

    public async Task PopupNavigateToAsync<TViewModel>(object parameter = null) where TViewModel : ViewModels.BaseViewModel
    {
        Type vmType = typeof(TViewModel);
        if (null == _viewTypes[vmType])
        {
            throw new Exception($"No page for view model:{vmType}");
        }

        Popup page = Activator.CreateInstance(_viewTypes[vmType]) as Popup;
        // The popup gets InitializeAsync but no PostInitializeAsync; ShowPopupAsync's task
        // completes when the popup closes.
        await (page.BindingContext as ViewModels.BaseViewModel).InitializeAsync(parameter);

        await Microsoft.Maui.Controls.Application.Current.MainPage.ShowPopupAsync(page);
    }

    protected async Task Navigate(Type vmType, object parameter)
    {
        if (null == _viewTypes[vmType])
        {
            throw new Exception($"No page for view model:{vmType}");
        }

        Page page = Activator.CreateInstance(_viewTypes[vmType]) as Page;
        await (page.BindingContext as ViewModels.BaseViewModel).InitializeAsync(parameter);

        if (page is MainView || page is LoginView)
        {
            Microsoft.Maui.Controls.Application.Current.MainPage = page;
        }
        else if(page is PrivacypolicyView && parameter != null)
        {
            // Only with a parameter does the privacy policy become the root inside its own
            // NavigationPage; without one it falls through to the push branch.
            Microsoft.Maui.Controls.Application.Current.MainPage = new NavigationPage(page);
        }
        else if (Microsoft.Maui.Controls.Application.Current.MainPage is MainView mainView)
        {
            // When the root is not a MainView the page is not shown, yet PostInitializeAsync still
            // runs.
            await mainView.CurrentPage.Navigation.PushAsync(page);
        }
        // Runs after the page has been set as root or pushed.
        await (page.BindingContext as ViewModels.BaseViewModel).PostInitializeAsync(parameter);
    }

    public bool IsRoot()
    {
        if (Microsoft.Maui.Controls.Application.Current.MainPage is MainView mainView)
        {
            // A count of one means only the root page is on the stack; without a MainView there is
            // no stack to pop, so it counts as root.
            return (1 == mainView.CurrentPage.Navigation.NavigationStack.Count);
        }
        else { return true; }
    }

    public void PopToRoot(bool animated)
    {
        if (!IsRoot())
        {
            if (Microsoft.Maui.Controls.Application.Current.MainPage is MainView mainView)
            {
                // Not awaited, so the method returns before the pop finishes.
                mainView.CurrentPage.Navigation.PopToRootAsync(animated);
            }
        }
    }

    public void PopAsync(bool animated)
    {
        if (!IsRoot())
        {
            if (Microsoft.Maui.Controls.Application.Current.MainPage is MainView mainView)
            {
                mainView.CurrentPage.Navigation.PopAsync(animated);
            }
        }
    }
}
