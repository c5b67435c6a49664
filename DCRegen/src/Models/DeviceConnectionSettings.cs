using System;
using CommunityToolkit.Mvvm.ComponentModel;

namespace DCRegen.Models
{
    /// <summary>
    /// One saved device connection. A session file is an ObservableCollection of these written
    /// with XmlSerializer (root ArrayOfDeviceConnectionSettings), so every member is a public
    /// read-write property and numbers are kept as text. ConnectionType is a
    /// CommunicationProtocol name or "Simulation"; only the fields of that connection are set.
    /// </summary>
    public class DeviceConnectionSettings : ObservableObject
    {
        public Guid DeviceNo { get; set; }
        public string ConnectionType { get; set; }
        public string LanIPAddress { get; set; }
        public string LanPortNumber { get; set; }
        public string ChassisNumber { get; set; }
        public string DeviceName { get; set; }
        public string DeviceModel { get; set; }
        public string IEEEAddress { get; set; }
        public string IEEEBoardId { get; set; }
        public string SerialCOMPort { get; set; }
        public string SerialBAUDRate { get; set; }
        public string USBCOMPort { get; set; }
        public string USBBAUDRate { get; set; }
        public string GraphPlotsCount { get; set; }
    }
}
