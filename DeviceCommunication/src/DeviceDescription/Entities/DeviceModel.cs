using DeviceCommunication.DeviceDescription.Entities.Menu;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace DeviceCommunication.DeviceDescription.Entities
{
    /// <summary>
    /// Represents device model
    /// </summary>
    public class DeviceModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceModel"/> class.
        /// </summary>
        public DeviceModel()
        {
            DeviceOptions = new List<DeviceOption>();
            Menus = new List<MenuGroup>();
            ToolBoxMenus = new List<ToolBoxMenu>();
            DeviceSettingGroups = new List<DeviceSettingGroup>();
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
        /// Gets or sets the serial number.
        /// </summary>
        public string SerialNo { get; set; }

        /// <summary>
        /// Gets or sets the firmware revision.
        /// </summary>
        public string FirmwareRevision { get; set; }

        /// <summary>
        /// Gets or sets the device setting groups.
        /// </summary>
        public List<DeviceSettingGroup> DeviceSettingGroups { get; set; }

        /// <summary>
        /// Gets or sets the device options.
        /// </summary>
        public List<DeviceOption> DeviceOptions { get; set; }

        /// <summary>
        /// Gets or sets the menus.
        /// </summary>
        public List<MenuGroup> Menus { get; set; }

        /// <summary>
        /// Gets or sets the tool box menus.
        /// </summary>
        public List<ToolBoxMenu> ToolBoxMenus { get; set; }

        /// <summary>
        /// Gets or sets the product range identifier.
        /// </summary>
        public string ProductRangeID { get; set; }

        /// <summary>
        /// Reads the XML.
        /// </summary>
        /// <param name="element">The element.</param>
        public void ReadXml(XElement element)
        {
            if (element.Attribute("NameID") != null)
            {
                this.ID = element.Attribute("NameID").Value;
            }

            if (element.HasElements)
            {
                // Descendants picks up SettingGroup and Option elements at any depth inside the
                // model.
                IEnumerable<XElement> settingGroupsElements = element.Descendants("SettingGroup");
                IEnumerable<XElement> optionElements = element.Descendants("Option");

                foreach (XElement funcElement in settingGroupsElements)
                {
                    // The model element is passed on so that functions in the group can look up
                    // Enum overrides declared for this model.
                    DeviceSettingGroup settingGroup = new DeviceSettingGroup(element);
                    settingGroup.ReadXml(funcElement);
                    this.DeviceSettingGroups.Add(settingGroup);
                }

                foreach (XElement optionElement in optionElements)
                {
                    if (optionElement.Attribute("NameID") != null)
                    {
                        string nameId = optionElement.Attribute("NameID").Value;
                        // Each model gets its own copy of the DeviceCore option, so the
                        // IsAvailable value set here is seen only by this model.
                        DeviceOption coreOption = DeviceCore.Instance.DeviceOptions.FirstOrDefault(x => x.ID == nameId);
                        DeviceOption deviceOption = new DeviceOption { ID = coreOption.ID, Name = coreOption.Name, DeviceValue = coreOption.DeviceValue };
                        if (optionElement.Attribute("IsAvailable") != null)
                        {
                            // Only the text "false" in any letter case turns the option off; any
                            // other value turns it on.
                            deviceOption.IsAvailable = optionElement.Attribute("IsAvailable").Value.ToLowerInvariant() != "false";
                        }
                        else
                        {
                            // When the attribute is missing, the option is available.
                            deviceOption.IsAvailable = true;
                        }

                        this.DeviceOptions.Add(deviceOption);
                    }
                }
            }
        }
    }
}
