/*
 * Opens a TransactionWatcher window over a shared string collection, owned by the shared static
 * window. Each run closes any watcher this command opened before and shows a new one, so at most
 * one watcher from this command is open at a time. The command is available only when ClassOwner
 * is set and no close is in progress.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace MultihopConfigurationTool
{
    public class WatcherCommand : ICommand
    {
        public static Window ClassOwner { get; set; }
        public string WatcherTitle { get; set; }
        public bool SendOptionAvailable { get; protected set; }
        public AsyncCommand SendCommand { get; protected set; }
        public AsyncObservableCollection<string> TheSource { get; set; }

        protected TransactionWatcher _theWatcher { get; set; }

        protected bool _cleaningup { get; set; }

        public WatcherCommand(bool sendavailable, AsyncCommand sendcmd)
        {
            SendOptionAvailable = sendavailable;
            // The send command is kept only when sending is available; otherwise it is null even
            // if one was passed in.
            if (!SendOptionAvailable)
                SendCommand = null;
            else
                SendCommand = sendcmd;
        }

        public void Execute(object parameter)
        {
            // Set while the previous window closes, so that CanExecute reports false during the
            // close.
            _cleaningup = true;
            CommandManager.InvalidateRequerySuggested();
            if (_theWatcher != null)
                _theWatcher.Close();
            _cleaningup = false;
            _theWatcher = new TransactionWatcher()
            {
                Title = WatcherTitle,
                Owner = ClassOwner,
                TransactionBuffer = TheSource
            };
            _theWatcher.Show();
            CommandManager.InvalidateRequerySuggested();
        }

        public virtual bool CanExecute(object parameter)
        {
            return (!_cleaningup && ClassOwner != null);
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }
}
