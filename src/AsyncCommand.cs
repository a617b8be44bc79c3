using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MultihopConfigurationTool
{
    /// <summary>
    /// There are two different behaviors of clicking on an AsyncCommand.
    /// 1. If nothing else is running anywhere else,
    ///     then it will run until cancelled or completion
    ///     during which time, the button content text will change so that a click results in cancellation AND
    ///     UI controls are disabled as long as those controls are bound to items that are not supposed to be accessible
    /// 2. If something else is currently running and was started from another AsyncCommand,
    ///     then clicking on this button will result in no response
    /// </summary>
    public class AsyncCommand : ICommand
    {
        /// <summary>
        /// Caller is static, so only one AsyncCommand of any subclass runs at a time across the
        /// whole application.
        /// </summary>
        protected Func<Task> _Delegate;
        public static Action CancellationAction { get; set; }
        public static bool Connected { get; set; }
        public static bool CommsAvailable { get; set; }
        protected static string prevContent { get; set; }
        protected static AsyncCommand Caller { get; set; }

        public AsyncCommand(Func<Task> executDelegate)
        {
            _Delegate = executDelegate;
        }

        public virtual async void Execute(object param)
        {
            // Only the first click starts work; a second click on the same running command cancels
            // it, and clicks on other commands are ignored.
            if (Caller == null)
            {
                Caller = this;
                Button tcast = null;
                MenuItem tmenu = null;
                CommandManager.InvalidateRequerySuggested();
                if (param != null)
                {
                    if (param is Button)
                    {
                        tcast = param as Button;
                        // The caption is saved in a static field, so it relies on only one command
                        // running at once.
                        prevContent = tcast.Content.ToString();
                        tcast.Content = MultihopConfigurationTool.ViewModels.BaseVM.CancelVerbiage;
                    }
                    else if (param is MenuItem)
                    {
                        tmenu = param as MenuItem;
                        prevContent = tmenu.Header.ToString();
                        tmenu.Header = MultihopConfigurationTool.ViewModels.BaseVM.CancelVerbiage;
                    }
                }
                // Caller stays set until the delegate finishes; an exception it throws is shown,
                // and the caption and Caller are restored as after a finished run.
                try
                {
                    await _Delegate();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
                if (tcast != null)
                    tcast.Content = prevContent;
                else if (tmenu != null)
                    tmenu.Header = prevContent;
                Caller = null;
                CommandManager.InvalidateRequerySuggested();
            }
            else if (Caller == this)
            {
                // CancellationAction must be set before any running command is clicked again.
                CancellationAction();
            }
        }

        public virtual bool CanExecute(object param)
        {
            // Disconnected disables everything; otherwise only the running command stays enabled
            // so it can act as cancel.
            var result = Connected;
            if (result)
            {
                if (Caller == null && CommsAvailable == true)
                    result = true;
                else if (Caller != null && this == Caller)
                    result = true;
                else
                    result = false;
            }

            return result;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }
}
