/*
 * Shows the tickets attached to one remote file or folder, and lets the user delete a ticket, edit
 * it or copy its link. InitializeAsync stores the RemoteFileItem passed in by navigation and
 * raises change notices for the header values derived from it. LoadedCommand and RefreshCommand
 * then fetch that item's tickets by its Href and replace TicketList. MoreCommand's action sheet
 * routes each ticket to the delete, edit or copy action. A delete ends in another refresh unless
 * the server reports Unauthorized. RefreshAction reads _remoteFileItem.Href, so InitializeAsync
 * must have stored a RemoteFileItem before either refresh command runs.
 */
using CommunityToolkit.Maui.Core.Extensions;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows.Input;
using Common.Helpers;
using Common.Models;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Presentaion.MAUI.Helpers;
using Presentaion.MAUI.Models;
using Presentaion.MAUI.Services.Interfaces;
using Path = System.IO.Path;

namespace Presentaion.MAUI.ViewModels
{
    public class TicketInfoViewModel : BaseViewModel
    {
        /// <summary>
        /// Set only by InitializeAsync. Icon, Name and ParentPath are computed from it on every
        /// read, so bindings see new values only when InitializeAsync raises their notices.
        /// </summary>
        private RemoteFileItem _remoteFileItem;
        private ObservableCollection<TicketItem> _ticketList;

        public ImageSource Icon => (ImageSource)_remoteFileItem?.Icon;
        public string Name => _remoteFileItem?.Name;
        /// <summary>
        /// Path.GetDirectoryName returns null for a null Href, so ParentPath is null until a
        /// RemoteFileItem is stored.
        /// </summary>
        public string ParentPath => Path.GetDirectoryName(_remoteFileItem?.Href);

        public ObservableCollection<TicketItem> TicketList
        {
            get => _ticketList;
            set
            {
                _ticketList = value;
                OnPropertyChanged(nameof(TicketList));
            }
        }

        /// <summary>
        /// Both commands run the same refresh, and each getter builds a new Command on every read.
        /// </summary>
        public ICommand LoadedCommand => new Command(RefreshAction);
        public ICommand RefreshCommand => new Command(RefreshAction);

        /// <summary>
        /// A null item does nothing. Any action sheet still held in _currentActionSheet is disposed
        /// first, so only the newest sheet is kept.
        /// </summary>
        public ICommand MoreCommand => new Command<TicketItem>((item) =>
        {
            if (item == null)
                return;

            _currentActionSheet?.Dispose();
            _currentActionSheet = DialogHelper.ShowActionSheet(cfg =>
            {
                cfg.Add(Strings["common.text.delete.ticket"], async () => await DeleteTicketAction(item), MConstantHelper.ICON_DELETE);
                cfg.Add(Strings["common.text.change.ticket"], async () => await EditTicketAction(item), MConstantHelper.ICON_EDIT);
                cfg.Add(Strings["common.text.copy.url"], async () => await CopyUrlAction(item), MConstantHelper.ICON_COPY);
            });
        });

        public ICommand NewTicketCommand => new Command(NewTicketAction);

        public TicketInfoViewModel()
        { }

        public override Task InitializeAsync(object parameter)
        {
            // The `as` cast leaves _remoteFileItem null for any other parameter type. The three
            // notices make bindings re-read the derived header values.
            _remoteFileItem = parameter as RemoteFileItem;
            OnPropertyChanged(nameof(Icon));
            OnPropertyChanged(nameof(Name));
            OnPropertyChanged(nameof(ParentPath));
            return base.InitializeAsync(parameter);
        }

        /// <summary>
        /// Runs only after the user confirms. On success or an ordinary failure the list is
        /// refreshed afterwards, so it reflects the server either way. Unauthorized hands off to
        /// UnauthorizedAction and skips the refresh.
        /// </summary>
        private async Task DeleteTicketAction(TicketItem item)
        {
            if (item == null)
                return;

            var isDelete = await DialogHelper.ShowConfirm(Strings["mobile.ticket.confirm.delete.dialog.message"], Strings["mobile.ticket.confirm.delete.dialog.title"],
                Strings["common.action.delete"]);
            if (isDelete)
            {
                // When CheckOffline returns true, both the delete request and the refresh are
                // skipped.
                if (CheckOffline(Strings["mobile.ticket.message.delete.failure"]))
                    return;

                var ret = await item.TicketInfo.Delete();
                if (Status.OK == ret.Code)
                {
                    DialogHelper.ShowToast(Strings["mobile.ticket.message.delete.success"]);
                }
                else
                {
                    if (Status.Unauthorized == ret.Code)
                    {
                        await UnauthorizedAction();
                        return;
                    }
                    else
                    {
                        // The failure line comes first; the offline reason is added on the next
                        // line only for OffLine.
                        var text = new StringBuilder().AppendLine(Strings["mobile.ticket.message.delete.failure"]);
                        if (Status.OffLine == ret.Code)
                            text.Append(Strings["common.error.offline"]);
                        DialogHelper.ShowToast(text.ToString());
                    }
                }
                RefreshAction();
            }
        }

        /// <summary>
        /// Passes the TicketItem as the navigation parameter, while NewTicketAction passes the
        /// RemoteFileItem, so TicketEditViewModel receives either type.
        /// </summary>
        private static async Task EditTicketAction(TicketItem item)
        {
            await AppContainer.Resolve<INavigationService>().NavigateToAsync<TicketEditViewModel>(item);
        }

        private static async Task CopyUrlAction(TicketItem item)
        {
            // Copies the ticket's AccessUrl and confirms with a toast once the clipboard write has
            // finished.
            await Clipboard.SetTextAsync(item.TicketInfo.AccessUrl);
            DialogHelper.ShowToast(Strings["common.ticket.message.copied"]);
        }

        /// <summary>
        /// IsButtonsEnabled blocks repeat taps: it stays false until navigation completes and the
        /// DOUBLE_TAP_PROHIBITED_INTERVAL delay has passed.
        /// </summary>
        private async void NewTicketAction()
        {
            if (!IsButtonsEnabled)
                return;
            IsButtonsEnabled = false;

            await AppContainer.Resolve<INavigationService>().NavigateToAsync<TicketEditViewModel>(_remoteFileItem);
            await Task.Delay(MConstantHelper.DOUBLE_TAP_PROHIBITED_INTERVAL);
            IsButtonsEnabled = true;
        }

        private async void RefreshAction()
        {
            // IsBusy is raised before the offline check, so the offline branch must clear it
            // again.
            IsBusy = true;
            if (CheckOffline())
            {
                IsBusy = false;
                return;
            }

            // TicketItem.Detail hands the fetched list to the callback, which replaces TicketList
            // with a new collection. The returned status then picks the response below.
            var ret = await TicketItem.Detail(_remoteFileItem.Href, list =>
            {
                TicketList = new ObservableCollection<TicketItem>(list);
            });

            IsBusy = false;
            if (Status.OK != ret.Code)
            {
                if (Status.Unauthorized == ret.Code)
                    await UnauthorizedAction();
                else if (Status.NotFound == ret.Code)
                {
                    // NotFound means the item itself is gone: the toast names it, and the page is
                    // popped.
                    DialogHelper.ShowToast(string.Format(Strings["common.message.notfound"], Name));
#pragma warning disable CS4014 // This async call is not awaited
                    // PopAsync is started without awaiting it, so RefreshAction finishes without
                    // waiting for the pop.
                    AppContainer.Resolve<INavigationService>().PopAsync();
#pragma warning restore CS4014 // This async call is not awaited
                }
                else
                    DialogHelper.ShowToast(Strings["common.error.noexpected"]);
            }
        }
    }
}
