// Stand-in for the host that MAUI's platform layer (Android on a phone) is: it gives the app a
// main thread and the Essentials the app calls (network state, device and app info, package
// files, file picker, browser, launcher, clipboard, media picker), and opens the app's window.
// The Essentials setters are internal to MAUI (the platform assemblies reach them), so they are
// called by reflection. What a person would do on the phone is read from standard input here.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Net.NetworkInformation;
using System.Reflection;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Media;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using Microsoft.Extensions.DependencyInjection;

namespace MauiHost;

public static class HostPlatform
{
    private static HostDispatcher _dispatcher;

    /// <summary>
    /// What the app handed to the browser or the launcher, in order.
    /// </summary>
    public static ConcurrentQueue<string> Opened { get; } = new ConcurrentQueue<string>();

    public static IDispatcher Dispatcher => _dispatcher;

    /// <summary>
    /// Installs the main thread and the Essentials; appDirectory holds the app's package files.
    /// </summary>
    public static void Install(string appDirectory)
    {
        if (_dispatcher != null) return;
        _dispatcher = new HostDispatcher();
        DispatcherProvider.SetCurrent(new HostDispatcherProvider(_dispatcher));
        MainThreadSet("SetCustomImplementation", new Func<bool>(() => _dispatcher.IsMainThread), new Action<Action>(a => _dispatcher.Dispatch(a)));
        Set(typeof(Connectivity), "SetCurrent", new HostConnectivity());
        Set(typeof(DeviceInfo), "SetCurrent", new HostDeviceInfo());
        Set(typeof(AppInfo), "SetCurrent", new HostAppInfo());
        Set(typeof(FileSystem), "SetCurrent", new HostFileSystem(appDirectory));
        Set(typeof(FilePicker), "SetDefault", new HostFilePicker());
        Set(typeof(Browser), "SetDefault", new HostBrowser());
        Set(typeof(Launcher), "SetDefault", new HostLauncher());
        Set(typeof(Clipboard), "SetDefault", new HostClipboard());
        Set(typeof(MediaPicker), "SetDefault", new HostMediaPicker());
        DependencyService.RegisterSingleton<Microsoft.Maui.Controls.Internals.IFontNamedSizeService>(new HostFontSizes());
    }

    /// <summary>
    /// Builds the app as MauiProgram does and opens its window, as the platform does at launch.
    /// </summary>
    public static Window OpenWindow(Func<MauiApp> createMauiApp)
    {
        return _dispatcher.DispatchAsync(() =>
        {
            var app = createMauiApp();
            var application = app.Services.GetRequiredService<IApplication>();
            var context = new MauiContext(new HostServices(app.Services));
            var window = (Window)application.CreateWindow(new ActivationState(context));
            // The platform's window: its context answers the page's alerts, for each page shown.
            window.Handler = new HostWindowHandler(context);
            SubscribeAlerts(window);
            window.PropertyChanged += (sender, e) =>
            {
                // The new page's alerts are subscribed on the main thread after the change is
                // handled. The platform does the same for each page it shows.
                if (e.PropertyName == nameof(Window.Page)) _dispatcher.Dispatch(() => SubscribeAlerts(window));
            };
            return window;
        }).Result;
    }

    private static void SubscribeAlerts(Window window)
    {
        if (window.Page != null) window.Page.IsPlatformEnabled = true;
        var alerts = typeof(Window).GetProperty("AlertManager", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(window);
        alerts!.GetType().GetMethod("Subscribe", Type.EmptyTypes)!.Invoke(alerts, null);
    }

    private class HostWindowHandler : IElementHandler
    {
        public HostWindowHandler(IMauiContext context) => MauiContext = context;

        public IMauiContext MauiContext { get; private set; }
        /// <summary>
        /// This handler has no native view, and UpdateValue and Invoke do nothing, so property
        /// changes never reach a screen. They only live in the virtual view.
        /// </summary>
        public object PlatformView => null;
        public IElement VirtualView { get; private set; }

        public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;
        public void SetVirtualView(IElement view) => VirtualView = view;
        public void UpdateValue(string property) { }
        public void Invoke(string command, object args = null) { }
        public void DisconnectHandler() => VirtualView = null;
    }

    /// <summary>
    /// The page the window shows: the current page of a shell or navigation stack, else the root.
    /// </summary>
    public static Page CurrentPage(Window window) => window?.Page switch
    {
        Shell shell => shell.CurrentPage,
        NavigationPage navigation => navigation.CurrentPage,
        var page => page,
    };

    /// <summary>
    /// The name of the view-model property that a control's property is bound to (the last part
    /// of the binding's path, compiled or not), read from MAUI's internal binding context.
    /// </summary>
    public static string BoundName(BindableObject control, BindableProperty property)
    {
        var context = typeof(BindableObject).GetMethod("GetContext", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(control, new object[] { property });
        var bindings = context?.GetType().GetField("Bindings")!.GetValue(context);
        if (bindings == null || (int)bindings.GetType().GetProperty("Count")!.GetValue(bindings) == 0) return null;
        var binding = bindings.GetType().GetMethod("GetValue", Type.EmptyTypes)!.Invoke(bindings, null);
        if (binding is Binding plain) return plain.Path?.Split('.').Last();
        var handlers = binding?.GetType().GetField("_handlers", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(binding) as Array;
        var last = handlers?.Cast<object>().LastOrDefault();
        return last?.GetType().GetProperty("PropertyName")!.GetValue(last) as string;
    }

    /// <summary>
    /// The app's services, with the platform's alert: written to standard output; one with an
    /// accept button is answered there ("y" accepts).
    /// </summary>
    private class HostServices : IServiceProvider, IKeyedServiceProvider
    {
        private readonly IServiceProvider _services;
        private readonly Func<Page, Microsoft.Maui.Controls.Internals.AlertArguments, Task<bool>> _alert = (page, alert) =>
        {
            var text = $"[alert] {alert.Title} {alert.Message} ({alert.Accept ?? alert.Cancel})";
            // An alert without an accept button returns false at once, without waiting for input.
            // One with an accept button blocks the calling thread on standard input.
            var accepted = alert.Accept != null ? Ask(text)?.Trim().ToLowerInvariant() == "y" : Tell(text);
            return Task.FromResult(accepted);
        };

        public HostServices(IServiceProvider services) => _services = services;

        public object GetService(Type serviceType) => _services.GetService(serviceType);

        public object GetKeyedService(Type serviceType, object serviceKey)
            => "Microsoft.Maui.Controls.DisplayAlert".Equals(serviceKey) ? _alert : ((IKeyedServiceProvider)_services).GetKeyedService(serviceType, serviceKey);

        public object GetRequiredKeyedService(Type serviceType, object serviceKey)
            => GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service {serviceType}");

        private static bool Tell(string text)
        {
            Console.WriteLine(text);
            return false;
        }
    }

    private static void Set(Type type, string setter, object implementation)
        => type.GetMethod(setter, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!.Invoke(null, new[] { implementation });

    private static void MainThreadSet(string setter, params object[] arguments)
        => typeof(MainThread).GetMethod(setter, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!.Invoke(null, arguments);

    private static string Ask(string question)
    {
        Console.WriteLine(question);
        Console.Out.Flush();
        return Console.ReadLine();
    }

    /// <summary>
    /// The main thread: one thread that runs what is dispatched to it, in order.
    /// </summary>
    private class HostDispatcher : IDispatcher
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly Thread _thread;

        public HostDispatcher()
        {
            _thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new HostSynchronizationContext(this));
                foreach (var action in _queue.GetConsumingEnumerable())
                {
                    try { action(); }
                    catch (Exception e) { Console.Error.WriteLine($"[main thread] {e}"); }
                }
            }) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        public bool IsMainThread => Thread.CurrentThread == _thread;

        public bool IsDispatchRequired => !IsMainThread;

        /// <summary>
        /// Actions run in the order queued on the one "main" thread. An exception in one is written
        /// to standard error and the loop goes on, whereas on the platform such an exception can
        /// end the app.
        /// </summary>
        public bool Dispatch(Action action)
        {
            _queue.Add(action);
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => Dispatch(action));
            return true;
        }

        public IDispatcherTimer CreateTimer() => new HostTimer(this);
    }

    private class HostSynchronizationContext : SynchronizationContext
    {
        private readonly HostDispatcher _dispatcher;

        public HostSynchronizationContext(HostDispatcher dispatcher) => _dispatcher = dispatcher;

        public override void Post(SendOrPostCallback d, object state) => _dispatcher.Dispatch(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (_dispatcher.IsMainThread) d(state); else _dispatcher.DispatchAsync(() => d(state)).Wait();
        }

        public override SynchronizationContext CreateCopy() => this;
    }

    private class HostTimer : IDispatcherTimer
    {
        private readonly HostDispatcher _dispatcher;
        private Timer _timer;

        public HostTimer(HostDispatcher dispatcher) => _dispatcher = dispatcher;

        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => _timer != null;
        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            // A non-repeating timer is stopped before its Tick runs, so IsRunning is already false
            // inside the handler.
            _timer = new Timer(_ => _dispatcher.Dispatch(() =>
            {
                if (!IsRepeating) Stop();
                Tick?.Invoke(this, EventArgs.Empty);
            }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    private class HostDispatcherProvider : IDispatcherProvider
    {
        private readonly IDispatcher _dispatcher;

        public HostDispatcherProvider(IDispatcher dispatcher) => _dispatcher = dispatcher;

        public IDispatcher GetForCurrentThread() => _dispatcher;
    }

    /// <summary>
    /// Online while a network interface of this machine is up.
    /// </summary>
    private class HostConnectivity : IConnectivity
    {
        /// <summary>
        /// Always reports Ethernet only, whatever the machine's interfaces are. It never gives WiFi
        /// or Cellular as a phone does.
        /// </summary>
        public IEnumerable<ConnectionProfile> ConnectionProfiles => new[] { ConnectionProfile.Ethernet };

        public NetworkAccess NetworkAccess => NetworkInterface.GetAllNetworkInterfaces().Any(i => i.OperationalStatus == OperationalStatus.Up) ? NetworkAccess.Internet : NetworkAccess.None;

        /// <summary>
        /// The change event ignores its handlers, so it is never raised. The platform's raises it
        /// when the network changes.
        /// </summary>
        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged { add { } remove { } }
    }

    private class HostDeviceInfo : IDeviceInfo
    {
        public string Model => Environment.MachineName;
        public string Manufacturer => "Host";
        public string Name => Environment.MachineName;
        public string VersionString => Environment.OSVersion.VersionString;
        public Version Version => Environment.OSVersion.Version;
        public DevicePlatform Platform => DevicePlatform.Create(Environment.OSVersion.Platform.ToString());
        /// <summary>
        /// Fixed to a phone idiom and a virtual device, whatever this machine is.
        /// </summary>
        public DeviceIdiom Idiom => DeviceIdiom.Phone;
        public DeviceType DeviceType => DeviceType.Virtual;
    }

    /// <summary>
    /// The app's name and version, from the app's assembly.
    /// </summary>
    private class HostAppInfo : IAppInfo
    {
        private static AssemblyName App => Assembly.Load("Presentaion.MAUI").GetName();

        public string PackageName => App.Name;
        public string Name => App.Name;
        public string VersionString => App.Version.ToString(3);
        public Version Version => App.Version;
        public string BuildString => App.Version.Revision.ToString();
        public void ShowSettingsUI() { }
        /// <summary>
        /// Always Light, while the platform follows the system theme. ShowSettingsUI does nothing,
        /// where the platform opens the app's settings.
        /// </summary>
        public AppTheme RequestedTheme => AppTheme.Light;
        public AppPackagingModel PackagingModel => AppPackagingModel.Unpackaged;
        public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
    }

    private class HostFileSystem : IFileSystem
    {
        private readonly string _appDirectory;

        public HostFileSystem(string appDirectory) => _appDirectory = appDirectory;

        /// <summary>
        /// A fixed folder under the system temp path, which is not created here.
        /// </summary>
        public string CacheDirectory => Path.Combine(Path.GetTempPath(), "app-cache");
        public string AppDataDirectory => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
        public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(Path.Combine(_appDirectory, filename)));
        public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(Path.Combine(_appDirectory, filename)));
    }

    /// <summary>
    /// Asks on standard input for the paths of the files to pick, separated by ';' (none: cancel).
    /// </summary>
    private class HostFilePicker : IFilePicker
    {
        public async Task<FileResult> PickAsync(PickOptions options = null) => (await PickMultipleAsync(options))?.FirstOrDefault();

        public Task<IEnumerable<FileResult>> PickMultipleAsync(PickOptions options = null)
        {
            // The picker's file types are ignored. Paths that do not exist are dropped, and an
            // empty answer or end of input gives null, as a cancelled pick does.
            var answer = Ask($"[file picker] {options?.PickerTitle}: paths separated by ';'");
            var files = answer?.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Where(File.Exists).Select(p => new FileResult(Path.GetFullPath(p))).ToList();
            return Task.FromResult<IEnumerable<FileResult>>(files is { Count: > 0 } ? files : null);
        }
    }

    private class HostBrowser : IBrowser
    {
        public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
        {
            Console.WriteLine($"[browser] {uri}");
            Opened.Enqueue(uri.ToString());
            return Task.FromResult(true);
        }
    }

    private class HostLauncher : ILauncher
    {
        /// <summary>
        /// Every URI is reported as openable, and nothing is opened: targets are only written out
        /// and queued in Opened.
        /// </summary>
        public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);

        public Task<bool> OpenAsync(Uri uri) => Open(uri.ToString());

        public Task<bool> OpenAsync(OpenFileRequest request) => Open(request.File.FullPath);

        public Task<bool> TryOpenAsync(Uri uri) => Open(uri.ToString());

        private static Task<bool> Open(string target)
        {
            Console.WriteLine($"[launcher] {target}");
            Opened.Enqueue(target);
            return Task.FromResult(true);
        }
    }

    private class HostClipboard : IClipboard
    {
        private string _text;

        /// <summary>
        /// Text is held in this process only, not in the system clipboard. An empty string counts
        /// as no text.
        /// </summary>
        public bool HasText => !string.IsNullOrEmpty(_text);
        public event EventHandler<EventArgs> ClipboardContentChanged;

        public Task SetTextAsync(string text)
        {
            _text = text;
            ClipboardContentChanged?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }

        public Task<string> GetTextAsync() => Task.FromResult(_text);
    }

    /// <summary>
    /// The named font sizes (FontSize="Medium"), as a phone's platform gives them.
    /// </summary>
    private class HostFontSizes : Microsoft.Maui.Controls.Internals.IFontNamedSizeService
    {
        /// <summary>
        /// Fixed sizes, with the element type and useOldSizes ignored.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small or NamedSize.Header => 14,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Body or NamedSize.Subtitle => 16,
            NamedSize.Title => 24,
            NamedSize.Caption => 12,
            _ => 14,
        };
    }

    /// <summary>
    /// This machine has no camera.
    /// </summary>
    private class HostMediaPicker : IMediaPicker
    {
        /// <summary>
        /// Every pick and capture returns null, as a cancelled pick does, instead of showing a
        /// picker or camera.
        /// </summary>
        public bool IsCaptureSupported => false;
        public Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) => Task.FromResult<FileResult>(null);
        public Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null) => Task.FromResult<FileResult>(null);
        public Task<FileResult> PickVideoAsync(MediaPickerOptions options = null) => Task.FromResult<FileResult>(null);
        public Task<FileResult> CaptureVideoAsync(MediaPickerOptions options = null) => Task.FromResult<FileResult>(null);
        public Task<List<FileResult>> PickPhotosAsync(MediaPickerOptions options = null) => Task.FromResult<List<FileResult>>(null);
        public Task<List<FileResult>> PickVideosAsync(MediaPickerOptions options = null) => Task.FromResult<List<FileResult>>(null);
    }
}
