/*
 * Reads the firmware identification string and the last calibration date from the device once, at
 * construction, and stores them in `SelectedDevice.DeviceInfo`. Both reads pass
 * `CancellationToken.None`, so the constructor waits until each returns. A null reply leaves the
 * matching fields as they were.
 */
using System;
using System.Threading;
using Telerik.Windows.Controls;
using DCRegen.Models;
using DCRegen.Utility;


namespace DCRegen.ViewModel
{
    public class FirmwareVersionsDataViewModel : ViewModelBase
    {
        private DeviceModel _selectedDevice;
        public DeviceModel SelectedDevice
        {
            get => _selectedDevice;
            set
            {
                _selectedDevice = value;
                RaisePropertyChanged("SelectedDevice");
            }
        }

        private ReadValue ReadValue = new ReadValue();

        public FirmwareVersionsDataViewModel(DeviceModel device)
        {
            SelectedDevice = device;

            getFirmwareDetails();
        }

        private void getFirmwareDetails()
        {
            var FW_Version = ReadValue.ReadStringLiveUpdate(SelectedDevice, CommandNames.IdentifyFirmware, CancellationToken.None);

            if (FW_Version != null)
            {
                // Every field of the reply is used only when it splits into exactly ten
                // comma-separated parts; any other count writes none of them.
                var versions = FW_Version.Split(",");
                if (versions.Length == 10)
                {
                    // Field map: 0 system interface; 1–6 primary and secondary controllers for
                    // modules 1 to 3, paired in order; 7 fan; 8 communication; 9 front panel. Each
                    // field is trimmed of spaces around the commas.
                    SelectedDevice.DeviceInfo.CommunicationController = versions[8].Trim();
                    SelectedDevice.DeviceInfo.SystemInterface = versions[0].Trim();
                    SelectedDevice.DeviceInfo.FrontPanel = versions[9].Trim();
                    SelectedDevice.DeviceInfo.FanController = versions[7].Trim();  
                    SelectedDevice.DeviceInfo.PrimaryController_Mod1 = versions[1].Trim();
                    SelectedDevice.DeviceInfo.SecondaryController_Mod1 = versions[2].Trim(); 
                    SelectedDevice.DeviceInfo.PrimaryController_Mod2 = versions[3].Trim();
                    SelectedDevice.DeviceInfo.SecondaryController_Mod2 = versions[4].Trim();
                    SelectedDevice.DeviceInfo.PrimaryController_Mod3 = versions[5].Trim();
                    SelectedDevice.DeviceInfo.SecondaryController_Mod3 = versions[6].Trim();
                }


            }

            // The date is stored as the raw returned string, not parsed.
            string CalibrationDate = ReadValue.ReadStringLiveUpdate(SelectedDevice, CommandNames.LastCalDate, CancellationToken.None);

            if (CalibrationDate != null)
            {
                SelectedDevice.DeviceInfo.LastCalDate = CalibrationDate;
            }
        }

    }
}
