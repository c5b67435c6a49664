namespace DeviceCommunication.DeviceDescription.Entities
{
    /// <summary>
    /// Represents USER Limit
    /// </summary>
    public class UserLimit
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UserLimit"/> class.
        /// </summary>
        public UserLimit()
        {
        }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Gets or sets the minimum.
        /// </summary>
        public double Minimum { get; set; }

        /// <summary>
        /// Gets or sets the maximum.
        /// </summary>
        public double Maximum { get; set; }

    }
}
