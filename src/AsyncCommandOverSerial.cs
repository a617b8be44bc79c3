/*
 * Runs a task-returning delegate as the only active command, like its base, but also needs the
 * serial link flag and an optional caller-supplied predicate before it can run. While the delegate
 * runs, a clicked Button shows the cancel text if the command is cancellable, or "Working" if not,
 * and its caption is restored afterwards.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MultihopConfigurationTool
{
    public class AsyncCommandOverSerial : AsyncCommand
    {
        public static bool SerialConnection { get; set; }

        public AsyncCommandOverSerial(Func<Task> executDelegate, bool canCancel = false, Func<bool> canExecute = null) 
            : base(executDelegate)
        {
            CanCancel = canCancel;
            ExtraCheck = canExecute;
        }

        private bool CanCancel { get; set; }

        private Func<bool> ExtraCheck { get; set; }

        public override async void Execute(object param)
        {
            if (Caller == null)
            {
                Caller = this;
                Button tcast = null;
                CommandManager.InvalidateRequerySuggested();
                // Only a Button caption is swapped here; a MenuItem parameter is left unchanged.
                if (param != null && param is Button)
                {
                    if (CanCancel)
                    {
                        tcast = param as Button;
                        prevContent = tcast.Content.ToString();
                        tcast.Content = MultihopConfigurationTool.ViewModels.BaseVM.CancelVerbiage;
                    }
                    else
                    {
                        tcast = param as Button;
                        prevContent = tcast.Content.ToString();
                        tcast.Content = "Working";
                    }
                }
                await _Delegate();
                if (tcast != null)
                    tcast.Content = prevContent;
                Caller = null;
                CommandManager.InvalidateRequerySuggested();
            }
            else if (Caller == this && CanCancel)
            {
                // Reached on the running command only when CanCancel is true, so a command that is
                // not cancellable ignores further clicks.
                CancellationAction();
            }
        }

        public override bool CanExecute(object param)
        {
            // Both the connection flag and the serial flag must be set, or the command is disabled
            // whatever the state of Caller.
            var result = Connected && SerialConnection;
            if (result)
            {
                if (Caller == null && CommsAvailable == true)
                    result = true;
                else if (Caller != null && this == Caller)
                    result = true;
                else
                    result = false;
            }

            // The predicate is called only after the shared checks pass, so it is not called while
            // another command owns Caller.
            if (result && ExtraCheck != null)
            {
                result = result && ExtraCheck();
            }

            return result;
        }
    }
}
