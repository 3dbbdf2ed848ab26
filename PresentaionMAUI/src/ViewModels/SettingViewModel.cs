using Presentaion.MAUI.Helpers;
using Presentaion.MAUI.Models;

namespace Presentaion.MAUI.ViewModels;

public class SettingViewModel : BaseViewModel
{
    private bool _isNotify;
    private bool _isInstant;

    /// <summary>
    /// Push notifications; switching registers with the notify server and stays as it was when
    /// that fails.
    /// </summary>
    public bool IsNotify
    {
        get => _isNotify;
        set
        {
            // Equal values return early, so setting the current value starts no request.
            if (_isNotify == value) return;
            _isNotify = value;
            OnPropertyChanged(nameof(IsNotify));
            // Fire and forget: the switch shows the new value at once, and SetNotify turns it back
            // if the change fails.
            _ = SetNotify(value);
        }
    }

    /// <summary>
    /// Instant upload of new photos and videos; switching on needs the media permission.
    /// </summary>
    public bool IsInstant
    {
        get => _isInstant;
        set
        {
            if (_isInstant == value) return;
            _isInstant = value;
            OnPropertyChanged(nameof(IsInstant));
            _ = SetInstant(value);
        }
    }

    public override Task InitializeAsync(object? parameter)
    {
        // Sets the fields directly so that loading the state does not run the setters' side
        // effects.
        _isNotify = NotifyHelper.IsNotify;
        _isInstant = InstantUploadManager.IsEnabled;
        OnPropertyChanged(nameof(IsNotify));
        OnPropertyChanged(nameof(IsInstant));
        return base.InitializeAsync(parameter);
    }

    private async Task SetNotify(bool isEnable)
    {
        // Turns the switch back when offline, when permission is refused while enabling, or when
        // the server refuses. Permission is asked only when enabling.
        if (CheckOffline() || (isEnable && !await PermissionHelper.RequestPermissions(PermissionHelper.Permission.NOTIFY)) || !await NotifyHelper.SetEnable(isEnable))
        {
            _isNotify = !isEnable;
            OnPropertyChanged(nameof(IsNotify));
        }
    }

    private async Task SetInstant(bool isEnable)
    {
        if (!isEnable)
        {
            await InstantUploadManager.Disable();
        }
        else if (await PermissionHelper.RequestPermissions(PermissionHelper.Permission.INSTANT))
        {
            await InstantUploadManager.Enable(false);
        }
        // Reads back the real state, so a refused permission or a failed enable switches it off
        // again.
        _isInstant = InstantUploadManager.IsEnabled;
        OnPropertyChanged(nameof(IsInstant));
    }
}
