/*
 * Keeps per-user settings in the .NET settings store: each property reads and writes one entry
 * through the base indexer under its own name, and the DefaultSettingValue text is used until the
 * user has a saved value.
 */
using System.Configuration;

namespace DCRegen.Properties
{
    /// <summary>
    /// The user's settings, kept between runs: the application type, the last connection and the
    /// data-log folder. The defaults let a first start connect to a unit on this machine.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized returns a synchronized wrapper around the new instance, and Default hands
        /// out only this one object, so all callers share the same values.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// User-scoped entries are stored per user and may be changed and saved at run time, unlike
        /// application-scoped ones.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("All")]
        public string ApplicationType
        {
            get { return (string)this["ApplicationType"]; }
            set { this["ApplicationType"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("TcpIpConnectionSettings")]
        public string ConnectionType
        {
            get { return (string)this["ConnectionType"]; }
            set { this["ConnectionType"] = value; }
        }

        /// <summary>
        /// BaudRate, BoardID and LanPortNo are kept as text, so a caller that needs a number must
        /// parse it.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("9600")]
        public string BaudRate
        {
            get { return (string)this["BaudRate"]; }
            set { this["BaudRate"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("127.0.0.1")]
        public string Address
        {
            get { return (string)this["Address"]; }
            set { this["Address"] = value; }
        }

        /// <summary>
        /// The provider converts the default text "1" to int from the property type; the indexer
        /// returns object, hence the cast in the getter.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public int ChassisNumber
        {
            get { return (int)this["ChassisNumber"]; }
            set { this["ChassisNumber"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public string BoardID
        {
            get { return (string)this["BoardID"]; }
            set { this["BoardID"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("9221")]
        public string LanPortNo
        {
            get { return (string)this["LanPortNo"]; }
            set { this["LanPortNo"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string DataLogFolder
        {
            get { return (string)this["DataLogFolder"]; }
            set { this["DataLogFolder"] = value; }
        }
    }
}
