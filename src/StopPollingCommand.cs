using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MultihopConfigurationTool
{
    /// <summary>
    /// Stops polling and releases the shared Caller slot, but acts only after StartPollingCommand
    /// has handed Caller to this instance; in any other state Execute does nothing.
    /// </summary>
    public class StopPollingCommand : AsyncCommand
    {
        protected Action StopPolling { get; set; }

        public StopPollingCommand(Action stopPolling) : base(null)
        {
            StopPolling = stopPolling;
        }

        public override void Execute(object param)
        {
            if (Caller == this)
            {
                CommandManager.InvalidateRequerySuggested();
                Button tcast = null;
                if (param != null && param is Button)
                {
                    tcast = param as Button;
                    prevContent = tcast.Content.ToString();
                    tcast.Content = MultihopConfigurationTool.ViewModels.BaseVM.CancelVerbiage;
                }
                StopPolling();
                if (tcast != null)
                    tcast.Content = prevContent;
                // Caller is cleared only after StopPolling returns, so other commands stay
                // disabled until the stop completes.
                Caller = null;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Releases Caller without calling StopPolling, which re-enables other commands; it does
        /// nothing unless this instance owns Caller.
        /// </summary>
        public void ClearPolling()
        {
            if (Caller == this)
            {
                Caller = null;
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }
}
