// The net10.0 counterpart of Services/InstantUploadService.cs, whose worker is an Android
// foreground service over the phone's media store: a plain stand-in that keeps whether it runs.
namespace Presentaion.MAUI.Services;

public class InstantUploadService : Interfaces.IInstantUploadService
{
    public static bool IsRunning { get; private set; }

    public void Start() => IsRunning = true;

    public void Stop() => IsRunning = false;
}
