using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace DeviceCommunication.DeviceDescription.Entities
{
    /// <summary>
    /// Represents device setting
    /// </summary>
    public class DeviceSetting
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceSetting"/> class.
        /// </summary>
        public DeviceSetting()
        {
            DeviceCommunicationSettings = new List<DeviceCommunication>();
        }

        #region Public Properties

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the unit ID.
        /// </summary>
        internal string UnitID { get; set; }

        /// <summary>
        /// Gets or sets the enum name ID.
        /// </summary>
        internal string EnumNameID { get; set; }

        /// <summary>
        /// 设备当前值.
        /// </summary>
        public string DeviceValue { get; set; }

        /// <summary>
        /// 设置值.
        /// </summary>
        public string SettingValue { get; set; }

        /// <summary>
        /// Gets or sets the default value.
        /// </summary>
        public string DefaultValue { get; set; }

        /// <summary>
        /// Gets or sets the maximum value.
        /// </summary>
        public string MaxValue { get; set; }

        /// <summary>
        /// Gets or sets the minimum value.
        /// </summary>
        public string MinValue { get; set; }

        /// <summary>
        /// Gets or sets the HMI name.
        /// </summary>
        public string HMIName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is enumarated.
        /// </summary>
        ///
        /// <value><c>true</c> if this instance is enumarated; otherwise, <c>false</c>.</value>
        public bool IsEnumarated { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is communicable.
        /// </summary>
        /// <value><c>true</c> if this instance is communicable; otherwise, <c>false</c>.</value>
        public bool IsCommunicable { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is basic setting.
        /// </summary>
        /// <value><c>true</c> if this instance is basic setting; otherwise, <c>false</c>.</value>
        public bool IsBasicSetting { get; set; }

        /// <summary>
        /// Gets or sets the device setting enumaration.
        /// </summary>
        public DeviceSettingEnumaration DeviceSettingEnumaration { get; set; }

        /// <summary>
        /// Gets or sets the device setting range.
        /// </summary>
        public DeviceSettingRange DeviceSettingRange { get; set; }

        /// <summary>
        /// Gets or sets the device communication settings.
        /// </summary>
        public List<DeviceCommunication> DeviceCommunicationSettings { get; set; }

        /// <summary>
        /// Gets or sets the unit.
        /// </summary>
        public Unit Unit { get; set; }

        /// <summary>
        /// 全局枚举名.
        /// </summary>
        public string SettingEnumName { get; set; }

        #endregion Public Properties

        #region Internal/Protected Methods

        /// <summary>
        /// Reads the XML.
        /// </summary>
        /// <param name="element">The element.</param>
        internal void ReadXml(XElement element)
        {
            if (element.Attribute("NameID") != null)
            {
                this.ID = element.Attribute("NameID").Value;
            }

            if (element.Attribute("HMIName") != null)
            {
                // HMIName fills both HMIName and Name, so the display name follows the HMI label.
                this.HMIName = this.Name = element.Attribute("HMIName").Value;
            }

            if (element.Attribute("Description") != null)
            {
                this.Description = element.Attribute("Description").Value;
            }

            if (element.Attribute("DefaultValue") != null)
            {
                this.DefaultValue = element.Attribute("DefaultValue").Value;
            }

            if (element.Attribute("IsCommunicable") != null)
            {
                // bool.Parse accepts only "true" or "false" in any letter case, with surrounding
                // whitespace allowed; any other text throws.
                this.IsCommunicable = bool.Parse(element.Attribute("IsCommunicable").Value.ToString(CultureInfo.InvariantCulture));
            }

            if (element.Attribute("IsBasicSetting") != null)
            {
                this.IsBasicSetting = bool.Parse(element.Attribute("IsBasicSetting").Value.ToString(CultureInfo.InvariantCulture));
            }

            if (element.Attribute("SettingEnumName") != null)
            {
                this.SettingEnumName = element.Attribute("SettingEnumName").Value;
            }

            if (element.Attribute("EnumNameID") != null)
            {
                this.EnumNameID = element.Attribute("EnumNameID").Value;
                // The global enum with this ID must exist, because its values become the allowed
                // list.
                if (this.EnumNameID != "NA" && !string.IsNullOrEmpty(this.EnumNameID))
                {
                    DeviceEnum deviceEnum = DeviceCore.Instance.Enums.FirstOrDefault(x => x.ID == this.EnumNameID);
                    this.DeviceSettingEnumaration = new DeviceSettingEnumaration();
                    this.DeviceSettingEnumaration.AllowedValues.AddRange(deviceEnum.EnumValues);
                    this.IsEnumarated = true;
                }
            }

            // A new range object is created on every read. A bound that is absent or "NA" stays at
            // 0.
            this.DeviceSettingRange = new DeviceSettingRange();
            if (element.Attribute("MaxValue") != null)
            {
                this.MaxValue = element.Attribute("MaxValue").Value;
            }

            if (element.Attribute("MinValue") != null)
            {
                this.MinValue = element.Attribute("MinValue").Value;
            }

            // MinValue and MaxValue keep the value already copied from the base setting unless the
            // element overrides it. Both are parsed with the invariant culture, so "12.5" reads as
            // 12.5 whatever the machine's locale.
            if (this.MinValue != "NA" && !string.IsNullOrEmpty(this.MinValue))
            {
                this.DeviceSettingRange.MinValue = double.Parse(this.MinValue, CultureInfo.InvariantCulture);
            }

            if (this.MaxValue != "NA" && !string.IsNullOrEmpty(this.MaxValue))
            {
                this.DeviceSettingRange.MaxValue = double.Parse(this.MaxValue, CultureInfo.InvariantCulture);
            }

            if (element.Attribute("UnitID") != null)
            {
                this.UnitID = element.Attribute("UnitID").Value;
                // If no unit has this ID, Unit becomes null.
                this.Unit = DeviceCore.Instance.Units.FirstOrDefault(x => x.ID == this.UnitID);
            }

            if (element.HasElements)
            {
                IEnumerable<XElement> communicationElements = element.Descendants("Communication");
                foreach (XElement communicationElement in communicationElements)
                {
                    DeviceCommunication DeviceCommunicationSetting = new DeviceCommunication();
                    DeviceCommunicationSetting.ReadXml(communicationElement);
                    // Only the first Communication element of each category is kept; later ones
                    // with the same category are ignored.
                    if (this.DeviceCommunicationSettings.FirstOrDefault(x => x.Category == DeviceCommunicationSetting.Category) == null)
                    {
                        this.DeviceCommunicationSettings.Add(DeviceCommunicationSetting);
                    }
                }
            }
        }

        #endregion Internal/Protected Methods
    }
}
