using System.Collections.ObjectModel;
using System.Windows.Input;

using Common;

using Domain.Helpers;

using I18NPortable;

using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;

using Newtonsoft.Json;

using Presentaion.MAUI.Models;

namespace Presentaion.MAUI.ViewModels;

public class AppInfoViewModel : BaseViewModel
{
    #region #### Private Fields ####
	private ObservableCollection<LicenseItem>? _licenses;
	#endregion

	#region #### Constructors ####
	public AppInfoViewModel()
    {
        // Version
        this.Version = $"Version {AppInfo.VersionString} ({AppInfo.BuildString})";

        // Message
        this.Copyright = (string)XSetting.All[SettingKey.APP].Brand.Copyright;
        this.Message = string.Format(Strings["mobile.appinfo.message.licenses"], XSetting.All[SettingKey.APP].Brand.Name);
    }

    public override async Task PostInitializeAsync(object? parameter)
    {
        var licenses = new List<LicenseItem>();
        // Read the license
        using (var stream = await FileSystem.OpenAppPackageFileAsync("Licenses.json"))
        using (var reader = new StreamReader(stream))
        {
            // The JSON is parsed as dynamic, so a file without a licenses array fails only at
            // runtime, when the loop binds to it.
            dynamic? license = JsonConvert.DeserializeObject(await reader.ReadToEndAsync());
            foreach (var item in license!.licenses)
                licenses.Add(new LicenseItem { Name = item.name, Detail = item.detail, IsVisible = false });
        }
        // Assigning a whole new collection raises one Licenses change instead of one for each
        // added item.
        this.Licenses = new ObservableCollection<LicenseItem>(licenses);
    }
    #endregion

    #region #### Properties ####
    public ObservableCollection<LicenseItem> Licenses
    {
        // Null until PostInitializeAsync has assigned the list.
        get => _licenses!;
        set
        {
            _licenses = value;
            OnPropertyChanged(nameof(Licenses));
        }
    }
    public string Version { get; }
    public string Copyright { get; }
    public string Message { get; }
    #endregion

    #region #### Commands ####
    public ICommand OpenCommand => new Command<LicenseItem>(OpenAction);

    private void OpenAction(LicenseItem item)
    {
        if (item == null) return;
        item.IsVisible = !item.IsVisible;
    }
    #endregion
}
