using System;

namespace MultihopConfigurationTool
{
    /// <summary>
    /// The inputs read together with a switch-powered input, one bit each: input 1 is bit 0 (the
    /// low byte of ExtendedInRead's bit field) and input 16 is bit 15.
    /// </summary>
    [Flags]
    public enum ExtendedInputRead : ushort
    {
        None = 0x0000,
        Input1 = 0x0001,
        Input2 = 0x0002,
        Input3 = 0x0004,
        Input4 = 0x0008,
        Input5 = 0x0010,
        Input6 = 0x0020,
        Input7 = 0x0040,
        Input8 = 0x0080,
        Input9 = 0x0100,
        Input10 = 0x0200,
        Input11 = 0x0400,
        Input12 = 0x0800,
        Input13 = 0x1000,
        Input14 = 0x2000,
        Input15 = 0x4000,
        Input16 = 0x8000,
    }
}
