using System;

namespace MultihopConfigurationTool
{
    /// <summary>
    /// The switch power supplies a point uses, one flag each.
    /// </summary>
    [Flags]
    public enum SwitchPowerEnable : ushort
    {
        None = 0x0000,
        SP1 = 0x0001,
        SP2 = 0x0002,
        SP3 = 0x0004,
        SP4 = 0x0008,
    }
}
