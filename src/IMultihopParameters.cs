using System.Collections.Generic;

namespace MultihopConfigurationTool
{
    /// <summary>
    /// A part of a radio's configuration held in holding registers: the registers to read, the
    /// values read back into it, and the values to write.
    /// </summary>
    public interface IMultihopParameters
    {
        List<ushort> RegistersToRead();
        void SetConfigurationData(Dictionary<ushort, ushort?> configData);
        Dictionary<ushort, ushort> GetConfigurationData();
    }
}
