using System.Windows.Input;
using Common.Helpers;
using Presentaion.MAUI.Helpers;
using Presentaion.MAUI.Models;
using Presentaion.MAUI.Services.Interfaces;

namespace Presentaion.MAUI.ViewModels;

/// <summary>
/// A new share link for a RemoteFileItem, or a change of a TicketItem: the share kind of a
/// folder, the download limit of a file, a password and a date limit.
/// </summary>
public class TicketEditViewModel : BaseViewModel
{
    private const string DATE_FORMAT = "yyyy/MM/dd";
    /// <summary>
    /// Each index in CountList is one more than the index here, because the no-limit entry comes
    /// first.
    /// </summary>
    private static readonly string[] COUNT_LIMITS = { "1", "3", "5", "10", "20", "50", "100" };

    private TicketItem _ticket;
    private string _title;
    private int _accessCountIndex;
    private bool _isHidePassword = true;
    private bool _enabledDateLimit;
    private DateTime _dateLimit = DateTime.Today.AddDays(7);

    public TicketItem Ticket
    {
        get => _ticket;
        set { _ticket = value; OnPropertyChanged(nameof(Ticket)); OnPropertyChanged(nameof(IsFile)); }
    }

    public string Title
    {
        get => _title;
        set { _title = value; OnPropertyChanged(nameof(Title)); }
    }

    /// <summary>
    /// With no ticket, IsFile is false.
    /// </summary>
    public bool IsFile => !(_ticket?.IsDirectory ?? true);

    /// <summary>
    /// The download limits to choose from; the first is no limit.
    /// </summary>
    public List<string> CountList { get; } = new List<string> { Strings["common.ticket.detail.nolimit"] }.Concat(COUNT_LIMITS).ToList();

    public int AccessCountIndex
    {
        get => _accessCountIndex;
        set { _accessCountIndex = value; OnPropertyChanged(nameof(AccessCountIndex)); OnPropertyChanged(nameof(CountIsVisible)); }
    }

    /// <summary>
    /// Index 0 is the no-limit entry.
    /// </summary>
    public bool CountIsVisible => _accessCountIndex > 0;

    /// <summary>
    /// The password rule: letters and digits only.
    /// </summary>
    public string Placeholder => Strings["mobile.ticket.password.rule"];

    /// <summary>
    /// Not computed here; the view must set it, and SaveAction refuses to save while it is false.
    /// </summary>
    public bool IsPasswordValid { get; set; } = true;

    public bool IsHidePassword
    {
        get => _isHidePassword;
        set { _isHidePassword = value; OnPropertyChanged(nameof(IsHidePassword)); }
    }

    public bool EnabledDateLimit
    {
        get => _enabledDateLimit;
        set { _enabledDateLimit = value; OnPropertyChanged(nameof(EnabledDateLimit)); OnPropertyChanged(nameof(AccessDateLimit)); }
    }

    /// <summary>
    /// The shown text is also the value saved in the ticket, so DATE_FORMAT sets what is sent.
    /// </summary>
    public string AccessDateLimit => _enabledDateLimit ? _dateLimit.ToString(DATE_FORMAT) : Strings["common.text.none"];

    public ICommand TogglePasswordCommand => new Command(() => IsHidePassword = !IsHidePassword);

    /// <summary>
    /// The earliest date that can be chosen is tomorrow; cancelling keeps the old date and the
    /// switch.
    /// </summary>
    public ICommand DatePickerCommand => new Command(() => DialogHelper.ShowDatePrompt(_dateLimit, DateTime.Today.AddDays(1), (date, ok) =>
    {
        if (!ok) return;
        // Drops the time part.
        _dateLimit = date.Date;
        EnabledDateLimit = true;
    }));

    public ICommand SaveCommand => new Command(async () => await SaveAction());

    public override Task InitializeAsync(object? parameter)
    {
        if (parameter is TicketItem ticket)
        {
            Title = Strings["common.text.change.ticket"];
            Ticket = ticket;
            // A stored limit that is not in the list gives -1, which is clamped to 0, meaning no
            // limit.
            AccessCountIndex = Math.Max(0, CountList.IndexOf(ticket.TicketInfo?.AccessCountLimit ?? string.Empty));
            // An empty or unparsable date leaves the limit off, keeping the default of seven days
            // ahead.
            if (DateTime.TryParse(ticket.AccessDateLimit, out var date))
            {
                _dateLimit = date;
                EnabledDateLimit = true;
            }
        }
        else
        {
            Title = Strings["common.text.new.ticket"];
            // Any other parameter must be a RemoteFileItem, or the cast throws.
            Ticket = new TicketItem((RemoteFileItem)parameter);
        }
        return base.InitializeAsync(parameter);
    }

    private async Task SaveAction()
    {
        if (!IsButtonsEnabled) return;
        if (!IsPasswordValid)
        {
            DialogHelper.ShowToast(Placeholder);
            return;
        }
        if (CheckOffline(string.Format(Strings["common.format.failure"], Strings["common.opetype.101"]))) return;

        IsButtonsEnabled = false;
        try
        {
            // An empty string means no limit.
            Ticket.AccessCountLimit = _accessCountIndex > 0 ? CountList[_accessCountIndex] : string.Empty;
            Ticket.AccessDateLimit = _enabledDateLimit ? AccessDateLimit : string.Empty;
            var response = await Ticket.Release();
            switch (response.Code)
            {
                case Status.OK:
                    DialogHelper.ShowToast(Strings["common.message.success"]);
                    AppContainer.Resolve<INavigationService>().PopAsync(true);
                    break;
                case Status.Unauthorized:
                    await UnauthorizedAction();
                    break;
                default:
                    DialogHelper.ShowToast(string.Format(Strings["common.format.failure"], Strings["common.opetype.101"]));
                    break;
            }
        }
        finally
        {
            IsButtonsEnabled = true;
        }
    }
}
