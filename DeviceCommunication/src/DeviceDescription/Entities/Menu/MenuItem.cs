namespace DeviceCommunication.DeviceDescription.Entities.Menu
{
    /// <summary>
    /// Represents the Menu Item
    /// </summary>
    public class MenuItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MenuItem"/> class.
        /// </summary>
        public MenuItem()
        {
            // Items are available by default; only an explicit IsAvailable attribute turns one
            // off.
            this.IsAvailable = true;
        }

        /// <summary>
        /// Gets or sets the name id.
        /// </summary>
        public string NameId { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the order id.
        /// </summary>
        public int OrderId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is available.
        /// </summary>
        /// <value><c>true</c> if this instance is available; otherwise, <c>false</c>.</value>
        public bool IsAvailable { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is licenced item.
        /// </summary>
        /// <value><c>true</c> if this instance is licenced item; otherwise, <c>false</c>.</value>
        public bool IsLicencedItem { get; set; }
    }
}
