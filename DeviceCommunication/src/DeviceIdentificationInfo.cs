/*
 * Holds what is known about one unit's identity: its connection string, maker, model, serial
 * number, firmware and module revisions, calibration date and chassis address. Two subclasses add
 * connection settings for units reached over serial or GPIB. The extension method builds the same
 * record from a DeviceModel, so a simulated unit can be handled like a real one.
 */
using DeviceCommunication.DeviceDescription.Entities;

namespace DeviceCommunication
{
    /// <summary>
    /// What a unit tells about itself (*IDN? and the firmware queries), or what the device
    /// description holds for a simulated unit.
    /// </summary>
    public class DeviceIdentificationInfo
    {
        public string DeviceConnectionString { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string ModelID { get; set; }
        public string SerialNo { get; set; }
        public string FirmWareRevision { get; set; }
        public string CommunicationController { get; set; }
        public string ProductRangeID { get; set; }
        public string ChassisName { get; set; }
        public string SystemInterface { get; set; }
        public string FrontPanel { get; set; }
        public string FanController { get; set; }
        public string PrimaryController_Mod1 { get; set; }
        public string PrimaryController_Mod2 { get; set; }
        public string PrimaryController_Mod3 { get; set; }
        public string SecondaryController_Mod1 { get; set; }
        public string SecondaryController_Mod2 { get; set; }
        public string SecondaryController_Mod3 { get; set; }
        public string LastCalDate { get; set; }
        /// <summary>
        /// An int, so it reads 0 while unset rather than null like the string fields.
        /// </summary>
        public int ChassisAddress { get; set; }
    }

    /// <summary>
    /// The serial and GPIB subclasses each declare their own ConnectionSettings property, so code
    /// holding the base type must cast to reach it.
    /// </summary>
    public class SerialConnectionDeviceInfo : DeviceIdentificationInfo
    {
        public ConnectionSettings ConnectionSettings { get; set; }
    }

    public class GPIBConnectionDeviceInfo : DeviceIdentificationInfo
    {
        public ConnectionSettings ConnectionSettings { get; set; }
    }

    public static class DeviceModelExtensions
    {
        /// <summary>
        /// Copies five fields: Name to Model, ID to ModelID, and SerialNo, FirmwareRevision and
        /// ProductRangeID as they are. All other strings stay null and ChassisAddress stays 0.
        /// </summary>
        public static DeviceIdentificationInfo ToDeviceIndetificationInfo(this DeviceModel deviceModel)
        {
            return new DeviceIdentificationInfo
            {
                Model = deviceModel.Name,
                SerialNo = deviceModel.SerialNo,
                FirmWareRevision = deviceModel.FirmwareRevision,
                ProductRangeID = deviceModel.ProductRangeID,
                ModelID = deviceModel.ID
            };
        }
    }
}
