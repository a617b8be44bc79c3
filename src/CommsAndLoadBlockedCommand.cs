/*
 * Disables its delegate while a file load is underway, in addition to the comms-in-use block from
 * its base class.
 */
using System;

namespace MultihopConfigurationTool
{
    public class CommsAndLoadBlockedCommand : CommsBlockedCommand
    {
        public static bool FileLoadUnderway { get; set; }

        public CommsAndLoadBlockedCommand(Action<object> toExecute) : base(toExecute) { }

        public override bool CanExecute(object param)
        {
            return !FileLoadUnderway && base.CanExecute(param);
        }
    }
}
