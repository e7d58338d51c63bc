namespace SolteZo.ViewModel
{
    using System;
    using System.Threading.Tasks;
    using System.Windows;
    using SolteZo.Language;
    using SolteZo.View;

    /// <summary>
    /// A message box shown in CautionWindow. Safe to call from any thread: the window is shown on
    /// the UI thread and the caller waits for the answer.
    /// </summary>
    internal static class MessageBoxEx
    {
        /// <summary>
        /// Returns true for the confirm button, false for cancel; withCancel false shows only the
        /// confirm button.
        /// </summary>
        public static bool? Show(string text, string caption, bool withCancel)
        {
            return Application.Current.Dispatcher.Invoke(() =>
            {
                CautionWindow win = new CautionWindow(text) { Title = caption };
                if (!withCancel)
                {
                    win.CancelButton.Visibility = Visibility.Collapsed;
                }
                return win.ShowDialog();
            });
        }
    }

    /// <summary>
    /// Messages that do not hold up the thread that raises them, such as a protocol thread.
    /// </summary>
    internal static class AsyncAction
    {
        /// <summary>
        /// Queues the message on the UI thread; the task ends when the user dismisses it.
        /// </summary>
        public static Task ShowMessageAsync(string text, string captionKey = "Tips")
        {
            TaskCompletionSource<bool?> dismissed = new TaskCompletionSource<bool?>();
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                dismissed.SetResult(MessageBoxEx.Show(text, LanguageService.GetString(captionKey), false));
            }));
            return dismissed.Task;
        }

        public static void ShowMessageNoWait(string text)
        {
            ShowMessageAsync(text);
        }
    }
}
