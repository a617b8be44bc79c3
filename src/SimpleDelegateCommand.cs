/*
 * Wraps an action that takes the command parameter as a WPF command that is always enabled by
 * default. Derived classes override CanExecute to block it. CanExecuteChanged is routed to
 * CommandManager.RequerySuggested, so WPF re-evaluates availability whenever it requeries.
 */
using System;
using System.Windows.Input;

namespace MultihopConfigurationTool
{
    public class SimpleDelegateCommand : ICommand
    {
        private Action<object> _Delegate;

        public SimpleDelegateCommand(Action<object> executDelegate)
        {
            _Delegate = executDelegate;
        }

        public void Execute(object param)
        {
            _Delegate(param);
        }

        public virtual bool CanExecute(object param)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }
}
