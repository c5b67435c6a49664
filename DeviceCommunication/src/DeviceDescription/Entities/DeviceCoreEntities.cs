/*
 * Entities of the core description file: models, options, enums with their values, units,
 * settings, functions and the SCPI commands of a setting. Most read their fields from XML
 * attributes with explicit string casts, so a missing attribute gives null rather than an error.
 * The Base classes are templates that hand out DeviceSetting and DeviceFunction copies for each
 * model.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace DeviceCommunication.DeviceDescription.Entities
{
    /// <summary>
    /// A model as the product range lists it: the names and numbers that PowerDevice copies onto
    /// its DeviceModel.
    /// </summary>
    public class DeviceModelBase
    {
        public string ID { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string SerialNo { get; set; }

        public string FirmwareRevision { get; set; }

        internal void ReadXml(XElement element)
        {
            // The key comes from the attribute NameID, not ID; any attribute left out of the file
            // stays null.
            ID = (string)element.Attribute("NameID");
            Name = (string)element.Attribute("Name");
            Description = (string)element.Attribute("Description");
            SerialNo = (string)element.Attribute("SerialNo");
            FirmwareRevision = (string)element.Attribute("FirmwareRevision");
        }
    }

    /// <summary>
    /// DeviceValue is the text that *OPT? holds when the option is fitted.
    /// </summary>
    public class DeviceOption
    {
        public string ID { get; set; }

        public string Name { get; set; }

        public string DeviceValue { get; set; }

        public bool IsAvailable { get; set; }

        internal void ReadXml(XElement element)
        {
            ID = (string)element.Attribute("NameID");
            Name = (string)element.Attribute("Name");
            DeviceValue = (string)element.Attribute("DeviceValue");
            // An option with no IsAvailable attribute counts as available; a value that is not
            // valid XML boolean text makes the (bool?) cast throw FormatException.
            IsAvailable = (bool?)element.Attribute("IsAvailable") ?? true;
        }
    }

    public class DeviceEnum
    {
        public DeviceEnum()
        {
            EnumValues = new List<DeviceEnumValue>();
        }

        public string ID { get; set; }

        public List<DeviceEnumValue> EnumValues { get; set; }

        internal void ReadXml(XElement element)
        {
            // An enum is keyed by EnumNameID, unlike the other entities, which use NameID.
            ID = (string)element.Attribute("EnumNameID");
            // Values are kept in file order, one per EnumValue child.
            foreach (XElement valueElement in element.Elements("EnumValue"))
            {
                EnumValues.Add(new DeviceEnumValue
                {
                    ID = (string)valueElement.Attribute("NameID"),
                    Name = (string)valueElement.Attribute("Name"),
                    DeviceValue = (string)valueElement.Attribute("DeviceValue")
                });
            }
        }
    }

    public class DeviceEnumValue
    {
        public string ID { get; set; }

        public string Name { get; set; }

        public string DeviceValue { get; set; }
    }

    public class Unit
    {
        public string ID { get; set; }

        public string Name { get; set; }

        internal void ReadXml(XElement element)
        {
            ID = (string)element.Attribute("NameID");
            Name = (string)element.Attribute("Name");
        }
    }

    public class DeviceTestStandardRevision
    {
        public string ID { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// A setting as the core file defines it; each model's groups and functions start from a copy.
    /// </summary>
    public class DeviceSettingBase : DeviceSetting
    {
        /// <summary>
        /// Builds a new DeviceSetting from this template's fields. The enumeration and the range
        /// are passed through Clone, and the null-conditional leaves either null when the template
        /// has none. The communication list is a new List holding the same DeviceCommunication
        /// objects, so adding or removing entries on the copy leaves the template's list unchanged,
        /// while changes to a shared entry show in both. Unit is the same object in both.
        /// </summary>
        public DeviceSetting ToDeviceSetting()
        {
            return new DeviceSetting
            {
                ID = ID,
                Name = Name,
                Description = Description,
                UnitID = UnitID,
                EnumNameID = EnumNameID,
                DefaultValue = DefaultValue,
                MaxValue = MaxValue,
                MinValue = MinValue,
                HMIName = HMIName,
                IsEnumarated = IsEnumarated,
                IsCommunicable = IsCommunicable,
                IsBasicSetting = IsBasicSetting,
                SettingEnumName = SettingEnumName,
                Unit = Unit,
                DeviceSettingEnumaration = DeviceSettingEnumaration?.Clone(),
                DeviceSettingRange = DeviceSettingRange?.Clone(),
                DeviceCommunicationSettings = new List<DeviceCommunication>(DeviceCommunicationSettings)
            };
        }
    }

    public class DeviceFunctionBase
    {
        public string ID { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Only ID, Name and Description are copied; every other member of DeviceFunction keeps its
        /// default.
        /// </summary>
        public DeviceFunction ToDeviceFunction()
        {
            return new DeviceFunction { ID = ID, Name = Name, Description = Description };
        }

        internal void ReadXml(XElement element)
        {
            ID = (string)element.Attribute("NameID");
            Name = (string)element.Attribute("Name");
            Description = (string)element.Attribute("Description");
        }
    }

    /// <summary>
    /// The SCPI commands of one setting for one category of use.
    /// </summary>
    public class DeviceCommunication
    {
        public string Category { get; set; }

        public bool CanbeReadFromDevice { get; set; }

        public string ScpiQueryCommand { get; set; }

        internal void ReadXml(XElement element)
        {
            Category = (string)element.Attribute("Category");
            // Unlike the option's IsAvailable, a missing CanbeReadFromDevice attribute means
            // false.
            CanbeReadFromDevice = (bool?)element.Attribute("CanbeReadFromDevice") ?? false;
            ScpiQueryCommand = (string)element.Attribute("ScpiQueryCommand");
        }
    }
}
