using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MultihopConfigurationTool
{
    /// <summary>
    /// Starts polling synchronously and then hands the shared Caller slot to its paired
    /// StopPollingCommand. While polling runs, only that stop command passes the base CanExecute
    /// check, and every other AsyncCommand stays disabled.
    /// </summary>
    public class StartPollingCommand : AsyncCommand
    {
        protected Action StartPollingAction { get; set; }
        protected StopPollingCommand StopPollingCommand { get; set; }

        public StartPollingCommand(Action startPolling, StopPollingCommand stopPollingCommand) : base(null)
        {
            StartPollingAction = startPolling;
            StopPollingCommand = stopPollingCommand;
        }

        public override void Execute(object param)
        {
            if (Caller == null)
            {
                Caller = this;
                CommandManager.InvalidateRequerySuggested();
                Button tcast = null;
                if (param != null && param is Button)
                {
                    tcast = param as Button;
                    prevContent = tcast.Content.ToString();
                    tcast.Content = MultihopConfigurationTool.ViewModels.BaseVM.CancelVerbiage;
                }
                try
                {
                    StartPollingAction();
                    // Set only after StartPollingAction returns; if the action throws, Caller goes
                    // back to null instead, so other commands become available again.
                    Caller = StopPollingCommand;
                }
                catch (Exception ex)
                {
                    Caller = null;
                    MessageBox.Show(ex.Message);
                }
                // The cancel caption shows only while StartPollingAction runs, because the action
                // is not awaited.
                if (tcast != null)
                    tcast.Content = prevContent;
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }
}
