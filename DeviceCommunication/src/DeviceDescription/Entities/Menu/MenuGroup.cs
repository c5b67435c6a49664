/*
 * Fills a menu group and its direct MenuItem children from an XML element, reading the NameId,
 * Name, OrderId and IsAvailable attributes the same way for both. Each absent attribute leaves the
 * default value in place. A child is marked as licenced when its NameId equals that of a MenuItem
 * under any LicencedMenuItems element of PowerDevice.RootElement. PowerDevice.ReadXml must
 * therefore have set that static root before this runs.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace DeviceCommunication.DeviceDescription.Entities.Menu
{
    /// <summary>
    /// Represents the Menu Group
    /// </summary>
    public class MenuGroup : MenuItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MenuGroup"/> class.
        /// </summary>
        public MenuGroup()
        {
            // Items start empty, so a group element with no children yields an empty list.
            this.MenuItems = new List<MenuItem>();
        }

        /// <summary>
        /// Gets or sets the menu items.
        /// </summary>
        public List<MenuItem> MenuItems { get; set; }

        /// <summary>
        /// Reads the XML.
        /// </summary>
        /// <param name="element">The element.</param>
        public void ReadXml(XElement element)
        {
            // The attribute is spelled NameId here, unlike NameID used by the other entity
            // readers.
            if (element.Attribute("NameId") != null)
            {
                this.NameId = element.Attribute("NameId").Value;
            }

            if (element.Attribute("Name") != null)
            {
                this.Name = element.Attribute("Name").Value;
            }

            if (element.Attribute("OrderId") != null)
            {
                // Parsed with the invariant culture; a non-numeric value throws, and an absent
                // attribute leaves 0.
                this.OrderId = int.Parse(element.Attribute("OrderId").Value, CultureInfo.InvariantCulture);
            }

            if (element.Attribute("IsAvailable") != null)
            {
                // bool.Parse accepts only true or false in any letter case and throws on any other
                // text. When the attribute is absent, IsAvailable stays true from the MenuItem
                // constructor.
                this.IsAvailable = bool.Parse(element.Attribute("IsAvailable").Value.ToString(CultureInfo.InvariantCulture));
            }

            // The query is deferred: it is built once here but evaluated again at each
            // FirstOrDefault call in the loop.
            IEnumerable<XElement> licencedMenus = PowerDevice.RootElement.Descendants("LicencedMenuItems").Elements("MenuItem");
            if (element.HasElements)
            {
                IEnumerable<XElement> menuItemElements = element.Elements("MenuItem");
                foreach (XElement menuItemElement in menuItemElements)
                {
                    MenuItem menuItem = new MenuItem();
                    if (menuItemElement.Attribute("NameId") != null)
                    {
                        menuItem.NameId = menuItemElement.Attribute("NameId").Value;
                    }

                    // Matching uses exact, case-sensitive equality of the NameId values.
                    if (PowerDevice.RootElement != null && licencedMenus.FirstOrDefault(x => x.Attribute("NameId").Value == menuItem.NameId) != null)
                    {
                        menuItem.IsLicencedItem = true;
                    }

                    if (menuItemElement.Attribute("Name") != null)
                    {
                        menuItem.Name = menuItemElement.Attribute("Name").Value;
                    }

                    if (menuItemElement.Attribute("OrderId") != null)
                    {
                        menuItem.OrderId = int.Parse(menuItemElement.Attribute("OrderId").Value, CultureInfo.InvariantCulture);
                    }

                    if (menuItemElement.Attribute("IsAvailable") != null)
                    {
                        menuItem.IsAvailable = bool.Parse(menuItemElement.Attribute("IsAvailable").Value.ToString(CultureInfo.InvariantCulture));
                    }

                    // Every MenuItem child is added in document order, including children without
                    // a NameId.
                    this.MenuItems.Add(menuItem);
                }
            }
        }
    }
}
