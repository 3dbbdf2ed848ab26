// Starts the app as its host would: main thread and Essentials (../../stubs/MauiHost), then
// MauiProgram and the window. It prints each page the app shows (title and view model) and the
// values its view model shows (text, numbers, switches, lists as their items' names) as the
// screen, and takes a person's touches from standard input, one a line: "Name=value" sets a
// property of the shown view model (an enum by name, "Ticket.AccessPassword=pw" through the bound
// object), "SomeCommand [item]" runs one of its commands (with the listed item of that name, the
// text, or else the parameter that the page's control bound to it gives), "Back" is the phone's
// back button and "Tab Links" touches a tab. While a dialog waits, the next line answers it.
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Input;
using CommunityToolkit.Maui.Views;
using MauiHost;
using Presentaion.MAUI;
using Presentaion.MAUI.Services.Interfaces;

var stdin = Console.In;
var answers = new HostInput();
Console.SetIn(answers);
HostPlatform.Install(AppContext.BaseDirectory);
var window = HostPlatform.OpenWindow(MauiProgram.CreateMauiApp);

Element ShownElement() => (Element)Popup.Opened.LastOrDefault() ?? HostPlatform.CurrentPage(window);

// A value of a watched view model as the screen shows it, when it shows another one (or again).
var printed = new System.Collections.Concurrent.ConcurrentDictionary<(object, string), string>();
void Print(object viewModel, string name, bool again = false)
{
    var property = viewModel.GetType().GetProperty(name ?? "", BindingFlags.Public | BindingFlags.Instance);
    var type = property?.PropertyType;
    if (type == null || !(type == typeof(string) || type.IsPrimitive || type.IsEnum || type == typeof(decimal) || typeof(IEnumerable).IsAssignableFrom(type))) return;
    var value = property.GetValue(viewModel);
    var text = value is IEnumerable list and not string ? string.Join(", ", list.Cast<object>().Select(ItemText)) : value;
    var line = $"[screen] {name}: {text}";
    if (!again && printed.TryGetValue((viewModel, name), out var was) && was == line) return;
    printed[(viewModel, name)] = line;
    Console.WriteLine(line);
}
// A listed item's name: its Name, else its Description.
string ItemName(object item) => (item.GetType().GetProperty("Name") ?? item.GetType().GetProperty("Description"))?.GetValue(item)?.ToString();
// A listed item as its row shows it: its name, and its summary where the row has one.
string ItemText(object item)
{
    var name = ItemName(item) ?? item.ToString();
    var summary = (item.GetType().GetProperty("Summary")?.GetValue(item) as string)?.Trim().ReplaceLineEndings("; ");
    return string.IsNullOrEmpty(summary) ? $"{name}" : $"{name} ({summary})";
}
void Changed(object sender, PropertyChangedEventArgs e) => Print(sender, e.PropertyName);

// Watches the shown page's view model and the root's (the shell's menu and footer).
_ = Task.Run(async () =>
{
    object shown = null;
    var watched = new List<INotifyPropertyChanged>();
    while (true)
    {
        var (page, root) = await HostPlatform.Dispatcher.DispatchAsync(() => (ShownElement(), window.Page?.BindingContext));
        if (page?.BindingContext != null && page.BindingContext != shown)
        {
            shown = page.BindingContext;
            Console.WriteLine($"[screen] {page.GetType().Name}: \"{(page as Page)?.Title}\" ({shown.GetType().Name})");
        }
        var now = new[] { root, page?.BindingContext }.OfType<INotifyPropertyChanged>().Distinct().ToList();
        foreach (var gone in watched.Except(now)) gone.PropertyChanged -= Changed;
        foreach (var added in now.Except(watched))
        {
            added.PropertyChanged += Changed;
            foreach (var property in added.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)) Print(added, property.Name, true);
        }
        watched = now;
        await Task.Delay(200);
    }
});

// The parameter that the shown page's control whose command is bound to this name gives it.
object ControlParameter(Element shown, string command)
{
    IEnumerable<Element> Descendants(Element e) => ((IVisualTreeElement)e).GetVisualChildren().OfType<Element>().SelectMany(Descendants).Prepend(e);
    foreach (var control in Descendants(shown))
    {
        var flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
        if (control.GetType().GetField("CommandProperty", flags)?.GetValue(null) is BindableProperty commandProperty
            && control.GetType().GetField("CommandParameterProperty", flags)?.GetValue(null) is BindableProperty parameterProperty
            && HostPlatform.BoundName(control, commandProperty) == command)
            return control.GetValue(parameterProperty);
    }
    return null;
}

string line;
while ((line = stdin.ReadLine()) != null)
{
    if (answers.Answer(line)) continue;
    var input = line.Trim();
    // Not awaited: a touch whose dialog waits on the main thread takes its answer from the next line.
    HostPlatform.Dispatcher.Dispatch(() =>
    {
        var viewModel = ShownElement()?.BindingContext ?? window.Page?.BindingContext;
        var split = input.IndexOf('=');
        var name = split > 0 ? input[..split] : input.Split(' ')[0];
        var argument = split > 0 ? input[(split + 1)..] : input.Length > name.Length ? input[(name.Length + 1)..] : null;
        if (name == "Back")
        {
            // As MainActivity's back callback: pops the page above the root.
            var navigation = AppContainer.Resolve<INavigationService>();
            if (!navigation.IsRoot()) navigation.PopAsync();
            return;
        }
        if (name == "Tab" && window.Page is Shell shell)
        {
            var tab = shell.Items.SelectMany(i => i.Items).FirstOrDefault(t => t.Title == argument);
            if (tab == null) Console.WriteLine($"[host] no tab {argument}"); else shell.CurrentItem = tab;
            return;
        }
        var path = name.Split('.');
        object target = viewModel?.GetType().GetProperty(path[0]) != null ? viewModel : window.Page?.BindingContext;
        var property = target?.GetType().GetProperty(path[0]);
        foreach (var part in path.Skip(1))
        {
            if (property == null) break;
            target = property.GetValue(target);
            property = target?.GetType().GetProperty(part);
        }
        if (property == null) { Console.WriteLine($"[host] no {name} on {viewModel?.GetType().Name}"); return; }
        if (split > 0)
        {
            var type = property.PropertyType;
            property.SetValue(target, type.IsEnum ? Enum.Parse(type, argument, true) : Convert.ChangeType(argument, type));
            return;
        }
        var item = argument == null ? null : target.GetType().GetProperties()
            .Where(p => typeof(IEnumerable).IsAssignableFrom(p.PropertyType) && p.PropertyType != typeof(string))
            .SelectMany(p => (p.GetValue(target) as IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>())
            .FirstOrDefault(i => ItemName(i) == argument);
        ((ICommand)property.GetValue(target)).Execute(item ?? argument ?? ControlParameter(ShownElement(), name));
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
