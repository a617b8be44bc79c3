namespace Bootloader
{
    /// <summary>
    /// The part number and version of the firmware and of the EEPROM image on the device.
    /// </summary>
    public class HexAndEEPVersions
    {
        public string DeviceHexPNAndVersion { get; set; }
        public string DeviceEEPROMPNAndVersion { get; set; }
    }
}
