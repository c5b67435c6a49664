/*
 * Builds a device function from an XML element by copying its NameID, Name and Description
 * attributes. For each child Setting element, it turns the shared DeviceCore setting with the same
 * NameID into a DeviceSetting and lets that setting read the element. Allowed enum values are then
 * replaced by those of a matching Enum element found under ModelElement. ModelElement must be set
 * before ReadXml runs when a setting names an enum; DeviceSettingGroup assigns it the model
 * element it was built with.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace DeviceCommunication.DeviceDescription.Entities
{
    /// <summary>
    /// Represents device function
    /// </summary>
    public class DeviceFunction
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceFunction"/> class.
        /// </summary>
        public DeviceFunction()
        {
            // Starts empty so ReadXml can append to it; a function with no Setting children keeps
            // an empty list, not null.
            DeviceSettings = new List<DeviceSetting>();
        }

        /// <summary>
        /// Gets or sets the Id.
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
        /// Gets or sets the device settings.
        /// </summary>
        public List<DeviceSetting> DeviceSettings { get; set; }

        /// <summary>
        /// Gets or sets the model element.
        /// </summary>
        public XElement ModelElement { get; set; }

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

            if (element.Attribute("Name") != null)
            {
                this.Name = this.Name = element.Attribute("Name").Value;
            }

            if (element.Attribute("Description") != null)
            {
                this.Description = element.Attribute("Description").Value;
            }

            if (element.HasElements)
            {
                // Only direct Setting children are read, not deeper descendants, and they are
                // added in document order.
                IEnumerable<XElement> functionSettingElements = element.Elements("Setting");
                foreach (XElement funcSettingElement in functionSettingElements)
                {
                    // A Setting element without a NameID is skipped and adds nothing to the list.
                    if (funcSettingElement.Attribute("NameID") != null)
                    {
                        string nameId = funcSettingElement.Attribute("NameID").Value;
                        DeviceSettingBase settingBase = DeviceCore.Instance.DeviceSettings.FirstOrDefault(x => x.ID == nameId);
                        // The DeviceCore definition is the template, and setting.ReadXml then
                        // fills the result from this element's attributes.
                        DeviceSetting setting = settingBase.ToDeviceSetting();
                        setting.ReadXml(funcSettingElement);
                        // Both "NA" and empty mean no enum. Otherwise setting.ReadXml has already
                        // filled DeviceSettingEnumaration from DeviceCore's global enums, so the
                        // model-level values below override those.
                        if (setting.EnumNameID != "NA" && !string.IsNullOrEmpty(setting.EnumNameID))
                        {
                            // Searches every Enum element at any depth under the model element and
                            // takes the first whose EnumNameID matches.
                            XElement xenum = ModelElement.Descendants("Enum").FirstOrDefault(x => x.Attribute("EnumNameID").Value == setting.EnumNameID);
                            if (xenum != null)
                            {
                                var deviceEnum = new DeviceEnum();
                                deviceEnum.ReadXml(xenum);
                                if (setting.DeviceSettingEnumaration != null)
                                {
                                    // Clearing first makes the model's values replace the global
                                    // ones rather than follow them; global A,B with model A,C
                                    // gives A,C, not A,B,A,C.
                                    setting.DeviceSettingEnumaration.AllowedValues.Clear();
                                    setting.DeviceSettingEnumaration.AllowedValues.AddRange(deviceEnum.EnumValues);
                                }
                            }
                        }
                        // The setting is added whether or not a model-level Enum was found.
                        DeviceSettings.Add(setting);
                        
                    }
                }
            }
        }
    }
}
