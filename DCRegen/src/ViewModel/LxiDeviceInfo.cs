using
 System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace DCRegen.ViewModel
{
    // This class is used to store information about the discovered LXIDevices
    public class LxiDeviceInfo
    {
        /// <summary>
        /// All three properties may be null until discovery fills them; readers must check first.
        /// </summary>
        public string? Description { get; set; }

        /// <summary>
        /// Holds a parsed IPAddress rather than a string, so consumers connect without reparsing.
        /// </summary>
        public IPAddress? Host { get; set; }

        public string? Name { get; set; }
    }
}
