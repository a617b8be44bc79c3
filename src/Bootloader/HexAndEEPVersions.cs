using System.ComponentModel;

namespace Bootloader
{
    /// <summary>
    /// The part number and version of the firmware and of the EEPROM image on the device.
    /// </summary>
    public class HexAndEEPVersions : INotifyPropertyChanged
    {
        private string _deviceHexPNAndVersion;
        private string _deviceEEPROMPNAndVersion;

        public string DeviceHexPNAndVersion
        {
            get { return _deviceHexPNAndVersion; }
            set { _deviceHexPNAndVersion = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DeviceHexPNAndVersion))); }
        }

        public string DeviceEEPROMPNAndVersion
        {
            get { return _deviceEEPROMPNAndVersion; }
            set { _deviceEEPROMPNAndVersion = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DeviceEEPROMPNAndVersion))); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
