using System.Windows.Input;
using CommunityToolkit.Maui.Views;
using Presentaion.MAUI.Models;

namespace Presentaion.MAUI.ViewModels;

public class ProgressViewModel : BaseViewModel
{
    private ProgressItem _item;
    private string _title;
    private string _cancelText;
    private float _progress;
    private int _closed;

    /// <summary>
    /// The popup that shows this view model; ProgressView sets it.
    /// </summary>
    public Popup Popup { get; set; }

    public string Title
    {
        get => _title;
        set { _title = value; OnPropertyChanged(nameof(Title)); }
    }

    public string CancelText
    {
        get => _cancelText;
        set { _cancelText = value; OnPropertyChanged(nameof(CancelText)); }
    }

    public float Progress
    {
        get => _progress;
        set { _progress = value; OnPropertyChanged(nameof(Progress)); }
    }

    /// <summary>
    /// Marks the task finished, which the transfer reads as cancel, and closes the popup.
    /// </summary>
    public ICommand CancelCommand => new Command(() =>
    {
        _item.Finished = true;
        Close();
    });

    public override Task InitializeAsync(object? parameter)
    {
        _item = (ProgressItem)parameter;
        Title = _item.Title;
        CancelText = _item.CancelText;
        _item.OnProgress = progress => MainThread.BeginInvokeOnMainThread(() => Progress = progress);
        _item.OnClose = Close;
        return base.InitializeAsync(parameter);
    }

    /// <summary>
    /// Closes the popup; true only for the call that closed it.
    /// </summary>
    private bool Close()
    {
        if (Interlocked.Exchange(ref _closed, 1) == 1) return false;
        MainThread.BeginInvokeOnMainThread(() => Popup?.CloseAsync());
        return true;
    }
}
