/*
 * Runs its delegate like the base AsyncCommand and then calls RefreshAction, but only when the
 * delegate finishes without throwing. An exception from either call is shown in a message box, and
 * the caption and Caller are then restored as they are after a successful run.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MultihopConfigurationTool
{
    public class RefreshCommand : AsyncCommand
    {
        /// <summary>
        /// Must be assigned before a run completes, because it is called right after the delegate.
        /// </summary>
        public Action RefreshAction { get; set; }

        public RefreshCommand(Func<Task> executDelegate) : base(executDelegate) { }

        public override async void Execute(object param)
        {
            if (Caller == null)
            {
                Button tcast = null;
                Caller = this;
                CommandManager.InvalidateRequerySuggested();
                if (param != null)
                {
                    tcast = param as Button;
                    prevContent = tcast.Content.ToString();
                    tcast.Content = MultihopConfigurationTool.ViewModels.BaseVM.CancelVerbiage;
                }
                try
                {
                    await _Delegate();
                    RefreshAction();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
                if (tcast != null)
                    tcast.Content = prevContent;
                // Caller is released only after RefreshAction returns, so other commands stay
                // disabled during the refresh as well.
                Caller = null;
                CommandManager.InvalidateRequerySuggested();
            }
            else if (Caller == this)
            {
                CancellationAction();
            }
        }
    }
}
