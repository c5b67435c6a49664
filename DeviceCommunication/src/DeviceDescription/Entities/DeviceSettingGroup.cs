using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace DeviceCommunication.DeviceDescription.Entities
{
    /// <summary>
    /// Represents device setting group
    /// </summary>
    public class DeviceSettingGroup
    {
        private XElement ParentElemet;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceSettingGroup"/> class.
        /// </summary>
        /// <param name="parentElemet">The parent elemet.</param>
        public DeviceSettingGroup(XElement parentElemet)
            : this()
        {
            // This is the model element, kept so that functions can look up Enum overrides
            // declared for this model.
            this.ParentElemet = parentElemet;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceSettingGroup"/> class.
        /// </summary>
        public DeviceSettingGroup()
        {
            this.DeviceSettings = new List<DeviceSetting>();
            this.DeviceFunctions = new List<DeviceFunction>();
        }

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
        /// Gets or sets the device settings.
        /// </summary>
        public List<DeviceSetting> DeviceSettings { get; set; }

        /// <summary>
        /// Gets or sets the device functions.
        /// </summary>
        public List<DeviceFunction> DeviceFunctions { get; set; }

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
                // Only direct Setting and Function children are read, unlike the model's
                // Descendants search.
                IEnumerable<XElement> settingElements = element.Elements("Setting");
                foreach (XElement settingElement in settingElements)
                {
                    if (settingElement.Attribute("NameID") != null)
                    {
                        string settingNameId = settingElement.Attribute("NameID").Value;

                        // Each ID must exist in the global settings held by DeviceCore; that
                        // definition is copied first, and the attributes on this element are then
                        // read over the copy.
                        DeviceSettingBase setting = DeviceCore.Instance.DeviceSettings.FirstOrDefault(x => x.ID == settingNameId);
                        DeviceSetting deviceSettingRef = setting.ToDeviceSetting();
                        deviceSettingRef.ReadXml(settingElement);
                        this.DeviceSettings.Add(deviceSettingRef);
                    }
                }

                IEnumerable<XElement> funcElements = element.Elements("Function");
                foreach (XElement funcElement in funcElements)
                {
                    if (funcElement.Attribute("NameID") != null)
                    {
                        string fucntionNameId = funcElement.Attribute("NameID").Value;
                        DeviceFunctionBase functionBase = DeviceCore.Instance.DeviceFuntions.FirstOrDefault(x => x.ID == fucntionNameId);
                        DeviceFunction function = functionBase.ToDeviceFunction();
                        // This must be set before ReadXml, which searches this element for Enum
                        // overrides.
                        function.ModelElement = this.ParentElemet;
                        function.ReadXml(funcElement);
                        this.DeviceFunctions.Add(function);
                    }
                }
            }
        }
    }
}
