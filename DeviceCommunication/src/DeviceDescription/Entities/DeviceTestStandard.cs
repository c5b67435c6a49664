using System.Collections.Generic;

namespace DeviceCommunication.DeviceDescription.Entities
{
    /// <summary>
    /// Represents device test standard
    /// </summary>
    public class DeviceTestStandard
    {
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
        /// Gets or sets the revisions.
        /// </summary>
        public List<DeviceTestStandardRevision> Revisions { get; set; }
    }
}
