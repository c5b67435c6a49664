/*
 * Reads and writes a model's command table as XML through XmlSerializer. The root element is
 * Product, and its SimulationParameters element carries Model and MaxCurrrentDeratingPercent as
 * attributes. Each SimulationParameter child becomes one list entry, with its fields stored as
 * attributes.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace DeviceCommunication
{
    /// <summary>
    /// The command table of one model, kept in Simulation/&lt;ProductRangeID&gt;/&lt;ModelID&gt;.xml: each
    /// entry names a program command (ParameterName), its SCPI query and set headers and its value.
    /// </summary>
    [XmlRoot("Product")]
    public class Product
    {
        /// <summary>
        /// Null when the file has no SimulationParameters element.
        /// </summary>
        public ProductSimulationParameters SimulationParameters { get; set; }

        /// <summary>
        /// A missing file throws from File.OpenRead, and malformed XML throws
        /// InvalidOperationException from Deserialize. Neither is caught here.
        /// </summary>
        public static Product LoadFromFile(string fileName)
        {
            using (FileStream stream = File.OpenRead(fileName))
            {
                return (Product)new XmlSerializer(typeof(Product)).Deserialize(stream);
            }
        }

        /// <summary>
        /// File.Create truncates an existing file, so the whole table is rewritten.
        /// </summary>
        public void SaveToFile(string fileName)
        {
            using (FileStream stream = File.Create(fileName))
            {
                new XmlSerializer(typeof(Product)).Serialize(stream, this);
            }
        }
    }

    public class ProductSimulationParameters
    {
        [XmlAttribute]
        public string Model { get; set; }

        [XmlAttribute]
        public string MaxCurrrentDeratingPercent { get; set; }

        [XmlElement("SimulationParameter")]
        public List<ProductSimulationParametersSimulationParameter> SimulationParameter { get; set; } = new List<ProductSimulationParametersSimulationParameter>();
    }

    public class ProductSimulationParametersSimulationParameter
    {
        [XmlAttribute]
        public string ParameterName { get; set; }

        /// <summary>
        /// Absent attributes stay empty strings for this field and the next four, while Units,
        /// DataType and ApplicableMode stay null.
        /// </summary>
        [XmlAttribute]
        public string ParameterAccessType { get; set; } = string.Empty;

        [XmlAttribute]
        public string GetSCPICommand { get; set; } = string.Empty;

        [XmlAttribute]
        public string SetSCPICommand { get; set; } = string.Empty;

        [XmlAttribute]
        public string Value { get; set; } = string.Empty;

        [XmlAttribute]
        public string DefaultValue { get; set; } = string.Empty;

        [XmlAttribute]
        public string Units { get; set; }

        [XmlAttribute]
        public string DataType { get; set; }

        [XmlAttribute]
        public string ApplicableMode { get; set; }

        /// <summary>
        /// Absent means false; when present, it must be an XML boolean such as "true" or "1", or
        /// loading fails.
        /// </summary>
        [XmlAttribute]
        public bool CanbeLogged { get; set; }
    }
}
