// Stand-in for the HandyControl library: set-up and result of a shown Dialog.
using HandyControl.Controls;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace HandyControl.Tools.Extension
{
    public static class DialogExtension
    {
        /// <summary>
        /// Runs configure on the view model (DataContext) of the dialog's control.
        /// </summary>
        public static Dialog Initialize<TContext>(this Dialog dialog, Action<TContext> configure)
        {
            configure((TContext)((FrameworkElement)dialog.Child).DataContext);
            return dialog;
        }

        /// <summary>
        /// Completes with the view model's Result when it calls CloseAction, which also closes the
        /// dialog (on the UI thread, whichever thread calls it).
        /// </summary>
        public static Task<TResult> GetResultAsync<TResult>(this Dialog dialog)
        {
            var viewModel = (IDialogResultable<TResult>)((FrameworkElement)dialog.Child).DataContext;
            var result = new TaskCompletionSource<TResult>();
            viewModel.CloseAction = () =>
            {
                dialog.Dispatcher.Invoke(dialog.Close);
                result.TrySetResult(viewModel.Result);
            };
            return result.Task;
        }
    }
}
