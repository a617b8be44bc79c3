/*
 * Reads or writes one parameter point through static delegates shared by every instance, choosing
 * read or write by a flag fixed at construction. It claims the shared Caller slot, swaps a Button
 * or MenuItem caption to the cancel text, and awaits the delegate. It then restores the caption
 * and releases Caller; a click while it runs invokes the shared cancellation action.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;

namespace MultihopConfigurationTool
{
    public class AsyncReadWriteMHIOPointCommand : AsyncCommand
    {
        public IMultihopParameters PointToReadorWrite { get; private set; }
        /// <summary>
        /// Both delegates must be assigned before any instance executes, because Execute calls them
        /// directly.
        /// </summary>
        public static Func<IMultihopParameters, Task> MHReadDelegate { get; set; }
        public static Func<IMultihopParameters, Task> MHWriteDelegate { get; set; }
        private bool ReadCommand { get; set; }

        public AsyncReadWriteMHIOPointCommand(IMultihopParameters point, bool read) : base(null)
        {
            PointToReadorWrite = point;
            ReadCommand = read;
        }

        public override async void Execute(object param)
        {
            if (Caller == null)
            {
                Caller = this;
                CommandManager.InvalidateRequerySuggested();
                Button tcast = null;
                MenuItem titem = null;
                // The caption is kept in a local rather than the shared static, so the value to
                // restore stays with this call.
                string prevContent = string.Empty;
                if (param != null && param is Button)
                {
                    tcast = param as Button;
                    prevContent = tcast.Content.ToString();
                    tcast.Content = MultihopConfigurationTool.ViewModels.BaseVM.CancelVerbiage;
                }
                else if (param is MenuItem)
                {
                    titem = param as MenuItem;
                    prevContent = titem.Header.ToString();
                    titem.Header = MultihopConfigurationTool.ViewModels.BaseVM.CancelVerbiage;
                }
                if (ReadCommand)
                    await MHReadDelegate(PointToReadorWrite);
                else
                    await MHWriteDelegate(PointToReadorWrite);
                if(tcast != null)
                    tcast.Content = prevContent;
                else if (titem != null)
                    titem.Header = prevContent;
                Caller = null;
                CommandManager.InvalidateRequerySuggested();
            }
            else if(Caller == this)
            {
                CancellationAction();
            }
        }
    }
}
