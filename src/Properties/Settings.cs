/*
 * Keeps the last connection's parameters between runs as user-scoped .NET settings. Each property
 * reads and writes the base class's store under a key equal to its own name. Each starts from the
 * string in its DefaultSettingValue, converted to the property's type, and values reach disk only
 * when Save() is called on Default.
 */
using System.Configuration;

namespace MultihopConfigurationTool.Properties
{
    /// <summary>
    /// The user-scoped settings: the last connection that worked, loaded at the start and kept by Save().
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the single instance so that reads and writes from different threads
        /// go through a lock, and every caller shares that instance through Default.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// The indexer key has to match the property name exactly, because the base class looks the
        /// setting up by that name and throws for a name it does not know.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("Serial")]
        public string LastConnection
        {
            get { return (string)this["LastConnection"]; }
            set { this["LastConnection"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastCommPort
        {
            get { return (string)this["LastCommPort"]; }
            set { this["LastCommPort"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastIPAddress
        {
            get { return (string)this["LastIPAddress"]; }
            set { this["LastIPAddress"] = value; }
        }

        /// <summary>
        /// Numbers here default to 0 and strings to empty, so a first run reads no port, address or
        /// baud rate rather than usable values.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int LastPort
        {
            get { return (int)this["LastPort"]; }
            set { this["LastPort"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int LastGatewayModbusID
        {
            get { return (int)this["LastGatewayModbusID"]; }
            set { this["LastGatewayModbusID"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int LastBaudRate
        {
            get { return (int)this["LastBaudRate"]; }
            set { this["LastBaudRate"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastParity
        {
            get { return (string)this["LastParity"]; }
            set { this["LastParity"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int LastLineSilence
        {
            get { return (int)this["LastLineSilence"]; }
            set { this["LastLineSilence"] = value; }
        }

        /// <summary>
        /// The strings "False" here and in LastUseEchoCancellation are parsed to bool; the getters'
        /// casts unbox, so each stored value must keep the property's exact type.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool LastAddressIsMH
        {
            get { return (bool)this["LastAddressIsMH"]; }
            set { this["LastAddressIsMH"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int LastTimeout
        {
            get { return (int)this["LastTimeout"]; }
            set { this["LastTimeout"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int LastRetries
        {
            get { return (int)this["LastRetries"]; }
            set { this["LastRetries"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int LastMasterPingAddress
        {
            get { return (int)this["LastMasterPingAddress"]; }
            set { this["LastMasterPingAddress"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool LastUseEchoCancellation
        {
            get { return (bool)this["LastUseEchoCancellation"]; }
            set { this["LastUseEchoCancellation"] = value; }
        }
    }
}
