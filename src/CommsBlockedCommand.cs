/*
 * Runs a synchronous delegate whose availability depends only on the shared static comms-in-use
 * flag, not on the parameter.
 */
using System;

namespace MultihopConfigurationTool
{
    public class CommsBlockedCommand : SimpleDelegateCommand
    {
        public static bool CommsInUse { get; set; }

        public CommsBlockedCommand(Action<object> executDelegate) : base(executDelegate) { }

        public override bool CanExecute(object param)
        {
            return !CommsInUse;
        }
    }
}
