// Stand-in for the CommunityToolkit.Maui package (not served here): the popup, behaviors,
// converters and extensions the app calls, mapped to the toolkit's XML namespace for the XAML.
using System.Collections.ObjectModel;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Input;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Behaviors")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Converters")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Core")]

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        /// <summary>
        /// Returns the builder unchanged and registers nothing, whereas the toolkit's version sets
        /// up the handlers and services its controls need.
        /// </summary>
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Core
{
    public enum StatusBarStyle { Default, LightContent, DarkContent }
}

namespace CommunityToolkit.Maui.Core.Extensions
{
    public static class ObservableCollectionExtensions
    {
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source) => new ObservableCollection<T>(source);
    }
}

namespace CommunityToolkit.Maui.Views
{
    /// <summary>
    /// A popup over the current page: ShowPopupAsync opens it (Popup.Opened lists the open ones)
    /// and completes when it is closed, with the result given to CloseAsync.
    /// </summary>
    public class Popup : ContentView
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(Popup));

        private TaskCompletionSource<object?>? _closed;

        /// <summary>
        /// Only this stub keeps such a list, which the toolkit lacks: a popup is added when shown
        /// and removed by CloseAsync, so the list holds the popups still awaiting a result.
        /// </summary>
        public static List<Popup> Opened { get; } = new List<Popup>();

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        internal Task<object?> Open()
        {
            _closed = new TaskCompletionSource<object?>();
            lock (Opened) Opened.Add(this);
            return _closed.Task;
        }

        public Task CloseAsync(object? result = null)
        {
            lock (Opened) Opened.Remove(this);
            _closed?.TrySetResult(result);
            return Task.CompletedTask;
        }
    }

    public static class PopupExtensions
    {
        /// <summary>
        /// Nothing is drawn here, and the task completes only through CloseAsync. The toolkit shows
        /// the popup on screen and by default also closes it, with a null result, when the user
        /// taps outside it.
        /// </summary>
        public static Task<object?> ShowPopupAsync(this Page page, Popup popup)
        {
            popup.Parent = page;
            return popup.Open();
        }
    }
}

namespace CommunityToolkit.Maui.Behaviors
{
    /// <summary>
    /// A behavior that takes the binding context of the element it is attached to.
    /// </summary>
    public abstract class ContextBehavior<T> : Behavior<T> where T : BindableObject
    {
        protected T? Element { get; private set; }

        protected override void OnAttachedTo(T bindable)
        {
            base.OnAttachedTo(bindable);
            Element = bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnElementBindingContextChanged;
        }

        protected override void OnDetachingFrom(T bindable)
        {
            bindable.BindingContextChanged -= OnElementBindingContextChanged;
            Element = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnElementBindingContextChanged(object? sender, EventArgs e) => BindingContext = Element?.BindingContext;
    }

    /// <summary>
    /// Runs Command when the element raises the event named EventName, with CommandParameter or
    /// the event's arguments through EventArgsConverter.
    /// </summary>
    public class EventToCommandBehavior : ContextBehavior<VisualElement>
    {
        public static readonly BindableProperty EventNameProperty = BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));
        public static readonly BindableProperty EventArgsConverterProperty = BindableProperty.Create(nameof(EventArgsConverter), typeof(IValueConverter), typeof(EventToCommandBehavior));

        private static readonly MethodInfo OnEventMethod = typeof(EventToCommandBehavior).GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic)!;
        private Delegate? _handler;
        private EventInfo? _event;

        public string EventName { get => (string)GetValue(EventNameProperty); set => SetValue(EventNameProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public IValueConverter EventArgsConverter { get => (IValueConverter)GetValue(EventArgsConverterProperty); set => SetValue(EventArgsConverterProperty, value); }

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            _event = bindable.GetType().GetRuntimeEvent(EventName) ?? throw new ArgumentException($"{bindable.GetType()} has no event {EventName}");
            _handler = OnEventMethod.CreateDelegate(_event.EventHandlerType!, this);
            _event.AddEventHandler(bindable, _handler);
        }

        protected override void OnDetachingFrom(VisualElement bindable)
        {
            _event?.RemoveEventHandler(bindable, _handler);
            base.OnDetachingFrom(bindable);
        }

        private void OnEvent(object? sender, EventArgs eventArgs)
        {
            var parameter = CommandParameter ?? EventArgsConverter?.Convert(eventArgs, typeof(object), null, CultureInfo.CurrentUICulture);
            if (Command?.CanExecute(parameter) == true) Command.Execute(parameter);
        }
    }

    /// <summary>
    /// The colour and style of the phone's status bar; a device feature with nothing to set here.
    /// </summary>
    public class StatusBarBehavior : Behavior<Page>
    {
        public static readonly BindableProperty StatusBarColorProperty = BindableProperty.Create(nameof(StatusBarColor), typeof(Color), typeof(StatusBarBehavior));
        public static readonly BindableProperty StatusBarStyleProperty = BindableProperty.Create(nameof(StatusBarStyle), typeof(Core.StatusBarStyle), typeof(StatusBarBehavior));

        public Color StatusBarColor { get => (Color)GetValue(StatusBarColorProperty); set => SetValue(StatusBarColorProperty, value); }
        public Core.StatusBarStyle StatusBarStyle { get => (Core.StatusBarStyle)GetValue(StatusBarStyleProperty); set => SetValue(StatusBarStyleProperty, value); }
    }

    /// <summary>
    /// Moves the focus to NextElement when the entry is completed.
    /// </summary>
    public static class SetFocusOnEntryCompletedBehavior
    {
        public static readonly BindableProperty NextElementProperty = BindableProperty.CreateAttached("NextElement", typeof(VisualElement), typeof(SetFocusOnEntryCompletedBehavior), null, propertyChanged: OnNextElementChanged);

        public static VisualElement GetNextElement(BindableObject view) => (VisualElement)view.GetValue(NextElementProperty);

        public static void SetNextElement(BindableObject view, VisualElement value) => view.SetValue(NextElementProperty, value);

        private static void OnNextElementChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is Entry entry)
            {
                entry.Completed -= OnCompleted;
                if (newValue != null) entry.Completed += OnCompleted;
            }
        }

        private static void OnCompleted(object? sender, EventArgs e) => GetNextElement((BindableObject)sender!)?.Focus();
    }

    [Flags]
    public enum ValidationFlags { None = 0, ValidateOnAttaching = 1, ValidateOnFocused = 2, ValidateOnUnfocused = 4, ValidateOnValueChanged = 8 }

    /// <summary>
    /// Sets IsValid from whether the entry's text matches RegexPattern.
    /// </summary>
    public class TextValidationBehavior : ContextBehavior<InputView>
    {
        public static readonly BindableProperty IsValidProperty = BindableProperty.Create(nameof(IsValid), typeof(bool), typeof(TextValidationBehavior), true, BindingMode.OneWayToSource);
        public static readonly BindableProperty RegexPatternProperty = BindableProperty.Create(nameof(RegexPattern), typeof(string), typeof(TextValidationBehavior));

        /// <summary>
        /// Defaults to None here, so text is validated only when flags are set, and the focus flags
        /// are ignored; in the toolkit the default is ValidateOnValueChanged and focus changes are
        /// honoured.
        /// </summary>
        public ValidationFlags Flags { get; set; }
        public bool IsValid { get => (bool)GetValue(IsValidProperty); set => SetValue(IsValidProperty, value); }
        public string RegexPattern { get => (string)GetValue(RegexPatternProperty); set => SetValue(RegexPatternProperty, value); }

        protected override void OnAttachedTo(InputView bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += OnTextChanged;
            if (Flags.HasFlag(ValidationFlags.ValidateOnAttaching)) Validate(bindable.Text);
        }

        protected override void OnDetachingFrom(InputView bindable)
        {
            bindable.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(bindable);
        }

        private void OnTextChanged(object? sender, TextChangedEventArgs e)
        {
            if (Flags.HasFlag(ValidationFlags.ValidateOnValueChanged)) Validate(e.NewTextValue);
        }

        private void Validate(string? text) => IsValid = string.IsNullOrEmpty(RegexPattern) || Regex.IsMatch(text ?? string.Empty, RegexPattern);
    }
}

namespace CommunityToolkit.Maui.Converters
{
    public abstract class OneWayConverter : IValueConverter
    {
        public abstract object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture);

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    public class IsStringNotNullOrEmptyConverter : OneWayConverter
    {
        public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => !string.IsNullOrEmpty(value as string);
    }

    public class InvertedBoolConverter : OneWayConverter
    {
        public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => !(value is bool b && b);
    }

    public class BoolToObjectConverter : OneWayConverter
    {
        public object? TrueObject { get; set; }
        public object? FalseObject { get; set; }

        public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value is bool b && b ? TrueObject : FalseObject;
    }

    /// <summary>
    /// Gives the tapped item of an ItemTapped event.
    /// </summary>
    public class ItemTappedEventArgsConverter : OneWayConverter
    {
        public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => (value as ItemTappedEventArgs)?.Item;
    }
}
