/*
 * Adds a shared DXM connection flag, false until it is set, that must hold along with the base
 * AsyncCommand rules before the command can run.
 */
using System;
using System.Threading.Tasks;

namespace MultihopConfigurationTool
{
    public class DXMISMCommand : AsyncCommand
    {
        static DXMISMCommand() { IsConnectedOnDXM = false; }

        public static bool IsConnectedOnDXM { get; set; }

        public DXMISMCommand(Func<Task> executDelegate) : base(executDelegate) { }

        public override bool CanExecute(object param)
        {
            return IsConnectedOnDXM && base.CanExecute(param);
        }
    }
}
