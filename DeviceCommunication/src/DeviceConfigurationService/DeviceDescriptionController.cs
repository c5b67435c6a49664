/*
 * Holds one process-wide device selection in static fields: the core list of product ranges, the
 * loaded description of one range (PowerDevice) and the selected model. Initialize loads the core
 * and a default range once. The setters resolve a range from a model id or name, reload
 * PowerDevice for it and pick a model from it. For MIB a model matches when the input starts with
 * the model's name; for other ranges the ID or name must match exactly, ignoring case. The
 * settings, function, option and identification getters all read whichever model was selected
 * last.
 */
using DeviceCommunication.DeviceDescription.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DeviceCommunication.DeviceConfigurationService
{
    public class DeviceDescriptionController
    {
        /// <summary>
        /// Static, so every instance and caller shares one selection; the empty constructor sets
        /// nothing.
        /// </summary>
        private static PowerDevice PowerDevice;
        private static DeviceCore DeviceCore;
        private static DeviceModel deviceModel;

        public DeviceDescriptionController()
        {
        }

        /// <summary>
        /// Runs its loads only while a field is still null, so once a range has loaded, a later
        /// call with a different defaultRange changes nothing.
        /// </summary>
        public static void Initialize(string defaultRange)
        {
            if (DeviceCore == null)
            {
                DeviceCore = DeviceDescriptionProvider.GetsDeviceCore();
            }

            if (PowerDevice == null)
            {
                // A value naming a known range loads its description; any other value leaves
                // PowerDevice null and sets no default model.
                ProductRangeName range;
                // The exact "MIB" check is case-sensitive; otherwise Enum.TryParse with ignoreCase
                // accepts "mib" or "rdc", and a numeric string such as "1" parses to its enum
                // value, RDC.
                if (defaultRange == "MIB")
                {
                    PowerDevice = DeviceDescriptionProvider.GetsDeviceDescription(ProductRangeName.MIB);
                }
                else if (Enum.TryParse(defaultRange, true, out range))
                {
                    PowerDevice = DeviceDescriptionProvider.GetsDeviceDescription(range);
                }
              
                if (PowerDevice != null)
                {
                    // Selects the range's default model only when a description was loaded.
                    deviceModel = PowerDevice.DefualtDeviceMode;
                }
            }
        }

        /// <summary>
        /// FirstOrDefault leaves deviceModel null when nothing matches; with MIB prefix matching,
        /// "abc123" matches a model named "ABC", and the first match in list order wins.
        /// </summary>
        public static void SetDeviceModelByModelId(string modelId)
        {
            var productRange = DeviceDescriptionProvider.GetProductRangeByModelName(modelId);
            PowerDevice = DeviceDescriptionProvider.GetsDeviceDescription(productRange);

            if (productRange == ProductRangeName.MIB)
            {
                deviceModel = PowerDevice.DeviceModels.FirstOrDefault(x => modelId.ToLowerInvariant().StartsWith(x.Name.ToLowerInvariant()));
                return;
            }

            deviceModel = PowerDevice.DeviceModels.FirstOrDefault(x => x.ID.ToLowerInvariant() == modelId.ToLowerInvariant());
        }


        /// <summary>
        /// Same flow as SetDeviceModelByModelId, but for non-MIB ranges it compares Name instead of
        /// ID.
        /// </summary>
        public static void SetDeviceModelByModelName(string modelName)
        {
            var productRange = DeviceDescriptionProvider.GetProductRangeByModelName(modelName);
            PowerDevice = DeviceDescriptionProvider.GetsDeviceDescription(productRange);

            if (productRange == ProductRangeName.MIB)
            {
                deviceModel = PowerDevice.DeviceModels.FirstOrDefault(x => modelName.ToLowerInvariant().StartsWith(x.Name.ToLowerInvariant()));
                return;
            }
            deviceModel = PowerDevice.DeviceModels.FirstOrDefault(x => x.Name.ToLowerInvariant() == modelName.ToLowerInvariant());
        }

        /// <summary>
        /// The range comes from the caller here instead of being derived from modelId.
        /// </summary>
        public static void SetDeviceModel(ProductRangeName productRangeId, string modelId)
        {
            var productRange = DeviceCore.DeviceProductRanges.FirstOrDefault(x => x.ID.ToLowerInvariant() == productRangeId.ToString().ToLowerInvariant());
            PowerDevice = DeviceDescriptionProvider.GetsDeviceDescription(productRangeId);

            if (productRangeId == ProductRangeName.MIB)
            {
                deviceModel = PowerDevice.DeviceModels.FirstOrDefault(x => modelId.ToLowerInvariant().StartsWith(x.Name.ToLowerInvariant()));
                return;
            }

            deviceModel = PowerDevice.DeviceModels.FirstOrDefault(x => x.ID.ToLowerInvariant() == modelId.ToLowerInvariant());
        }

        public static ProductRangeName GetProductRangeByModelName(string modelname)
        {
            return DeviceDescriptionProvider.GetProductRangeByModelName(modelname);
        }


        /// <summary>
        /// Stores the model without reloading PowerDevice, so GetDeviceModels may then list a range
        /// other than the selected model's.
        /// </summary>
        public static void SetDeviceModel(DeviceModel model)
        {
            deviceModel = model;
        }

        /// <summary>
        /// These getters hand the currently selected model to the provider, so their result follows
        /// the last setter or Initialize call.
        /// </summary>
        public static List<DeviceSetting> GetSteadyStateSettings()
        {
            return DeviceDescriptionProvider.GetSteadyStateSettings(deviceModel);
        }

        public static List<DeviceSetting> GetHardwareLimitsSettings()
        {
            return DeviceDescriptionProvider.GetHardwareLimitsSettings(deviceModel);
        }


        public static List<DeviceSetting> GetInitialSettings()
        {
            return DeviceDescriptionProvider.GetInitialSettings(deviceModel);
        }


        public static List<DeviceFunction> GetDeviceFunctions()
        {
            return DeviceDescriptionProvider.GetDeviceFunctions(deviceModel);
        }

        public static List<DeviceOption> GetDeviceOptions()
        {
            return deviceModel.DeviceOptions;
        }


        public static DeviceIdentificationInfo GetModelInfo()
        {
            return deviceModel.ToDeviceIndetificationInfo();
        }

       

        /// <summary>
        /// Returns the models of the given range, or of whichever range was loaded last when
        /// productRangeId names no known range.
        /// </summary>
        public static List<DeviceModel> GetDeviceModelsByProductRangeID(string productRangeId)
        {
            ProductRangeName range;
            // Parses case-insensitively; unlike the setters, the parsed range's description is
            // returned but not stored in PowerDevice.
            if (Enum.TryParse(productRangeId, true, out range))
            {
                return DeviceDescriptionProvider.GetsDeviceDescription(range).DeviceModels;
            }
            return PowerDevice.DeviceModels;
        }

        public static List<DeviceModel> GetDeviceModels()
        {
            return PowerDevice.DeviceModels;
        }

        public static List<ProductRange> GetProductRanges()
        {
            return DeviceCore.DeviceProductRanges;
        }

        /// <summary>
        /// Looks a model up without selecting it: deviceModel stays unchanged, yet PowerDevice is
        /// replaced by the model's range, which changes what GetDeviceModels returns afterwards.
        /// </summary>
        public static DeviceModel GetModelById(string modelId)
        {
            var productRange = DeviceDescriptionProvider.GetProductRangeByModelName(modelId);
            PowerDevice = DeviceDescriptionProvider.GetsDeviceDescription(productRange);

            if (productRange == ProductRangeName.MIB)
            {
                return PowerDevice.DeviceModels.FirstOrDefault(x => modelId.ToLowerInvariant().StartsWith(x.Name.ToLowerInvariant()));
            }

            return PowerDevice.DeviceModels.FirstOrDefault(x => x.ID.ToLowerInvariant() == modelId.ToLowerInvariant());

        }

        /// <summary>
        /// Same side effect on PowerDevice as GetModelById; non-MIB ranges compare Name instead of
        /// ID.
        /// </summary>
        public static DeviceModel GetModelByName(string modelName)
        {
            var productRange = DeviceDescriptionProvider.GetProductRangeByModelName(modelName);
            PowerDevice = DeviceDescriptionProvider.GetsDeviceDescription(productRange);

            if (productRange == ProductRangeName.MIB)
            {
                return PowerDevice.DeviceModels.FirstOrDefault(x => modelName.ToLowerInvariant().StartsWith(x.Name.ToLowerInvariant()));
            }

            return PowerDevice.DeviceModels.FirstOrDefault(x => x.Name.ToLowerInvariant() == modelName.ToLowerInvariant());
        }

        /// <summary>
        /// Null until a model is selected, or after a setter whose lookup matched nothing.
        /// </summary>
        public static DeviceModel GetCurrentDeviceModel()
        {
            return deviceModel;
        }
    }
}
