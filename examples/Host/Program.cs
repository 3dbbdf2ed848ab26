// Starts the app as its host would: main thread and Essentials (../../stubs/MauiHost), then
// MauiProgram and the window. It prints each page the app shows (title and view model) as the
// screen, and takes a person's touches from standard input, one a line: "Name=value" sets a
// property of the shown view model, "SomeCommand [item]" runs one of its commands (with the
// listed item of that name, or the text). While a dialog waits, the next line answers it.
using System.Collections;
using System.Reflection;
using System.Windows.Input;
using CommunityToolkit.Maui.Views;
using MauiHost;
using Presentaion.MAUI;

var stdin = Console.In;
var answers = new HostInput();
Console.SetIn(answers);
HostPlatform.Install(AppContext.BaseDirectory);
var window = HostPlatform.OpenWindow(MauiProgram.CreateMauiApp);

object Shown() => Popup.Opened.LastOrDefault()?.BindingContext ?? HostPlatform.CurrentPage(window)?.BindingContext;

_ = Task.Run(async () =>
{
    object shown = null;
    while (true)
    {
        var page = await HostPlatform.Dispatcher.DispatchAsync(() => (Element)Popup.Opened.LastOrDefault() ?? HostPlatform.CurrentPage(window));
        if (page?.BindingContext != null && page.BindingContext != shown)
        {
            shown = page.BindingContext;
            Console.WriteLine($"[screen] {page.GetType().Name}: \"{(page as Page)?.Title}\" ({shown.GetType().Name})");
        }
        await Task.Delay(200);
    }
});

string line;
while ((line = stdin.ReadLine()) != null)
{
    if (answers.Answer(line)) continue;
    var input = line.Trim();
    // Not awaited: a touch whose dialog waits on the main thread takes its answer from the next line.
    HostPlatform.Dispatcher.Dispatch(() =>
    {
        var viewModel = Shown() ?? window.Page?.BindingContext;
        var split = input.IndexOf('=');
        var name = split > 0 ? input[..split] : input.Split(' ')[0];
        var argument = split > 0 ? input[(split + 1)..] : input.Length > name.Length ? input[(name.Length + 1)..] : null;
        var property = viewModel?.GetType().GetProperty(name) ?? window.Page?.BindingContext?.GetType().GetProperty(name);
        var target = viewModel?.GetType().GetProperty(name) != null ? viewModel : window.Page?.BindingContext;
        if (property == null) { Console.WriteLine($"[host] no {name} on {viewModel?.GetType().Name}"); return; }
        if (split > 0) { property.SetValue(target, Convert.ChangeType(argument, property.PropertyType)); return; }
        var item = argument == null ? null : target.GetType().GetProperties()
            .Where(p => typeof(IEnumerable).IsAssignableFrom(p.PropertyType) && p.PropertyType != typeof(string))
            .SelectMany(p => (p.GetValue(target) as IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>())
            .FirstOrDefault(i => i.GetType().GetProperty("Name")?.GetValue(i)?.ToString() == argument || i.GetType().GetProperty("Description")?.GetValue(i)?.ToString() == argument);
        ((ICommand)property.GetValue(target)).Execute(item ?? argument);
    });
}
answers.Answer(null);
await Task.Delay(Timeout.Infinite);

/// <summary>
/// Standard input as the dialogs see it: each ReadLine waits for the next line the host hands
/// on; after the end of input every answer is none (cancel).
/// </summary>
class HostInput : TextReader
{
    private readonly object _lock = new object();
    private TaskCompletionSource<string> _waiting;
    private bool _ended;

    public override string ReadLine()
    {
        lock (_lock)
        {
            if (_ended) return null;
            _waiting = new TaskCompletionSource<string>();
        }
        return _waiting.Task.Result;
    }

    public bool Answer(string line)
    {
        lock (_lock)
        {
            _ended |= line == null;
            if (_waiting == null) return false;
            _waiting.TrySetResult(line);
            _waiting = null;
            return true;
        }
    }
}
