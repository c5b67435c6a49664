using DeviceCommunication.DeviceDescription.Entities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace DeviceCommunication.DeviceConfigurationService
{
    /// <summary>
    /// Reads the description files kept in DeviceDescription beside the program: DeviceCore.xml,
    /// and one file per product range that the core file names.
    /// </summary>
    public static class DeviceDescriptionProvider
    {
        public const string SteadyStateGroup = "SteadyState";
        public const string HardwareLimitsGroup = "HardwareLimits";
        public const string InitialGroup = "Initial";

        public static string DescriptionFolder { get; } = Path.Combine(AppContext.BaseDirectory, "DeviceDescription");

        public static DeviceCore GetsDeviceCore()
        {
            DeviceCore deviceCore = new DeviceCore();
            deviceCore.ReadXml(XElement.Load(Path.Combine(DescriptionFolder, "DeviceCore.xml")));
            return deviceCore;
        }

        /// <summary>
        /// A range that the core file does not list gives a description without models.
        /// </summary>
        public static PowerDevice GetsDeviceDescription(ProductRangeName productRangeName)
        {
            PowerDevice powerDevice = new PowerDevice();
            ProductRange productRange = Core.DeviceProductRanges.FirstOrDefault(x => x.ID == productRangeName.ToString());
            if (productRange != null)
            {
                powerDevice.ReadXml(XElement.Load(Path.Combine(DescriptionFolder, productRange.DeviceFileName)));
            }

            return powerDevice;
        }

        /// <summary>
        /// The range whose model list holds a model of this id or name (a name may be followed by
        /// more text, as MIB model strings are); else the range named by the letters the model
        /// starts with; else None, as for a unit that gave no model.
        /// </summary>
        public static ProductRangeName GetProductRangeByModelName(string modelName)
        {
            if (string.IsNullOrEmpty(modelName))
            {
                return ProductRangeName.None;
            }

            string model = modelName.ToLowerInvariant();
            ProductRange productRange = Core.DeviceProductRanges.FirstOrDefault(x => x.SupportedDeviceModels.Any(y => y.ID.ToLowerInvariant() == model || model.StartsWith(y.Name.ToLowerInvariant())));
            string rangeId = productRange != null ? productRange.ID : new string(modelName.TakeWhile(char.IsLetter).ToArray());
            ProductRangeName productRangeName;
            if (Enum.TryParse(rangeId, true, out productRangeName) && Core.DeviceProductRanges.Any(x => x.ID == productRangeName.ToString()))
            {
                return productRangeName;
            }

            return ProductRangeName.None;
        }

        public static List<DeviceSetting> GetSteadyStateSettings(DeviceModel deviceModel)
        {
            return GetGroupSettings(deviceModel, SteadyStateGroup);
        }

        public static List<DeviceSetting> GetHardwareLimitsSettings(DeviceModel deviceModel)
        {
            return GetGroupSettings(deviceModel, HardwareLimitsGroup);
        }

        public static List<DeviceSetting> GetInitialSettings(DeviceModel deviceModel)
        {
            return GetGroupSettings(deviceModel, InitialGroup);
        }

        public static List<DeviceFunction> GetDeviceFunctions(DeviceModel deviceModel)
        {
            return deviceModel.DeviceSettingGroups.SelectMany(x => x.DeviceFunctions).ToList();
        }

        private static List<DeviceSetting> GetGroupSettings(DeviceModel deviceModel, string groupId)
        {
            return deviceModel.DeviceSettingGroups.Where(x => x.ID == groupId).SelectMany(x => x.DeviceSettings).ToList();
        }

        private static DeviceCore Core
        {
            get
            {
                if (DeviceCore.Instance == null)
                {
                    GetsDeviceCore();
                }

                return DeviceCore.Instance;
            }
        }
    }
}
