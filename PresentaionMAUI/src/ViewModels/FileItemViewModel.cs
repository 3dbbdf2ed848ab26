/*
 * Drives a paged preview of a list of remote files. InitializeAsync loads the list and a starting
 * Position, and Position feeds Title and the next/previous button flags. The commands move through
 * the list with wraparound, toggle the controls, close the page, or open an item. Opening uses the
 * cached copy when there is one; otherwise it shows a progress popup, downloads the file, opens
 * the result and reports other outcomes by status.
 */
using System.Collections.ObjectModel;
using System.Text;
using System.Windows.Input;
using Presentaion.MAUI.Helpers;
using Presentaion.MAUI.Models;
using Presentaion.MAUI.Services.Interfaces;

namespace Presentaion.MAUI.ViewModels;

/// <summary>
/// Preview of the attached file
/// </summary>
public class FileItemViewModel : BaseViewModel
{
    private ObservableCollection<RemoteFileItem> _fileList;
    public ObservableCollection<RemoteFileItem> FileList
        {
            get { return _fileList; }
            set
            {
                _fileList = value;
                OnPropertyChanged(nameof(FileList));
            }
        }

    private int _position;
    public int Position
    {
        get { return _position; }
        set
        {
            // Title and both button flags are computed from _position, so each change raises their
            // notifications as well.
            _position = value;
            OnPropertyChanged(nameof(Title));
            OnPropertyChanged(nameof(ShowNextButton));
            OnPropertyChanged(nameof(ShowPreviousButton));
            OnPropertyChanged(nameof(Position));

        }
    }

    public string Title
    {
        get { return _fileList?[_position]?.Name; }
    }

    public bool ShowNextButton
    {
        // For example, with 3 items the button shows at position 1 (3 > 2) but not at position 2
        // (3 > 3 is false). A null list makes the comparison false.
        get { return _fileList?.Count() > _position + 1 && _showControls; }
    }
    public bool ShowPreviousButton
    {
        get { return 0 < _position && _showControls; }
    }

    /// <summary>
    /// Starts true, so the navigation buttons are visible on first display.
    /// </summary>
    private bool _showControls = true;
    public bool ShowControls
    {
        get { return _showControls; }
        set
        {
            // Both button flags also depend on this value, so they are notified along with it.
            _showControls = value;
            OnPropertyChanged(nameof(ShowControls));
            OnPropertyChanged(nameof(ShowNextButton));
            OnPropertyChanged(nameof(ShowPreviousButton));
        }
    }

    private bool _isScrollAnimated;
    public bool IsScrollAnimated
    {
        get { return _isScrollAnimated; }
        set
        {
            _isScrollAnimated = value;
            OnPropertyChanged(nameof(IsScrollAnimated));
        }
    }

    public FileItemViewModel() : base()
    {
    }

    public override Task InitializeAsync(dynamic parameter)
    {
        return Task.Run(async () =>
        {
            // parameter is dynamic, so List and Position are bound at runtime. The list is copied
            // in before Position is set, so Title reads from the new list.
            FileList = new ObservableCollection<RemoteFileItem>(parameter.List);
            await Task.Delay(1);
            Position = parameter.Position;
            // Scroll animation is only switched on after the starting position has been applied.
            IsScrollAnimated = true;
        });
    }
    private static void OpenFile(string cache)
    {
        // Runs without being awaited; an alert is shown only when the launcher reports that it
        // could not open the file.
        Task.Run(async () =>
        {
            FileResult file = new(cache);
            if (!await Launcher.Default.OpenAsync(new OpenFileRequest(string.Format(Strings["mobile.file.open.select"], file.FileName), file)))
            {
                await DialogHelper.ShowAlert(string.Format(Strings["mobile.file.open.error"], file.FileName));
            }
        });
    }
    public ICommand NextCommand => new Command(() =>
    {
        // With 3 items at position 2, next is 3, which equals count, so Position wraps to 0;
        // otherwise it becomes next.
        int count = _fileList.Count();
        int next = _position + 1;
        _position = next;
        Position = ((count == next) ? 0 : _position);
    });
    public ICommand PreviousCommand => new Command(delegate ()
    {
        // At position 0 the count is used instead, so 3 items wrap to 2; from 2 it moves to 1.
        Position = ((_position != 0) ? _position : _fileList.Count()) - 1;
    });
    public ICommand ToggleFullScreenCommand => new Command(delegate ()
    {
        ShowControls = !_showControls;
    });
    public static ICommand CloseCommand => new Command(delegate ()
    {
        AppContainer.Resolve<INavigationService>().PopAsync(true);
    });
    public ICommand OpenCommand => new Command<RemoteFileItem>(async delegate (RemoteFileItem item)
    {
        string cache;
        // A cache hit opens the local copy straight away, without any connectivity check.
        if (Common.Helpers.CacheHelper.Default.GetCacheStatus(item.RemoteFile, out cache) == Common.Helpers.CacheStatus.CACHE)
        {
            OpenFile(cache);
            return;
        }
        if (CheckOffline(string.Format(Strings["common.format.failure"], Strings["common.opetype.002"])))
        {
            return;
        }
        ProgressItem progress = new()
        {
            Title = string.Format(Strings["mobile.progress.download"], item.Name),
            CancelText = Strings["common.text.cancel"]
        };
        AppContainer.Resolve<INavigationService>().PopupNavigateToAsync<ProgressViewModel>(progress);
        // Each reported fraction updates the popup, and the popup's Finished flag is returned to
        // the download.
        Common.Models.TResponse response = await item.Download(delegate (float prog)
        {
            progress.UpdateProgress(prog);
            return progress.Finished;
        });
        // The popup is closed before any outcome is handled.
        progress.Close();
        switch (response.Code)
        {
            case Common.Helpers.Status.OK:
                OpenFile(response.Body.Cache);
                break;
            // Cancel is the outcome of a cancelled download, so only a short notice is shown.
            case Common.Helpers.Status.Cancel:
                DialogHelper.ShowToast(Strings["common.information.cancel"]);
                break;
            case Common.Helpers.Status.NotFound:
                DialogHelper.ShowToast(string.Format(Strings["common.message.notfound"], item.Name));
                // A missing file also leaves the preview page.
                AppContainer.Resolve<INavigationService>().PopAsync(true);
                break;
            case Common.Helpers.Status.Unauthorized:
                await UnauthorizedAction();
                break;
            case Common.Helpers.Status.NG:
            case Common.Helpers.Status.OffLine:
                {
                    StringBuilder stringBuilder = new StringBuilder().AppendLine(string.Format(Strings["common.format.failure"], Strings["common.opetype.002"]));
                    // NG and OffLine share one failure toast; the offline line is added only when
                    // there is no Internet access.
                    if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                    {
                        stringBuilder.Append(Strings["common.error.offline"]);
                    }

                    DialogHelper.ShowToast(stringBuilder.ToString());
                    break;
                }
        }
    });
}
