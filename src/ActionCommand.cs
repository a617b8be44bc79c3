/*
 * Adapts a delegate to WPF's ICommand. The action takes either no argument or the command
 * parameter, and an optional predicate decides whether the command can run.
 */
using System;
using System.Windows.Input;

namespace MultihopConfigurationTool
{
    public class ActionCommand : ICommand
    {
        private readonly Action execute = null;
        private readonly Action<object> executeParam = null;
        private Func<object, bool> canExecuteParam = null;

        public ActionCommand(Action executeAction)
        {
            this.execute = executeAction;
            this.executeParam = null;
        }

        public ActionCommand(Action<object> executeAction)
        {
            this.executeParam = executeAction;
            this.execute = null;
        }

        public ActionCommand(Action<object> executeAction, Func<object, bool> canExecuteAction)
        {
            this.executeParam = executeAction;
            this.canExecuteParam = canExecuteAction;
            this.execute = null;
        }

        public event EventHandler CanExecuteChanged
        {
            // Forwarding to CommandManager.RequerySuggested lets WPF re-query CanExecute on its
            // own triggers, so the command never raises the event itself.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public virtual bool CanExecute(object parameter)
        {
            // With no predicate supplied, the command is always executable.
            return this.canExecuteParam == null || this.canExecuteParam(parameter);
        }

        public void Execute(object parameter)
        {
            // The parameterless action takes priority when it is set; otherwise the parameter is
            // passed to the other action.
            if (this.execute != null)
            {
                this.execute();
            }
            else
            {
                this.executeParam(parameter);
            }
        }
    }
}
