using System.Collections.Generic;
using System.Xml.Linq;

namespace DeviceCommunication.DeviceDescription.Entities
{
    /// <summary>
    /// 产品范围.
    /// </summary>
    public class ProductRange
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProductRange"/> class.
        /// </summary>
        public ProductRange()
        {
            this.SupportedDeviceModels = new List<DeviceModelBase>();
        }

        /// <summary>
        /// Gets or sets the identifier.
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
        /// Gets or sets the name of the device file.
        /// </summary>
        public string DeviceFileName { get; set; }

        /// <summary>
        /// Gets or sets the supported device models.
        /// </summary>
        public List<DeviceModelBase> SupportedDeviceModels { get; set; }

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

            if (element.Attribute("Name") != null)
            {
                this.Name = element.Attribute("Name").Value;
            }

            if (element.Attribute("Description") != null)
            {
                this.Description = element.Attribute("Description").Value;
            }

            if (element.Attribute("DeviceFileName") != null)
            {
                this.DeviceFileName = element.Attribute("DeviceFileName").Value;
            }

            if (element.HasElements)
            {
                // Model elements are read at any depth; these base entries later supply Name,
                // Description, SerialNo and FirmwareRevision to the PowerDevice models.
                IEnumerable<XElement> modelElements = element.Descendants("Model");
                foreach (XElement modelElement in modelElements)
                {
                    DeviceModelBase model = new DeviceModelBase();
                    model.ReadXml(modelElement);
                    this.SupportedDeviceModels.Add(model);
                }
            }
        }

        #endregion Internal/Protected Methods
    }
}
