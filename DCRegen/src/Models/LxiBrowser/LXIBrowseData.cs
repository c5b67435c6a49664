using System.Net;

namespace DCRegen.Models.LxiBrowser
{
    /// <summary>
    /// One LXI instrument found on the local network: where it is and what it says it is.
    /// </summary>
    public class LXIBrowseData
    {
        public IPAddress IPAddress { get; set; }

        public string HostName { get; set; }

        public string Manufacturer { get; set; }

        public string Model { get; set; }

        public string SerialNumber { get; set; }

        public string Firmware { get; set; }

        public int Chassis { get; set; }
    }
}
