/*
 * Shows the items in the trash, sorted by name or deletion date, and lets each one be deleted for
 * good or restored. RefreshAction wraps each RemoteFile from GetDelList in a TrashItem and passes
 * the list to SortFileList. SortFileList orders it by _sortType and SortOrderIsAscending and
 * replaces FileList. SortMenuCommand offers one entry per TrashSortType value. Choosing one calls
 * SortAction, which updates the sort state on the main thread and re-sorts the items already shown
 * without fetching again. Permanent delete and restore both end in a refresh unless the server
 * reports Unauthorized.
 */
using Common.Helpers;
using Common.Models;
using Microsoft.Maui.ApplicationModel;
using Presentaion.MAUI.Helpers;
using Presentaion.MAUI.Models;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows.Input;

namespace Presentaion.MAUI.ViewModels
{
    public class TrashViewModel : BaseViewModel
    {
        const string ICON_RESTORE = "filled_restore";
        const string ICON_COMPDEL = "filled_delete_forever";

        private ObservableCollection<TrashItem> _fileList;
        /// <summary>
        /// Starts at the enum's default value. SortAction changes it directly, so it raises
        /// SortTypeDescription's notice itself.
        /// </summary>
        private TrashSortType _sortType;
        /// <summary>
        /// A refresh keeps using the current sort state, so the order chosen by the user survives a
        /// reload.
        /// </summary>
        private bool _sortOrderIsAscending = true;

        public ObservableCollection<TrashItem> FileList
        {
            get => _fileList;
            set
            {
                _fileList = value;
                OnPropertyChanged(nameof(FileList));
            }
        }

        public bool SortOrderIsAscending
        {
            get => _sortOrderIsAscending;
            set
            {
                _sortOrderIsAscending = value;
                OnPropertyChanged(nameof(SortOrderIsAscending));
            }
        }

        public string? SortTypeDescription => _sortType.GetDescription();

        public ICommand LoadedCommand => new Command(RefreshAction);

        public ICommand RefreshCommand => new Command(RefreshAction);

        public ICommand SortMenuCommand => new Command(() =>
        {
            _currentActionSheet?.Dispose();
            _currentActionSheet = DialogHelper.ShowActionSheet(cfg =>
            {
                // Adds one entry per enum value. Only NAME and DATE get an icon; any other value
                // gets a null icon.
                foreach (TrashSortType item in Enum.GetValues(typeof(TrashSortType)))
                {
                    string? icon = item switch
                    {
                        TrashSortType.NAME => MConstantHelper.ICON_SORT_NAME,
                        TrashSortType.DATE => MConstantHelper.ICON_SORT_DATE,
                        _ => null
                    };
                    // foreach gives each iteration its own variable, so each entry's callback
                    // sorts by its own type.
                    cfg.Add(string.Format(Strings["mobile.format.sortby"], item.GetDescription()), () =>
                    {
                        SortAction(item);
                    }, icon);
                }
            });
        });

        public ICommand MoreCommand => new Command<TrashItem>((item) =>
        {
            if (item == null)
                return;

            _currentActionSheet?.Dispose();
            _currentActionSheet = DialogHelper.ShowActionSheet(cfg =>
            {
                // The first entry, labelled by common.opetype.301, deletes for good after a
                // confirmation. The second, labelled by common.opetype.302, restores at once.
                cfg.Add(Strings["common.opetype.301"], async () => await CompDeleteAction(item), ICON_COMPDEL);
                cfg.Add(Strings["common.opetype.302"], async () => await RestoreAction(item), ICON_RESTORE);
            });
        });

        public TrashViewModel()
        { }

        /// <summary>
        /// The confirmation message names the item, and declining does nothing. Success shows no
        /// toast and only refreshes. Unauthorized goes to UnauthorizedAction and skips the refresh.
        /// </summary>
        private async Task CompDeleteAction(TrashItem item)
        {
            bool ret = await DialogHelper.ShowConfirm(string.Format(Strings["mobile.trash.confirm.delete.dialog.message"], item.Name),
                Strings["mobile.trash.confirm.delete.dialog.title"],
                Strings["common.opetype.301"]);

            if (ret)
            {
                // When CheckOffline returns true, both the delete request and the refresh are
                // skipped.
                if (CheckOffline(string.Format(Strings["common.format.failure"], Strings["common.trash.text.delete"])))
                    return;

                var retFileDel = await item.Delete();
                if (Status.OK != retFileDel.Code)
                {
                    if (Status.Unauthorized == retFileDel.Code)
                    {
                        await UnauthorizedAction();
                        return;
                    }
                    else
                    {
                        // The failure line comes first. The offline reason is added on the next
                        // line only for OffLine.
                        var text = new StringBuilder().AppendLine(string.Format(Strings["common.format.failure"], Strings["common.trash.text.delete"]));
                        if (Status.OffLine == retFileDel.Code)
                            text.Append(Strings["common.error.offline"]);
                        DialogHelper.ShowToast(text.ToString());
                    }
                }
                RefreshAction();
            }
        }

        /// <summary>
        /// Unlike the delete, a restore asks for no confirmation. Failures are handled the same
        /// way, and only Unauthorized skips the refresh.
        /// </summary>
        private async Task RestoreAction(TrashItem item)
        {
            if (CheckOffline(string.Format(Strings["common.format.failure"], Strings["common.opetype.302"])))
                return;

            var retRestore = await item.Restore();
            if (Status.OK != retRestore.Code)
            {
                if (Status.Unauthorized == retRestore.Code)
                {
                    await UnauthorizedAction();
                    return;
                }
                else
                {
                    var text = new StringBuilder().AppendLine(string.Format(Strings["common.format.failure"], Strings["common.opetype.302"]));
                    if (Status.OffLine == retRestore.Code)
                        text.Append(Strings["common.error.offline"]);
                    DialogHelper.ShowToast(text.ToString());
                }
            }
            RefreshAction();
        }

        private void SortAction(TrashSortType sortType)
        {
            // Runs on the UI thread, in turn with the refresh that also sets FileList.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Picking the current type again flips the direction. A new type resets the
                // direction: NAME starts ascending and DATE starts descending. For example, from
                // NAME ascending, picking NAME gives descending and picking DATE gives DATE
                // descending. Any other type keeps the current direction.
                if (_sortType == sortType)
                    SortOrderIsAscending = !SortOrderIsAscending;
                else
                {
                    switch (sortType)
                    {
                        case TrashSortType.NAME:
                            SortOrderIsAscending = true;
                            break;
                        case TrashSortType.DATE:
                            SortOrderIsAscending = false;
                            break;
                    }
                    _sortType = sortType;
                }

                // Copies the shown items (or an empty list when FileList is null), so sorting
                // never reorders the bound collection in place. SortFileList then assigns a fresh
                // collection.
                SortFileList(new List<TrashItem>(_fileList ?? new()));
                OnPropertyChanged(nameof(SortTypeDescription));
            });
        }

        private async void RefreshAction()
        {
            if (CheckOffline())
            {
                IsBusy = false;
                return;
            }
            IsBusy = true;

            // Each RemoteFile in the callback's list becomes a TrashItem, and the result is sorted
            // before it is shown.
            var ret = await RemoteFile.GetDelList(list =>
            {
                List<TrashItem> fileItems = new();
                foreach (RemoteFile rf in list)
                    fileItems.Add(new TrashItem(rf));

                SortFileList(fileItems);
            });

            // IsBusy is cleared once GetDelList returns, whether or not it succeeded.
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
        /// Sorts the given list in place and then wraps it in a new ObservableCollection.
        /// Descending order negates the ascending comparer. Any other sort type leaves the list in
        /// its incoming order.
        /// </summary>
        private void SortFileList(List<TrashItem> fileItems)
        {
            switch (_sortType)
            {
                case TrashSortType.NAME:
                    // Names compare by current culture, ignoring case. Ascending, "apple",
                    // "Banana" and "cherry" stay in that order, and descending reverses them.
                    if (SortOrderIsAscending)
                        fileItems.Sort((a, b) => String.Compare(a.Name, b.Name, StringComparison.CurrentCultureIgnoreCase));
                    else
                        fileItems.Sort((a, b) => -String.Compare(a.Name, b.Name, StringComparison.CurrentCultureIgnoreCase));
                    break;
                case TrashSortType.DATE:
                    if (SortOrderIsAscending)
                        fileItems.Sort((a, b) => String.Compare(a.DateDeleted, b.DateDeleted));
                    else
                        fileItems.Sort((a, b) => -String.Compare(a.DateDeleted, b.DateDeleted));
                    break;
            }

            FileList = new ObservableCollection<TrashItem>(fileItems);
        }
    }
}
