using Android.Runtime;
using Microsoft.Maui;

namespace Presentaion.MAUI;

/// <summary>
/// The start that Android calls: the app as MauiProgram builds it.
/// </summary>
[global::Android.App.Application]
public class MainApplication : MauiApplication
{
    public MainApplication(IntPtr handle, JniHandleOwnership ownership)
        : base(handle, ownership)
    {
    }

    protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
