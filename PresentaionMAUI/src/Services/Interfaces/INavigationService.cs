/*
 * Declares navigation keyed by view model type, constrained to BaseViewModel: async page and popup
 * navigation with an optional parameter, plus root checks and synchronous pops.
 */
using Presentaion.MAUI.ViewModels;

namespace Presentaion.MAUI.Services.Interfaces;

public interface INavigationService
{
    Task InitializeAsync();

    Task NavigateToAsync<TViewModel>(object parameter = default) where TViewModel : BaseViewModel;

    Task PopupNavigateToAsync<TViewModel>(object parameter = default) where TViewModel : BaseViewModel;

    bool IsRoot();

    void PopToRoot(bool animated = true);

    void PopAsync(bool animated = true);
}
