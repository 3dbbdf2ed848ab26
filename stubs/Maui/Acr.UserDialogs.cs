// Stand-in for the Acr.UserDialogs package (not served here): UserDialogs.Instance, settable as in
// the package, and the configs and results DialogHelper uses. The default instance writes each
// dialog to standard output and reads the answer from standard input; no answer cancels.
namespace Acr.UserDialogs
{
    public interface IProgressDialog : IDisposable
    {
    }

    public interface IUserDialogs
    {
        Task<bool> ConfirmAsync(ConfirmConfig config);
        IDisposable DatePrompt(DatePromptConfig config);
        IProgressDialog Loading(string title);
        Task<PromptResult> PromptAsync(PromptConfig config);
        IProgressDialog Progress(ProgressDialogConfig config);
        void Toast(string message);
        IDisposable ActionSheet(ActionSheetConfig config);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new ConsoleUserDialogs();
    }

    public class ConfirmConfig
    {
        public string Message { get; set; }
        public string Title { get; set; }
        public string OkText { get; set; }
        public string CancelText { get; set; }
    }

    public class DatePromptConfig
    {
        public DateTime? SelectedDate { get; set; }
        public DateTime? MinimumDate { get; set; }
        public string OkText { get; set; }
        public string CancelText { get; set; }
        public Action<DatePromptResult> OnAction { get; set; }
    }

    public class DatePromptResult
    {
        public DatePromptResult(bool ok, DateTime selectedDate)
        {
            Ok = ok;
            SelectedDate = selectedDate;
        }

        public bool Ok { get; }
        public DateTime SelectedDate { get; }
    }

    public class PromptConfig
    {
        public string Text { get; set; }
        public string Title { get; set; }
        public string Placeholder { get; set; }
        public string OkText { get; set; }
        public string CancelText { get; set; }
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string text)
        {
            Ok = ok;
            Text = text;
        }

        public bool Ok { get; }
        public string Text { get; }
    }

    public class ProgressDialogConfig
    {
        public string Title { get; set; }
        public bool IsDeterministic { get; set; }
    }

    public class ActionSheetOption
    {
        public ActionSheetOption(string text, Action action, string icon)
        {
            Text = text;
            Action = action;
            ItemIcon = icon;
        }

        public string Text { get; }
        public Action Action { get; }
        public string ItemIcon { get; }
    }

    public class ActionSheetConfig
    {
        public bool UseBottomSheet { get; set; }
        public string Title { get; set; }
        public ActionSheetOption Cancel { get; set; }
        public List<ActionSheetOption> Options { get; } = new List<ActionSheetOption>();

        public ActionSheetConfig SetCancel(string text = null, Action action = null, string icon = null)
        {
            Cancel = new ActionSheetOption(text, action, icon);
            return this;
        }

        public ActionSheetConfig Add(string text, Action action = null, string icon = null)
        {
            Options.Add(new ActionSheetOption(text, action, icon));
            return this;
        }
    }

    /// <summary>
    /// Dialogs on the console: each is written to standard output and answered on standard input.
    /// </summary>
    public class ConsoleUserDialogs : IUserDialogs
    {
        private static string Ask(string dialog)
        {
            Console.WriteLine(dialog);
            Console.Out.Flush();
            return Console.ReadLine();
        }

        public Task<bool> ConfirmAsync(ConfirmConfig config)
        {
            var answer = Ask($"[confirm] {config.Title}: {config.Message} ({config.OkText}: y / {config.CancelText}: n)");
            return Task.FromResult(answer?.Trim().ToLowerInvariant() is "y" or "yes");
        }

        public IDisposable DatePrompt(DatePromptConfig config)
        {
            var answer = Ask($"[date] {config.SelectedDate:yyyy/MM/dd} (from {config.MinimumDate:yyyy/MM/dd}; empty: {config.CancelText})");
            var ok = DateTime.TryParse(answer, out var date);
            // OnAction runs before DatePrompt returns here: an unparsable answer gives Ok false
            // with the preset date, or today's date if none is preset. The package instead shows a
            // picker and calls OnAction later, when the user answers.
            config.OnAction?.Invoke(new DatePromptResult(ok, ok ? date : config.SelectedDate ?? DateTime.Today));
            return new Closed();
        }

        public IProgressDialog Loading(string title)
        {
            Console.WriteLine($"[loading] {title}");
            return new Closed();
        }

        public Task<PromptResult> PromptAsync(PromptConfig config)
        {
            var answer = Ask($"[prompt] {config.Title}: {config.Placeholder} [{config.Text}] ({config.OkText}; no input: {config.CancelText})");
            return Task.FromResult(new PromptResult(answer != null, string.IsNullOrEmpty(answer) ? config.Text : answer));
        }

        public IProgressDialog Progress(ProgressDialogConfig config)
        {
            Console.WriteLine($"[progress] {config.Title}");
            return new Closed();
        }

        public void Toast(string message) => Console.WriteLine($"[toast] {message}");

        public IDisposable ActionSheet(ActionSheetConfig config)
        {
            var lines = config.Options.Select((o, i) => $"  {i + 1}. {o.Text}");
            var answer = Ask($"[actions] {config.Title}\n{string.Join("\n", lines)}\n  0. {config.Cancel?.Text}");
            if (int.TryParse(answer, out var index) && index > 0 && index <= config.Options.Count)
                config.Options[index - 1].Action?.Invoke();
            else
                config.Cancel?.Action?.Invoke();
            return new Closed();
        }

        private class Closed : IProgressDialog
        {
            /// <summary>
            /// Disposing does nothing here, since nothing was shown; in the package, disposing a
            /// loading or progress dialog hides it.
            /// </summary>
            public void Dispose()
            {
            }
        }
    }
}
