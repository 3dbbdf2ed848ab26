/*
 * Shows one remote directory as a sortable list and lets the user open entries, delete them,
 * create folders, upload picked or captured files, and move to ticket pages. The directory comes
 * from InitializeAsync or falls back to the root. RefreshAction fetches the listing through
 * CacheHelper and passes it to SortFileList, which replaces FileList. _sortType and
 * SortOrderIsAscending are shared by SortAction and SortFileList. The menu commands share
 * _currentActionSheet and return early while OpenAction has _itemOpening set. Uploads go through
 * UploadFile, and a successful change ends in a forced refresh.
 */
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Text;
using System.Windows.Input;
using Acr.UserDialogs;
using Application;
using Common;
using Common.Commands;
using Common.Helpers;
using Common.Models;
using CommunityToolkit.Maui.Views;
using Domain.Helpers;
using Newtonsoft.Json;
using Presentaion.MAUI.Helpers;
using Presentaion.MAUI.Models;
using Presentaion.MAUI.Services.Interfaces;
namespace Presentaion.MAUI.ViewModels;
public class FileViewModel : BaseViewModel
{
    /// <summary>
    /// Directory being shown. Its Href is the base for new folder paths, the upload cache directory
    /// and the upload target. It stays null until InitializeAsync or LoadedCommand sets it.
    /// </summary>
    private RemoteFile? _currentDirectory;
    /// <summary>
    /// Set by NewTicketAction so that the next LoadedCommand run forces a refresh. LoadedCommand
    /// clears it after one use.
    /// </summary>
    private bool _refreshOnAppearing;
    /// <summary>
    /// True while OpenAction navigates. A second open, and the More, Add and Sort menus, return
    /// early while it is set.
    /// </summary>
    private bool _itemOpening;
    /// <summary>
    /// Null until a directory is set. The root shows the brand name from the APP setting, and any
    /// other directory shows its own name. RefreshAction raises a change for it after each fetch.
    /// </summary>
    public string? Title => _currentDirectory is null ? null : _currentDirectory.IsRoot ? XSetting.All[SettingKey.APP].Brand.Name : _currentDirectory.Name;
    private ObservableCollection<RemoteFileItem>? _fileList;
    /// <summary>
    /// The list is always replaced as a whole, never edited in place. The setter also raises Footer
    /// because the footer shows the item count.
    /// </summary>
    public ObservableCollection<RemoteFileItem>? FileList
    {
        get => _fileList; set
        {
            _fileList = value;
            OnPropertyChanged(nameof(FileList));
            OnPropertyChanged(nameof(Footer));
        }
    }
    /// <summary>
    /// Formats the item count into the footer text, using 0 while the list is still null.
    /// </summary>
    public string? Footer => string.Format(Strings["mobile.format.file.footer"], _fileList?.Count ?? 0);
    /// <summary>
    /// The sort starts by name in ascending order. SortAction changes both the type and the
    /// direction.
    /// </summary>
    private SortType _sortType = SortType.NAME;
    private bool _sortOrderIsAscending = true;
    public bool SortOrderIsAscending
    {
        get => _sortOrderIsAscending; set
        {
            _sortOrderIsAscending = value;
            OnPropertyChanged(nameof(SortOrderIsAscending));
        }
    }
    public string? SortTypeDescription => _sortType.GetDescription();
    /// <summary>
    /// Runs a refresh each time the page loads. The refresh is forced only when _refreshOnAppearing
    /// was set, so the cache may answer otherwise. Each get of this property builds a new Command.
    /// </summary>
    public ICommand LoadedCommand => new Command(() =>
    {
        _currentDirectory ??= RemoteFile.RootItem();
        RefreshAction(_refreshOnAppearing);
        _refreshOnAppearing = false;
    });
    public ICommand RefreshCommand => new Command(() => RefreshAction(true));
    public ICommand OpenCommand => new Command<RemoteFileItem>((item) => OpenAction(item.RemoteFile));
    /// <summary>
    /// The action sheet always offers ticket list and new ticket. Delete is added only for items
    /// whose IsInitDir is false.
    /// </summary>
    public ICommand MoreCommand => new Command<RemoteFileItem>((item) =>
    {
        if (item is null || _itemOpening)
        { return; }
        // The previous sheet is disposed before a new one is shown, so _currentActionSheet holds
        // at most one open sheet.
        _currentActionSheet?.Dispose();
        _currentActionSheet = DialogHelper.ShowActionSheet((cfg) =>
        {
            if (!item.IsInitDir)
            {
                cfg.Add(Strings["common.opetype.006"], async () => await DeleteAction(item), MConstantHelper.ICON_DELETE);
            }
            cfg.Add(Strings["common.text.list.ticket"], async () => await TicketListAction(item), MConstantHelper.ICON_LIST);
            cfg.Add(Strings["common.text.new.ticket"], async () => await NewTicketAction(item), MConstantHelper.ICON_SHARE);
        });
    });
    public ICommand AddCommand => new Command(() =>
    {
        if (_itemOpening)
        { return; }
        _currentActionSheet?.Dispose();
        _currentActionSheet = DialogHelper.ShowActionSheet((cfg) =>
        {
            cfg.Add(Strings["mobile.text.newfolder"], MkdirAction, MConstantHelper.ICON_FOLDER);
            cfg.Add(Strings["mobile.text.file.picker"], PickerAction, MConstantHelper.ICON_PICKER);
            // Photo and video entries appear only on devices that report capture support.
            if (MediaPicker.Default.IsCaptureSupported)
            {
                cfg.Add(Strings["mobile.text.take.photo"], () => CameraAction(true), MConstantHelper.ICON_PHOTO);
                cfg.Add(Strings["mobile.text.take.video"], () => CameraAction(false), MConstantHelper.ICON_VIDEO);
            }
        });
    });
    public ICommand SortMenuCommand => new Command(() =>
    {
        if (_itemOpening)
        { return; }
        _currentActionSheet?.Dispose();
        _currentActionSheet = DialogHelper.ShowActionSheet((cfg) =>
        {
            // Adds one entry per SortType value. A value not matched below gets a null icon.
            // Choosing the active type again flips the direction in SortAction.
            foreach (SortType item in Enum.GetValues(typeof(SortType)))
            {
                string? icon = item switch
                {
                    SortType.NAME => MConstantHelper.ICON_SORT_NAME,
                    SortType.DATE => MConstantHelper.ICON_SORT_DATE,
                    SortType.SIZE => MConstantHelper.ICON_SORT_SIZE,
                    SortType.TYPE => MConstantHelper.ICON_SORT_TYPE,
                    _ => null,
                };
                cfg.Add(string.Format(Strings["mobile.format.sortby"], item.GetDescription()), () => SortAction(item), icon);
            }
        });
    });
    /// <summary>
    /// Disables the buttons and opens the account popup without awaiting it. The buttons come back
    /// after DOUBLE_TAP_PROHIBITED_INTERVAL, so repeated taps in that window are ignored.
    /// </summary>
    public ICommand AcctCommand => new Command(async () =>
    {
        if (!IsButtonsEnabled)
        { return; }
        IsButtonsEnabled = false;
        AppContainer.Resolve<INavigationService>().PopupNavigateToAsync<AcctViewModel>();
        await Task.Delay(MConstantHelper.DOUBLE_TAP_PROHIBITED_INTERVAL);
        IsButtonsEnabled = true;
    });
    public override Task InitializeAsync(object? parameter)
    {
        // Any parameter that is not a RemoteFile, null included, falls back to the root item.
        _currentDirectory = parameter as RemoteFile ?? RemoteFile.RootItem();
        return base.InitializeAsync(parameter);
    }

    /// <summary>
    /// Returns at once when offline, otherwise navigates on a background task. A directory opens a
    /// new FileViewModel with that directory as its parameter. A file opens FileItemViewModel with
    /// only the non-directory items, in displayed order, plus the index of the first name match
    /// among them. For example, a list [dirA, f1, f2] and opening f2 give List [f1, f2] and
    /// Position 1. With no match, Position is never set.
    /// </summary>
    private void OpenAction(RemoteFile fileItem)
    {
        if (CheckOffline(null))
        { return; }
        fileItem ??= RemoteFile.RootItem();
        _ = Task.Run(async () =>
        {
            if (_itemOpening)
            { return; }
            _itemOpening = true;
            _currentActionSheet?.Dispose();
            _currentActionSheet = null;
            if (fileItem.IsDirectory)
            {
                await AppContainer.Resolve<INavigationService>().NavigateToAsync<FileViewModel>(fileItem);
            }
            else
            {
                // An ExpandoObject carries List and Position as dynamic members for the item page.
                dynamic parameter = new ExpandoObject();
                parameter.List = new List<RemoteFileItem>();
                int position = 0;
                bool setPosition = true;
                foreach (RemoteFileItem item in _fileList)
                {
                    if (!item.IsDirectory)
                    {
                        parameter.List.Add(item);
                        if (setPosition && fileItem.Name.CompareTo(item.Name) == 0)
                        {
                            parameter.Position = position;
                            setPosition = false;
                        }
                        position++;
                    }
                }
                await AppContainer.Resolve<INavigationService>().NavigateToAsync<FileItemViewModel>(parameter);
            }
            _itemOpening = false;
        });
    }
    /// <summary>
    /// Asks for confirmation first, then checks the offline state, and only then sends the delete.
    /// </summary>
    private async Task DeleteAction(RemoteFileItem item)
    {
        if (await DialogHelper.ShowConfirm(string.Format(Strings["mobile.confirm.delete.file.messate"], item.Name), Strings["mobile.confirm.delete.file.title"], Strings["common.action.delete"]))
        {
            if (CheckOffline(string.Format(Strings["common.format.failure"], Strings["common.opetype.006"])))
            { return; }
            switch ((await item.Delete()).Code)
            {
                // OffLine from a delete is shown as the offline message and skips the refresh.
                // NotFound and NG still refresh, so the list matches the server again.
                case Status.OffLine:
                    DialogHelper.ShowToast(Strings["common.error.offline"]);
                    return;
                case Status.Unauthorized:
                    await UnauthorizedAction();
                    return;
                case Status.NotFound:
                    DialogHelper.ShowToast(string.Format(Strings["common.message.notfound"], item.Name));
                    break;
                case Status.NG:
                    DialogHelper.ShowToast(Strings["common.information.failure"]);
                    break;
                case Status.OK:
                case Status.Cancel:
                    break;
            }
            await RefreshAction(true);
        }
    }
    private static async Task TicketListAction(RemoteFileItem item) => await AppContainer.Resolve<INavigationService>().NavigateToAsync<TicketInfoViewModel>(item);
    /// <summary>
    /// The flag is set before navigating, so coming back from the ticket editor forces a fresh
    /// listing.
    /// </summary>
    private async Task NewTicketAction(RemoteFileItem item)
    {
        _refreshOnAppearing = true;
        await AppContainer.Resolve<INavigationService>().NavigateToAsync<TicketEditViewModel>(item);
    }
    /// <summary>
    /// Takes the current names before the prompt runs on the main thread. Both the suggested and
    /// the entered name are made unique against this snapshot.
    /// </summary>
    private void MkdirAction()
    {
        var nameList = new List<string>();
        foreach (RemoteFileItem item in _fileList)
        { nameList.Add(item.Name); }
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            // The default folder name in the prompt is already made unique against the current
            // names. The entered text is made unique again below, so a name the user types
            // can't collide either.
            var result = await DialogHelper.ShowPrompt(Strings["common.text.newfolder"].GenerateAlias(nameList, true), Strings["mobile.text.newfolder"], Strings["mobile.text.foldername"], Strings["common.text.create"]);
            if (result.Ok)
            {
                if (CheckOffline(Strings["mobile.message.newfolder.failure"]))
                { return; }
                string path = result.Text.GenerateAlias(nameList, true);
                var request = new TRequest();
                // Path.Combine may use a backslash separator on some platforms. Replacing it keeps
                // the remote href '/'-separated.
                request.Body.Href = Path.Combine(_currentDirectory.Href, path).Replace('\\', '/');
                var response = await ServiceProvider.Instance.Get<ICreateDirectoryCommand>().Execute(request);
                // After Unauthorized or an unexpected code the method still falls through to a
                // forced refresh. Only NotFound returns early.
                if (Status.OK != response.Code)
                {
                    if (Status.Unauthorized == response.Code)
                    {
                        await UnauthorizedAction();
                    }
                    else if (Status.NotFound == response.Code)
                    {
                        DialogHelper.ShowToast(string.Format(Strings["common.message.notfound"], _currentDirectory.Name));
                        // A NotFound on mkdir means the current folder itself is gone, so the
                        // page is popped and not refreshed.
                        AppContainer.Resolve<INavigationService>().PopAsync(true);
                        return;
                    }
                    else
                    {
                        DialogHelper.ShowToast(Strings["common.error.noexpected"]);
                    }
                }
                await RefreshAction(true);
            }
        });
    }
    /// <summary>
    /// Uses async void because the action sheet calls it as a plain callback. Picked files upload
    /// one at a time, and the loop stops at the first failed upload. A cancelled picker returns
    /// null and ends the method without a refresh.
    /// </summary>
    private async void PickerAction()
    {
        if (CheckOffline())
        { return; }

        bool failure = false;
        try
        {
            var fileResultList = await FilePicker.Default.PickMultipleAsync(new() { PickerTitle = Strings["mobile.text.file.picker"], FileTypes = null });
            if (fileResultList is null)
            { return; }
            var nameList = new List<string>();
            foreach (RemoteFileItem item in _fileList)
            { nameList.Add(item.Name); }
            foreach (FileResult fileResult in fileResultList)
            {
                // Each picked file gets an alias unique against the listing. Earlier aliases in
                // the same batch are added to the list, so two picked files with the same name
                // don't collide.
                var alias = fileResult.FileName.GenerateAlias(nameList, false);
                // The picked file is copied into the cache directory for the current href under
                // its alias. A null or empty result is rejected by UploadFile.
                string? file = await FileSystemHelper.CopyFileFromFileBase(fileResult, CacheHelper.Default.CacheDirectory(_currentDirectory.Href), alias);
                if (!await UploadFile(file, alias))
                {
                    failure = true;
                    break;
                }
                nameList.Add(alias);
            }
        }
        catch (Exception)
        {
            // Any exception while picking, copying or uploading shows the failure toast, waits 500
            // ms and skips the refresh.
            failure = true;
            DialogHelper.ShowToast(string.Format(Strings["common.format.failure"], Strings["common.opetype.001"]));
            await Task.Delay(500);
        }
        if (!failure)
        {
            await RefreshAction(true);
        }
    }
    /// <summary>
    /// Needs camera permission first. A cancelled capture gives null and ends the method. The
    /// capture is saved to the gallery, and the name returned by the gallery service, made unique
    /// against the listing, becomes the upload alias. The file itself is uploaded from the
    /// capture's FullPath.
    /// </summary>
    private async void CameraAction(bool isPhoto)
    {
        if (!await PermissionHelper.RequestPermissions(PermissionHelper.Permission.CAMERA))
        { return; }
        FileResult? fileResult = null;
        if (isPhoto)
        {
            fileResult = await MediaPicker.CapturePhotoAsync();
        }
        else
        {
            fileResult = await MediaPicker.CaptureVideoAsync();
        }
        if (fileResult is null)
        { return; }
        var nameList = new List<string>();
        foreach (RemoteFileItem item in _fileList)
        { nameList.Add(item.Name); }
        var file = DependencyService.Get<IMediaFileService>().SaveToGallery(fileResult, isPhoto);
        if (await UploadFile(fileResult.FullPath, file.GenerateAlias(nameList, false)))
        {
            await RefreshAction(true);
        }
    }
    private void SortAction(SortType sortType)
    {
        // Choosing the current type flips the direction. A new type gets its own default: NAME and
        // TYPE ascending, DATE and SIZE descending. For example, from name ascending, choosing
        // Date gives descending, and choosing Date again gives ascending.
        _ = Task.Run(() =>
        {
            if (_sortType == sortType)
            {
                SortOrderIsAscending = !SortOrderIsAscending;
            }
            else
            {
                switch (sortType)
                {
                    case SortType.NAME:
                    case SortType.TYPE:
                        SortOrderIsAscending = true;
                        break;
                    case SortType.DATE:
                    case SortType.SIZE:
                        SortOrderIsAscending = false;
                        break;
                }
                _sortType = sortType;
            }
            // Sorts a copy of the current list, and SortFileList then replaces FileList with it.
            SortFileList(new List<RemoteFileItem>(_fileList));
            OnPropertyChanged(nameof(SortTypeDescription));
        });
    }
    /// <summary>
    /// When called on the main thread it restarts itself on a thread-pool task and returns. Callers
    /// that await it therefore do not wait for the fetch. When offline it only clears IsBusy.
    /// </summary>
    private async Task RefreshAction(bool forced = false)
    {
        if (MainThread.IsMainThread)
        {
            _ = Task.Run(() => RefreshAction(forced));
            return;
        }
        if (CheckOffline())
        {
            IsBusy = false;
            return;
        }
        IsBusy = true;
        // The callback wraps each RemoteFile in a RemoteFileItem and sorts with the current
        // settings, which sets FileList.
        var response = await CacheHelper.Default.GetList(_currentDirectory ?? RemoteFile.RootItem(), forced, (fileItems) =>
        {
            var items = new List<RemoteFileItem>();
            foreach (RemoteFile fileItem in fileItems)
            {
                items.Add(new(fileItem));
            }
            SortFileList(items);
        });
        OnPropertyChanged(nameof(Title));
        // A manual refresh skips the delay because the network request already outlasts a
        // toast's minimum display time. An automatic refresh keeps the busy indicator for at
        // least one extra second.
        if (!forced)    // 手动刷新不显示（请求网络的时间不会少于Toast的最小显示时间）
        { await Task.Delay(1000); }
        IsBusy = false;
        if (Status.OK != response.Code)
        {
            if (Status.Unauthorized == response.Code)
            {
                await UnauthorizedAction();
            }
            else
            {
                // Any failure other than Unauthorized pops this page. The not-found toast is added
                // only for NotFound.
                AppContainer.Resolve<INavigationService>().PopAsync(true);
                if (Status.NotFound == response.Code)
                {
                    DialogHelper.ShowToast(string.Format(Strings["common.message.notfound"], _currentDirectory.Name));
                }
            }
        }
    }
    /// <summary>
    /// Sorts the given list in place and then assigns it as a new collection, so the binding sees a
    /// single replacement. DATE compares the DateModified strings as text, and TYPE compares the
    /// extensions from GetExtension. Descending either negates the comparison or swaps the
    /// operands. List.Sort is not stable, so items with equal keys may change order.
    /// </summary>
    private void SortFileList(List<RemoteFileItem> fileItems)
    {
        switch (_sortType)
        {
            case SortType.NAME:
                if (SortOrderIsAscending)
                {
                    fileItems.Sort((a, b) => string.Compare(a.NameForSorting, b.NameForSorting, StringComparison.CurrentCultureIgnoreCase));
                }
                else
                {
                    fileItems.Sort((a, b) => -string.Compare(a.NameForSorting, b.NameForSorting, StringComparison.CurrentCultureIgnoreCase));
                }
                break;
            case SortType.DATE:
                if (SortOrderIsAscending)
                {
                    fileItems.Sort((a, b) => string.Compare(a.DateModified, b.DateModified));
                }
                else
                {
                    fileItems.Sort((a, b) => -string.Compare(a.DateModified, b.DateModified));
                }
                break;
            case SortType.TYPE:
                if (SortOrderIsAscending)
                {
                    fileItems.Sort((a, b) => string.Compare(a.Name.GetExtension(), b.Name.GetExtension()));
                }
                else
                {
                    fileItems.Sort((a, b) => -string.Compare(a.Name.GetExtension(), b.Name.GetExtension()));
                }
                break;
            case SortType.SIZE:
                if (SortOrderIsAscending)
                {
                    fileItems.Sort((a, b) => a.Size.CompareTo(b.Size));
                }
                else
                {
                    fileItems.Sort((a, b) => b.Size.CompareTo(a.Size));
                }
                break;
        }
        FileList = new(fileItems);
    }
    /// <summary>
    /// Returns true only when the server answers OK. An empty path or an offline state shows the
    /// failure toast and returns false before anything is sent.
    /// </summary>
    private async Task<bool> UploadFile(string file, string alias)
    {
        if (string.IsNullOrEmpty(file))
        {
            DialogHelper.ShowToast(string.Format(Strings["common.format.failure"], Strings["common.opetype.001"]));
            return false;
        }
        if (CheckOffline(string.Format(Strings["common.format.failure"], Strings["common.opetype.001"])))
        { return false; }
        var progressItem = new ProgressItem()
        {
            Title = string.Format(Strings["mobile.progress.upload"], alias),
            CancelText = Strings["common.text.cancel"]
        };
        // The progress popup opens before the upload starts, and the callback below updates it.
        AppContainer.Resolve<INavigationService>().PopupNavigateToAsync<ProgressViewModel>(progressItem);
        var response = await UploadHelper.UploadFile(file, _currentDirectory.Href, alias, (total, current) =>
        {
            // Reports the fraction done, for example 512 of 2048 gives 0.25. When current is not
            // below total, including a total of 0, it reports 1. On each report it returns the
            // item's Finished value to the uploader.
            progressItem.UpdateProgress(current < total ? (float)current / total : 1f);
            return progressItem.Finished;
        });
        // Success is also posted as a local notification when Close returns false or the app is
        // sleeping.
        bool notify = !progressItem.Close() || App.IsSleeping;
        switch (response.Code)
        {
            case Status.OK:
                if (notify)
                { LocalNotificationHelper.Notify(string.Format(Strings["mobile.format.upload.success"], alias)); }
                return true;
            // Cancel is the result of a cancelled upload here, so it is reported as a cancel
            // rather than a failure.
            case Status.Cancel:
                DialogHelper.ShowToast(Strings["common.information.cancel"]);
                break;
            case Status.Unauthorized:
                await UnauthorizedAction();
                break;
            case Status.NotFound:
                AppContainer.Resolve<INavigationService>().PopAsync(true);
                DialogHelper.ShowToast(string.Format(Strings["common.message.notfound"], _currentDirectory.Name));
                break;
            case Status.OffLine:
            case Status.NG:
                // OffLine and NG share the failure line. The offline text is added only when the
                // device has no internet access.
                var builder = new StringBuilder().AppendLine(string.Format(Strings["common.format.failure"], Strings["common.opetype.001"]));
                if (NetworkAccess.Internet != Connectivity.NetworkAccess)
                {
                    builder.Append(Strings["common.error.offline"]);
                }
                DialogHelper.ShowToast(builder.ToString());
                break;
        }
        return false;
    }
}
