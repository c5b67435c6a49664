using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;

namespace DeviceCommunication.DeviceDescription.Entities.Menu
{
    /// <summary>
    /// Represents Tool Box Menu
    /// </summary>
    public class ToolBoxMenu
    {
        /// <summary>
        /// Gets or sets the image URL.
        /// </summary>
        public string ImageUrl { get; set; }

        /// <summary>
        /// Gets or sets the command parameter.
        /// </summary>
        public string CommandParameter { get; set; }

        /// <summary>
        /// Gets or sets the tool tip.
        /// </summary>
        public string ToolTip { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is licenced item.
        /// </summary>
        public bool IsLicencedItem { get; set; }

        /// <summary>
        /// Reads the XML.
        /// </summary>
        /// <param name="element">The element.</param>
        public void ReadXml(XElement element)
        {
            // PowerDevice.RootElement must already be set, because it is read here before the null
            // check further down.
            IEnumerable<XElement> licencedMenus = PowerDevice.RootElement.Descendants("LicencedMenuItems").Elements("MenuItem");

            if (element.Attribute("ImageUrl") != null)
            {
                this.ImageUrl = element.Attribute("ImageUrl").Value;
            }

            // The toolbar element's NameID becomes the command parameter and is also the key
            // matched against the licensed menu list.
            if (element.Attribute("NameID") != null)
            {
                this.CommandParameter = element.Attribute("NameID").Value;
            }

            if (PowerDevice.RootElement != null && licencedMenus.FirstOrDefault(x => x.Attribute("NameId").Value == this.CommandParameter) != null)
            {
                this.IsLicencedItem = true;
            }

            if (element.Attribute("ToolTip") != null)
            {
                this.ToolTip = element.Attribute("ToolTip").Value;
            }
        }
    }
}
