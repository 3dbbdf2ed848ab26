using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using Common.Helpers;
using Presentaion.MAUI.ViewModels;
using Xunit;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using CommunityToolkit.Maui.Views;
using MauiHost;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Controls;
using Presentaion.MAUI;

namespace Tests.App
{
    /// <summary>
    /// The app as a person sees it: launched by the host stand-in, its shown view models, their
    /// commands run on the main thread, and the dialogs answered by the test.
    /// </summary>
    public static class Screen
    {
        private static readonly Lazy<bool> _installed = new Lazy<bool>(() =>
        {
            _ = Boot.DataPath;
            HostPlatform.Install(AppContext.BaseDirectory);
            return true;
        });

        public static Window Window { get; private set; }

        public static TestDialogs Dialogs { get; private set; }

        /// <summary>
        /// Launches the app anew, as a start of the program.
        /// </summary>
        public static void Launch()
        {
            _ = _installed.Value;
            UserDialogs.Instance = Dialogs = new TestDialogs();
            Window = HostPlatform.OpenWindow(MauiProgram.CreateMauiApp);
            // The start navigates through Application.Current: it ends before a later launch.
            Until(() => OnMain(() => HostPlatform.CurrentPage(Window)?.BindingContext) is BaseViewModel, "the first page");
        }

        /// <summary>
        /// Launches the app signed in, with the privacy policy agreed.
        /// </summary>
        public static void LaunchSignedIn()
        {
            Boot.SignIn();
            global::Common.Helpers.PrivacypolicyHelper.Init(global::Common.XSetting.DataPath);
            var policy = global::Common.Helpers.PrivacypolicyHelper.Default;
            if (!policy.IsAgreed) policy.AgreeAsync();
            Until(() => policy.IsAgreed, "the agreed policy");
            Launch();
        }

        /// <summary>
        /// Signed in, the app launched, and the folder opened from the root as a person taps
        /// through: /Documents, then the folder.
        /// </summary>
        public static FileViewModel OpenFolder(string folder)
        {
            LaunchSignedIn();
            var shown = Shown<FileViewModel>();
            foreach (var name in folder.Trim('/').Split('/'))
            {
                var parent = shown;
                // Pulled to refresh: a folder made within the second of the last listing keeps
                // its cached date.
                Run(parent.RefreshCommand);
                Until(() => parent.FileList?.Any(i => i.Name == name) == true, name);
                Run(parent.OpenCommand, parent.FileList.Single(i => i.Name == name));
                Until(() => (shown = Shown<FileViewModel>()) != parent, "the opened folder");
            }
            return shown;
        }

        public static void Upload(string href, int size, DateTime time) => Assert.Equal(Status.OK, Boot.Upload(href, new byte[size], time));

        public static T OnMain<T>(Func<T> function)
        {
            var task = HostPlatform.Dispatcher.DispatchAsync(function);
            if (!task.Wait(TimeSpan.FromSeconds(30))) throw new TimeoutException("the main thread is busy");
            return task.Result;
        }

        public static void Run(ICommand command, object parameter = null) => OnMain(() => { command.Execute(parameter); return 0; });

        /// <summary>
        /// Waits until the open popup, the shown page or the window's root has a view model T.
        /// </summary>
        public static T Shown<T>() where T : class
        {
            T found = null;
            Until(() => (found = OnMain(() => new[]
            {
                Popup.Opened.LastOrDefault()?.BindingContext,
                HostPlatform.CurrentPage(Window)?.BindingContext,
                Window.Page?.BindingContext,
            }.OfType<T>().FirstOrDefault())) != null, typeof(T).Name);
            return found;
        }

        public static void Until(Func<bool> condition, string what = "the condition")
        {
            for (var i = 0; i < 300; i++)
            {
                if (condition()) return;
                Thread.Sleep(50);
            }
            throw new TimeoutException("waited in vain for " + what);
        }
    }

    /// <summary>
    /// Dialogs answered by the test: confirms accept, a prompt takes PromptAnswer, an action sheet
    /// runs the option named in SheetChoices (in order), a date prompt takes DateAnswer.
    /// </summary>
    public class TestDialogs : IUserDialogs
    {
        public bool ConfirmAnswer { get; set; } = true;
        public string PromptAnswer { get; set; }
        public DateTime? DateAnswer { get; set; }
        public ConcurrentQueue<string> SheetChoices { get; } = new ConcurrentQueue<string>();
        public ConcurrentQueue<string> Toasts { get; } = new ConcurrentQueue<string>();
        public ConcurrentQueue<string> Confirms { get; } = new ConcurrentQueue<string>();
        public List<string> LastSheet { get; private set; }

        public Task<bool> ConfirmAsync(ConfirmConfig config)
        {
            Confirms.Enqueue(config.Message);
            return Task.FromResult(ConfirmAnswer);
        }

        public IDisposable DatePrompt(DatePromptConfig config)
        {
            config.OnAction(new DatePromptResult(DateAnswer.HasValue, DateAnswer ?? DateTime.Today));
            return new Closed();
        }

        public IProgressDialog Loading(string title) => new Closed();

        public Task<PromptResult> PromptAsync(PromptConfig config) => Task.FromResult(new PromptResult(PromptAnswer != null, PromptAnswer));

        public IProgressDialog Progress(ProgressDialogConfig config) => new Closed();

        public void Toast(string message) => Toasts.Enqueue(message);

        public IDisposable ActionSheet(ActionSheetConfig config)
        {
            LastSheet = config.Options.Select(o => o.Text).ToList();
            if (SheetChoices.TryDequeue(out var choice)) config.Options.Single(o => o.Text == choice).Action();
            return new Closed();
        }

        private class Closed : IProgressDialog
        {
            public void Dispose()
            {
            }
        }
    }
}
