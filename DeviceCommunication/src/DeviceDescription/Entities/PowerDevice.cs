/*
 * Loads a device description from its root XML element. ReadXml stores that element in the static
 * RootElement, which the menu readers later query for licenced items. It then looks up the product
 * range named by ProductRangeID in DeviceCore and builds a DeviceModel for each Model element
 * under Models. Each model's name, description, serial number and firmware revision come from the
 * range's supported model with the same ID. Finally, the default model is chosen from the built
 * models by the ModelID of the DefaultModel element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace DeviceCommunication.DeviceDescription.Entities
{
    /// <summary>
    /// Represents device
    /// </summary>
    public class PowerDevice
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PowerDevice"/> class.
        /// </summary>
        public PowerDevice()
        {
            // Both lists start empty and are appended to by ReadXml.
            DeviceModels = new List<DeviceModel>();
            SupportedDeviceModels = new List<DeviceModelBase>();
        }

        /// <summary>
        /// 默认设备模式属性.
        /// </summary>
        public DeviceModel DefualtDeviceMode { get; set; }

        /// <summary>
        /// Gets or sets the device model.
        /// </summary>
        public List<DeviceModel> DeviceModels { get; set; }

        /// <summary>
        /// Gets or sets the supported device models.
        /// </summary>
        public List<DeviceModelBase> SupportedDeviceModels { get; set; }

        /// <summary>
        /// Reads the XML.
        /// </summary>
        /// <param name="element">The element.</param>
        internal void ReadXml(XElement element)
        {
            // Set first and held statically, so loading another device replaces the root that all
            // menu readers see.
            RootElement = element;

            XAttribute productRangeIdElement = element.Attribute("ProductRangeID");
            if (productRangeIdElement != null)
            {
                // When the attribute is absent, productRangeId keeps its previous value, which is
                // null for a new instance.
                productRangeId = productRangeIdElement.Value;
            }

            ProductRange selectedProductRange = DeviceCore.Instance.DeviceProductRanges.FirstOrDefault(x => x.ID == productRangeId);

            // The range's supported models are appended after any already in the list.
            SupportedDeviceModels.AddRange(selectedProductRange.SupportedDeviceModels);

            // Descendants finds Model elements at any depth under each Models child, not only
            // direct children.
            IEnumerable<XElement> modelElements = element.Elements("Models").Descendants("Model");
            foreach (XElement modelElement in modelElements)
            {
                DeviceModel deviceModel = new DeviceModel();
                deviceModel.ReadXml(modelElement);
                deviceModel.ProductRangeID = productRangeId;

                // The model's own XML supplies its ID and settings, while the descriptive fields
                // come from the product range entry with the same ID.
                DeviceModelBase supportedModelInfo = SupportedDeviceModels.FirstOrDefault(x => x.ID == deviceModel.ID);
                deviceModel.Description = supportedModelInfo.Description;
                deviceModel.Name = supportedModelInfo.Name;

                deviceModel.SerialNo = supportedModelInfo.SerialNo;
                deviceModel.FirmwareRevision = supportedModelInfo.FirmwareRevision;
                DeviceModels.Add(deviceModel);
            }

            XElement defualtModelElement = element.Element("DefaultModel");
            string modeId = string.Empty;
            if (defualtModelElement.Attribute("ModelID") != null)
            {
                modeId = defualtModelElement.Attribute("ModelID").Value;
            }

            // FirstOrDefault leaves DefualtDeviceMode null when no built model has that ID.
            DefualtDeviceMode = DeviceModels.FirstOrDefault(x => x.ID == modeId);
        }

        /// <summary>
        /// Gets the root element.
        /// </summary>
        /// <value>The root element.</value>
        public static XElement RootElement { get; set; }

        /// <summary>
        /// 产品范围ID.
        /// </summary>
        private string productRangeId;
    }
}
