using System.Windows.Input;
using Common.Helpers;
using Presentaion.MAUI.Services.Interfaces;

namespace Presentaion.MAUI.ViewModels;

public class PrivacypolicyViewModel : BaseViewModel
{
    private bool _isLoading = true;
    private bool _agreeButtonIsVisible;

    /// <summary>
    /// The policy as downloaded at start.
    /// </summary>
    public string PrivacypolicyUrl => new Uri(PrivacypolicyHelper.Default.LocalFile).AbsoluteUri;

    public bool IsLoading
    {
        get => _isLoading;
        set { _isLoading = value; OnPropertyChanged(nameof(IsLoading)); }
    }

    /// <summary>
    /// Shown when the policy opens at start to be agreed (with a parameter), not from help.
    /// </summary>
    public bool AgreeButtonIsVisible
    {
        get => _agreeButtonIsVisible;
        set { _agreeButtonIsVisible = value; OnPropertyChanged(nameof(AgreeButtonIsVisible)); }
    }

    public ICommand NavigatedCommand => new Command(() => IsLoading = false);

    /// <summary>
    /// Links out of the policy open in the browser.
    /// </summary>
    public ICommand NavigatingCommand => new Command<WebNavigatingEventArgs>(async e =>
    {
        if (e.Url == PrivacypolicyUrl) return;
        e.Cancel = true;
        await Browser.OpenAsync(e.Url, BrowserLaunchMode.External);
    });

    public ICommand AgreeCommand => new Command(async () =>
    {
        await PrivacypolicyHelper.Default.AgreeAsync();
        await AppContainer.Resolve<INavigationService>().InitializeAsync();
    });

    public override Task InitializeAsync(object? parameter)
    {
        AgreeButtonIsVisible = parameter != null;
        return base.InitializeAsync(parameter);
    }
}
