/*
 * Puts the app's dialogs behind static calls. A plain alert goes through the current main page,
 * while confirms, prompts, date pickers, loading and progress indicators, toasts and action sheets
 * go through UserDialogs.Instance. Button captions come from XSetting.Strings. A cancel caption
 * left null falls back to the common cancel text. Methods returning a Task complete when the
 * dialog or the wrapped work ends. Methods returning IDisposable or IProgressDialog give the
 * caller a handle to the open dialog.
 */
using Common;
using Common.Helpers;
using Acr.UserDialogs;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;

namespace Presentaion.MAUI.Helpers
{
    /// <summary>
    /// DialogHelperクラス。
    /// </summary>
    public static class DialogHelper
    {
        /// <summary>
        /// アラート表示。
        /// </summary>
        /// <param name="message">メッセージ。</param>
        /// <returns>なし。</returns>
        public static Task ShowAlert(string message)
        {
            // The alert has no title and a single localized close button, and the task completes
            // when it is dismissed.
            return Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(null, message, XSetting.Strings["common.text.close"]);
        }

        /// <summary>
        /// 確認ダイアログ表示。
        /// </summary>
        /// <param name="message">メッセージ。</param>
        /// <param name="title">タイトル。</param>
        /// <param name="okText">ボタン文言（OK）。</param>
        /// <param name="cancelText">ボタン文言（CANCEL）。</param>
        /// <returns>確認結果。</returns>
        public static Task<bool> ShowConfirm(string message, string title, string okText, string cancelText = null)
        {
            return UserDialogs.Instance.ConfirmAsync(new ConfirmConfig()
            {
                Message = message,
                Title = title,
                OkText = okText,
                CancelText = cancelText ?? XSetting.Strings["common.text.cancel"]
            });
        }

        /// <summary>
        /// 日付ダイアログ表示。
        /// </summary>
        /// <param name="selected">対象日時。</param>
        /// <param name="minimum">最小日時。</param>
        /// <param name="onAction">表示後アクション。</param>
        /// <returns>なし（IDisposable）。</returns>
        public static IDisposable ShowDatePrompt(DateTime selected, DateTime minimum, Action<DateTime, bool> onAction)
        {
            return UserDialogs.Instance.DatePrompt(new DatePromptConfig()
            {
                SelectedDate = selected,
                MinimumDate = minimum,
                OkText = XSetting.Strings["common.text.ok"],
                CancelText = XSetting.Strings["common.text.cancel"],
                OnAction = (r) => onAction(r.SelectedDate, r.Ok)
            });
        }

        /// <summary>
        /// 読込ダイアログ表示。
        /// </summary>
        /// <typeparam name="T">ジェネリック。</typeparam>
        /// <param name="text">メッセージ。</param>
        /// <param name="function">連続する処理。</param>
        /// <returns>なし。</returns>
        public static async Task ShowLoading<T>(string text, Func<Task<T>> function)
        {
            // The using block disposes the loading indicator whether function completes or throws.
            // The T result is discarded, and any exception reaches the caller after the indicator
            // closes.
            using (UserDialogs.Instance.Loading(text))
            {
                await function.Invoke();
            }
        }

        /// <summary>
        /// 入力ダイアログ表示。
        /// </summary>
        /// <param name="text">テキスト。</param>
        /// <param name="title">タイトル。</param>
        /// <param name="placeholder">プレースホルダー。</param>
        /// <param name="okText">ボタン文言（OK）。</param>
        /// <param name="cancelText">ボタン文言（CANCEL）。</param>
        /// <returns>入力結果。</returns>
        public static Task<PromptResult> ShowPrompt(string text, string title, string placeholder, string okText, string cancelText = null)
        {
            return UserDialogs.Instance.PromptAsync(new PromptConfig()
            {
                Text = text,
                Title = title,
                Placeholder = placeholder,
                OkText = okText,
                CancelText = cancelText ?? XSetting.Strings["common.text.cancel"]
            });
        }

        /// <summary>
        /// 進捗ダイアログ表示。
        /// </summary>
        /// <returns>進捗ダイアログ。</returns>
        public static IProgressDialog ShowProgress()
        {
            // Builds an indeterminate progress dialog with no title. The caller keeps the returned
            // handle to update or close it.
            return UserDialogs.Instance.Progress(new ProgressDialogConfig()
            {
                Title = null,
                IsDeterministic = false
            });
        }

        /// <summary>
        /// Toast表示。 
        /// </summary>
        /// <param name="message">メッセージ。</param>
        /// <returns>なし。</returns>
        public static void ShowToast(string message)
        {
            // The toast is queued onto the main thread, so callers on background threads may use
            // it. The call returns before the toast appears.
            MainThread.BeginInvokeOnMainThread(() => UserDialogs.Instance.Toast(message));
        }

        /// <summary>
        /// シート表示。
        /// </summary>
        /// <param name="setConfig">配置処理。</param>
        /// <returns>なし（IDisposable）。</returns>
        public static IDisposable ShowActionSheet(Action<ActionSheetConfig> setConfig)
        {
            // The sheet is set up as a bottom sheet with a localized cancel entry before the
            // callback runs. setConfig then adds the options and can still change these defaults.
            var config = new ActionSheetConfig{UseBottomSheet = true}.SetCancel(XSetting.Strings["common.text.cancel"]);
            setConfig(config);
            return UserDialogs.Instance.ActionSheet(config);
        }
    }
}
