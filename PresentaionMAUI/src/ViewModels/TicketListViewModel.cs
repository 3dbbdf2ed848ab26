/*
 * Lists every ticket and can narrow the list to folders or files. RefreshAction fetches the full
 * list through TicketItem.GetList's callback into _ticketListAll. FilterList then derives
 * TicketList from that list according to TicketFilter. Setting TicketFilter reapplies the filter
 * to the cached list without fetching again. MoreCommand's action sheet leads to delete, edit or
 * copy, and a delete ends in a refresh unless the server reports Unauthorized.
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

namespace Presentaion.MAUI.ViewModels
{
    public class TicketListViewModel : BaseViewModel
    {
        private ObservableCollection<TicketItem> _ticketList;
        /// <summary>
        /// FilterList handles only ALL, FOLDER and FILE. Any other value leaves TicketList as it
        /// was, which is null until one of those three is applied.
        /// </summary>
        private TicketFilter _ticketFilter;

        public ObservableCollection<TicketItem> TicketList
        {
            get => _ticketList;
            set
            {
                _ticketList = value;
                OnPropertyChanged(nameof(TicketList));
            }
        }

        public TicketFilter TicketFilter
        {
            get => _ticketFilter;
            set
            {
                _ticketFilter = value;
                OnPropertyChanged(nameof(TicketFilter));
                // Refilters straight away from _ticketListAll, so changing the filter needs no
                // network call.
                FilterList();
            }
        }

        public ICommand LoadedCommand => new Command(RefreshAction);
        public ICommand RefreshCommand => new Command(RefreshAction);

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

        /// <summary>
        /// The unfiltered result of the last fetch. It starts empty, so a filter applied before the
        /// first refresh yields an empty list.
        /// </summary>
        private List<TicketItem> _ticketListAll = new();

        public TicketListViewModel()
        { }

        /// <summary>
        /// Runs only after the user confirms. Success and ordinary failures both end in a refresh.
        /// Unauthorized goes to UnauthorizedAction and skips the refresh.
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
                        // The failure line comes first. The offline reason is added on the next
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
        /// Opens TicketEditViewModel with the TicketItem as its parameter.
        /// </summary>
        private static async Task EditTicketAction(TicketItem item)
        {
            await AppContainer.Resolve<INavigationService>().NavigateToAsync<TicketEditViewModel>(item);
        }

        private static async Task CopyUrlAction(TicketItem item)
        {
            // Copies the ticket's AccessUrl, then confirms with a toast.
            await Clipboard.SetTextAsync(item.TicketInfo.AccessUrl);
            DialogHelper.ShowToast(Strings["common.ticket.message.copied"]);
        }

        private async void RefreshAction()
        {
            // The offline check runs before IsBusy is raised; clearing IsBusy here ends any busy
            // state left showing.
            if (CheckOffline())
            {
                IsBusy = false;
                return;
            }

            IsBusy = true;

            // The callback stores the whole list before filtering, so a later filter change can
            // reuse it.
            var ret = await TicketItem.GetList(list =>
            {
                _ticketListAll = list;
                FilterList();
            });

            IsBusy = false;

            if (Status.OK != ret.Code)
            {
                if (Status.Unauthorized == ret.Code)
                    await UnauthorizedAction();
                else
                    DialogHelper.ShowToast(Strings["common.error.noexpected"]);
            }
        }

        /// <summary>
        /// Each case builds a new ObservableCollection. FindAll copies the matches into a new list
        /// and leaves _ticketListAll intact. For example, with 3 folders and 2 files, FOLDER gives
        /// 3 items, FILE gives 2 and ALL gives 5.
        /// </summary>
        private void FilterList()
        {
            switch (_ticketFilter)
            {
                default: return;
                case TicketFilter.ALL:
                    TicketList = new ObservableCollection<TicketItem>(_ticketListAll);
                    break;
                case TicketFilter.FOLDER:
                    TicketList = new ObservableCollection<TicketItem>(_ticketListAll.FindAll(i => i.TicketInfo.IsDirectory));
                    break;
                case TicketFilter.FILE:
                    TicketList = new ObservableCollection<TicketItem>(_ticketListAll.FindAll(i => !i.TicketInfo.IsDirectory));
                    break;
            }
        }
    }
}
