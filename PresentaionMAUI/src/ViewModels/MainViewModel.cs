/*
 * Backs the main page and its flyout menu. On load it asks IGetStorageCommand for the storage
 * figures and shows them as formatted text and a rate, hands an Unauthorized reply to
 * UnauthorizedAction, and routes menu keys to the trash, settings or help page. NotifyHelper is
 * started when the page initializes.
 */
using System.Windows.Input;
using Common.Commands;
using Common.Helpers;
using Common.Models;
using Presentaion.MAUI.Helpers;
using Presentaion.MAUI.Services.Interfaces;

namespace Presentaion.MAUI.ViewModels;

public class MainViewModel : BaseViewModel
{
    private bool _flyoutIsPresented;
    private string _usage;
    private double _usedRate;

    public bool FlyoutIsPresented
    {
        get => _flyoutIsPresented;
        set { _flyoutIsPresented = value; OnPropertyChanged(nameof(FlyoutIsPresented)); }
    }

    /// <summary>
    /// The storage usage shown in the flyout, e.g. "1.5GB of 10GB used".
    /// </summary>
    public string Usage
    {
        get => _usage;
        set { _usage = value; OnPropertyChanged(nameof(Usage)); }
    }

    public double UsedRate
    {
        get => _usedRate;
        set { _usedRate = value; OnPropertyChanged(nameof(UsedRate)); }
    }

    public ICommand LoadedCommand => new Command(async () => await LoadStorageAction());

    public ICommand MenuCommand => new Command<string>(async key => await MenuAction(key));

    public override Task InitializeAsync(object? parameter)
    {
        NotifyHelper.Init();
        return base.InitializeAsync(parameter);
    }

    private async Task LoadStorageAction()
    {
        // When offline, the request is skipped and the last usage shown stays on screen.
        if (CheckOffline()) return;
        var response = await Application.ServiceProvider.Instance.Get<IGetStorageCommand>().Execute(new TRequest());
        // Only OK updates the display; any code other than OK or Unauthorized is ignored and the
        // earlier values stay.
        if (Status.OK == response.Code)
        {
            StorageInfo storage = StorageInfo.Parse(response.Body);
            // Both sizes pass through Long2Readable and are put into the localized format in the
            // order used first, then maximum.
            Usage = string.Format(Strings["mobile.format.usage"], storage.UsedSize.Long2Readable(), storage.MaxSize.Long2Readable());
            UsedRate = storage.UsedRate;
        }
        else if (Status.Unauthorized == response.Code)
        {
            await UnauthorizedAction();
        }
    }

    private async Task MenuAction(string key)
    {
        // The flyout closes before any navigation, also for a key that matches no case, which then
        // navigates nowhere.
        FlyoutIsPresented = false;
        var navigation = AppContainer.Resolve<INavigationService>();
        switch (key)
        {
            case MConstantHelper.MENUV_MNITEM_T:
                await navigation.NavigateToAsync<TrashViewModel>();
                break;
            case MConstantHelper.MENUV_MNITEM_S:
                await navigation.NavigateToAsync<SettingViewModel>();
                break;
            case MConstantHelper.MENUV_MNITEM_H:
                await navigation.NavigateToAsync<HelpViewModel>();
                break;
        }
    }
}
