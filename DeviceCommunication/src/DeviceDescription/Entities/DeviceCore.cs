/*
 * Loads the shared part of the device descriptions from one XML element into lists of units,
 * enums, options, settings, functions and product ranges. ReadXml first publishes the core through
 * the static Instance and then fills the lists section by section. DeviceDescriptionProvider loads
 * the core file into a new DeviceCore when Instance is null, then finds product ranges through
 * Instance.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace DeviceCommunication.DeviceDescription.Entities
{
    /// <summary>
    /// The shared part of the device descriptions: product ranges, options, settings, functions,
    /// enums and units. Instance is the one that was loaded last; the range descriptions read
    /// their references through it.
    /// </summary>
    public class DeviceCore
    {
        /// <summary>
        /// All lists start empty and ReadXml only appends, so a section missing from the file
        /// leaves its list empty rather than null.
        /// </summary>
        public DeviceCore()
        {
            DeviceProductRanges = new List<ProductRange>();
            DeviceOptions = new List<DeviceOption>();
            DeviceSettings = new List<DeviceSettingBase>();
            DeviceFuntions = new List<DeviceFunctionBase>();
            Enums = new List<DeviceEnum>();
            Units = new List<Unit>();
        }

        /// <summary>
        /// Assigned at the start of ReadXml, before any section is read, so code called from the
        /// readers below that goes through Instance finds this core with the sections already read.
        /// </summary>
        public static DeviceCore Instance { get; set; }

        public List<ProductRange> DeviceProductRanges { get; set; }

        public List<DeviceOption> DeviceOptions { get; set; }

        public List<DeviceSettingBase> DeviceSettings { get; set; }

        public List<DeviceFunctionBase> DeviceFuntions { get; set; }

        public List<DeviceEnum> Enums { get; set; }

        public List<Unit> Units { get; set; }

        /// <summary>
        /// Units and enums are read before the settings that refer to them.
        /// </summary>
        internal void ReadXml(XElement element)
        {
            Instance = this;
            // Elements("Units").Elements("Unit") takes the Unit children of every Units element,
            // so a file with no Units section simply adds no units.
            foreach (XElement unitElement in element.Elements("Units").Elements("Unit"))
            {
                Unit unit = new Unit();
                unit.ReadXml(unitElement);
                Units.Add(unit);
            }

            foreach (XElement enumElement in element.Elements("Enums").Elements("Enum"))
            {
                DeviceEnum deviceEnum = new DeviceEnum();
                deviceEnum.ReadXml(enumElement);
                Enums.Add(deviceEnum);
            }

            foreach (XElement optionElement in element.Elements("Options").Elements("Option"))
            {
                DeviceOption option = new DeviceOption();
                option.ReadXml(optionElement);
                DeviceOptions.Add(option);
            }

            foreach (XElement settingElement in element.Elements("Settings").Elements("Setting"))
            {
                DeviceSettingBase setting = new DeviceSettingBase();
                setting.ReadXml(settingElement);
                DeviceSettings.Add(setting);
            }

            foreach (XElement functionElement in element.Elements("Functions").Elements("Function"))
            {
                DeviceFunctionBase function = new DeviceFunctionBase();
                function.ReadXml(functionElement);
                DeviceFuntions.Add(function);
            }

            // Product ranges come last; DeviceDescriptionProvider matches their IDs against
            // ProductRangeName names and loads each range's own file through DeviceFileName.
            foreach (XElement rangeElement in element.Elements("ProductRanges").Elements("ProductRange"))
            {
                ProductRange productRange = new ProductRange();
                productRange.ReadXml(rangeElement);
                DeviceProductRanges.Add(productRange);
            }
        }
    }
}
