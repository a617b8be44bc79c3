using System;

namespace MultihopConfigurationTool
{
    /// <summary>
    /// Adds a caller-supplied predicate to the comms and file-load checks. The base checks are
    /// evaluated first, and the predicate is still called on every query, even when those checks
    /// already fail.
    /// </summary>
    public class TripleBlockedCommand : CommsAndLoadBlockedCommand
    {
        private Func<bool> _ExtraCheck;
        public TripleBlockedCommand(Func<bool> extraCheck, Action<object> executeDelegate) : base(executeDelegate)
        {
            _ExtraCheck = extraCheck;
        }

        public override bool CanExecute(object param)
        {
            bool canExecute = base.CanExecute(param);
            return (_ExtraCheck() && canExecute);
        }
    }
}
