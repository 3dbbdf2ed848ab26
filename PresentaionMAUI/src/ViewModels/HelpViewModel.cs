/*
 * Builds the help menu list and handles taps on its entries. InitializeAsync fills Items in stages
 * on a background task: it shows two fixed entries first, then adds either an offline notice or
 * one entry per extension that OemInfoHelper reports. Each stage publishes a new collection.
 * OpenAction sends a tapped item to a page or to the external browser, based on its Key, and uses
 * IsButtonsEnabled to block repeat taps until a delay passes.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Presentaion.MAUI.Helpers;
using Presentaion.MAUI.Models;
using Presentaion.MAUI.Services.Interfaces;

namespace Presentaion.MAUI.ViewModels
{
    public class HelpViewModel : BaseViewModel
    {
        private ObservableCollection<Item> _items = null!;

        public ObservableCollection<Item> Items
        {
            get => _items;
            set
            {
                _items = value;
                OnPropertyChanged(nameof(Items));
            }
        }

        /// <summary>
        /// Each read of OpenCommand creates a new Command that wraps OpenAction.
        /// </summary>
        public ICommand OpenCommand { get => new Command<Item>(OpenAction); }

        public HelpViewModel()
        {
        }

        public override async Task InitializeAsync(object parameter)
        {
            await Task.Run(async () =>
            {
                List<Item> items = new List<Item>()
                {
                    new Item()
                    {
                        Key = MConstantHelper.HELPV_MNITEM_I,
                        Description = Strings["mobile.text.appinfo"]
                    },
                    new Item()
                    {
                        Key = MConstantHelper.HELPV_MNITEM_P,
                        Description = Strings["mobile.text.policy"]
                    }
                };

                // Publishing here shows the fixed entries before the offline check and the
                // extension lookup finish; later stages replace the collection instead of changing
                // it.
                Items = new ObservableCollection<Item>(items);

                if (CheckOffline())
                {
                    // The offline entry has an empty Key, so OpenAction ignores taps on it.
                    items.Add(new Item()
                    {
                        Key = string.Empty,
                        Description = Strings["common.error.offline"]
                    });

                    Items = new ObservableCollection<Item>(items);

                    return;
                }

                await Common.Helpers.OemInfoHelper.GetExtensions((title, url) =>
                {
                    // Extension entries use the URL as their Key, so OpenAction sends them to its
                    // default branch, which opens the external browser.
                    items.Add(new Item()
                    {
                        Key = url,
                        Code = MaterialHelper.Open_In_Browser,
                        Description = title
                    });
                });

                Items = new ObservableCollection<Item>(items);
            });
        }

        private async void OpenAction(Item item)
        {
            // Null items, empty keys and taps made while a previous action is still running are
            // ignored.
            if (!IsButtonsEnabled || item == null || string.IsNullOrEmpty(item.Key)) return;

            IsButtonsEnabled = false;

            try
            {
                switch (item.Key)
                {
                    case MConstantHelper.HELPV_MNITEM_I:
                        await AppContainer.Resolve<INavigationService>().NavigateToAsync<AppInfoViewModel>();
                        break;
                    case MConstantHelper.HELPV_MNITEM_P:
                        // When offline, the privacy policy page is not opened, but buttons are
                        // still re-enabled after the delay.
                        if (CheckOffline()) break;
                        await AppContainer.Resolve<INavigationService>().NavigateToAsync<PrivacypolicyViewModel>();
                        break;
                    default:
                        await Browser.OpenAsync(item.Key, BrowserLaunchMode.External);
                        break;
                }
            }
            catch (Exception)
            {
                // A page or link that fails to open is reported, and buttons are re-enabled below.
                DialogHelper.ShowToast(Strings["common.error.noexpected"]);
            }

            // The delay runs after success or failure alike, keeping buttons disabled for
            // DOUBLE_TAP_PROHIBITED_INTERVAL so a double tap cannot start a second action.
            await Task.Delay(MConstantHelper.DOUBLE_TAP_PROHIBITED_INTERVAL);

            IsButtonsEnabled = true;
        }
    }
}
