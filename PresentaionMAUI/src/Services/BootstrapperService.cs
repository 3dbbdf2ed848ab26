/*
 * Sets up the shared application components once per process, passing the UI type, a user agent
 * made of the assembly name and four-part version, and the device maker and model.
 */
using System.Reflection;
using Common;
using Microsoft.Maui.Devices;
using Presentaion.MAUI.Helpers;

namespace Presentaion.MAUI.Services;

/// <summary>
/// Initialize common components.
/// </summary>
public class BootstrapperService
{
    /// <summary>
    /// Initialize components.
    /// </summary>
    public static void Initialize()
    {
        // A non-null Config means setup already ran, so repeated calls, such as one per upload
        // pass, do nothing.
        if (XSetting.Config == null)
        {
            AssemblyName appName = Assembly.GetExecutingAssembly().GetName();
            _ = Bootstrapper.Initialize(new Application.Config
            {
                CurrentUI = PlatformHelper.UIType,
                UserAgent = $"{appName.Name} {appName.Version.Major}.{appName.Version.Minor}.{appName.Version.Build}.{appName.Version.Revision}",
                DeviceName = DeviceInfo.Current.Manufacturer + " " + DeviceInfo.Current.Model
            });
        }
    }
}
