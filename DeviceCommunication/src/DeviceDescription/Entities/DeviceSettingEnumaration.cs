using System.Collections.Generic;

namespace DeviceCommunication.DeviceDescription.Entities
{
        /// <summary>
    /// Represents settiong enum
    /// </summary>
    public class DeviceSettingEnumaration
    {
        public DeviceSettingEnumaration()
        {
            AllowedValues = new List<DeviceEnumValue>();
        }

        /// <summary>
        /// Gets or sets the allowed values.
        /// </summary>
        public List<DeviceEnumValue> AllowedValues { get; private set; }

        /// <summary>
        /// Gets or sets the default value.
        /// </summary>
        public DeviceEnumValue DefaultValue { get; set; }

        /// <summary>
        /// This is a shallow copy: it gets its own list, but the enum value objects and the default
        /// value are shared with the original.
        /// </summary>
        public DeviceSettingEnumaration Clone()
        {
            var clone = new DeviceSettingEnumaration();
            clone.DefaultValue = DefaultValue;
            clone.AllowedValues.AddRange(AllowedValues);
            return clone;
        }
    }
}
