using System.Xml.Serialization;

namespace DeviceCommunication.DeviceDescription.Entities
{
        /// <summary>
    /// Represents settiong range
    /// </summary>
    [XmlType(Namespace = "DeviceCommunication.DeviceDescription.Entities")]
    public class DeviceSettingRange
    {
        /// <summary>
        /// Gets or sets the maximum value.
        /// </summary>
        public double MaxValue { get; set; }

        /// <summary>
        /// Gets or sets the minimum value.
        /// </summary>
        public double MinValue { get; set; }

        public DeviceSettingRange DefaultRange { get; set; }

        /// <summary>
        /// The nested DefaultRange is copied in depth, so changing the clone leaves the original's
        /// bounds unchanged.
        /// </summary>
        public DeviceSettingRange Clone()
        {
            return new DeviceSettingRange
            {
                MaxValue = MaxValue,
                MinValue = MinValue,
                DefaultRange = DefaultRange != null ? DefaultRange.Clone() : null
            };
        }
    }
}
