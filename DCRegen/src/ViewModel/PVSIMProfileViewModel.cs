using CommunityToolkit.Mvvm.Messaging;
using DCRegen.Controls;
using DCRegen.Models;
using DCRegen.Utility;
using DeviceCommunication.Logging;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Telerik.Windows.Controls;

namespace DCRegen.ViewModel
{
    /// <summary>
    /// Backs the PV simulator PROFILE tab: the curve type and SNL curve the profile runs on and the
    /// irradiance profile selected on the device. Device reads run off the UI thread; the bound
    /// selections are set on the dispatcher with IsJustRead raised, so the view's selection
    /// handlers do not send them back.
    /// </summary>
    public class PVSIMProfileViewModel : ViewModelBase
    {
        /// <summary>
        /// Relative, so it resolves against the process working directory like the configuration
        /// view's profile folder.
        /// </summary>
        private static readonly string IrradianceProfileDirectory = Path.Combine("Resources", "PvSim", "Profiles");

        private DeviceModel _selectedDevice;
        public DeviceModel SelectedDevice
        {
            get { return _selectedDevice; }
            set { _selectedDevice = value; RaisePropertyChanged(nameof(SelectedDevice)); }
        }

        private ReadValue ReadValue = new ReadValue();

        public PVSIMProfileViewModel(DeviceModel device)
        {
            SelectedDevice = device;
        }

        /// <summary>
        /// Reads the profile curve type, the SNL curve catalogue and selection, and the irradiance
        /// profile list and selection, then the curve points. While the view is shown, a changed
        /// EN50530 curve (UpdateEN50530DatainProfile for this device) reloads the points.
        /// </summary>
        public void ReadSettings()
        {
            if (!WeakReferenceMessenger.Default.IsRegistered<UpdateEN50530DatainProfile>(this))
            {
                WeakReferenceMessenger.Default.Register<UpdateEN50530DatainProfile>(this, (ob, item) =>
                {
                    if (item.DeviceNo == SelectedDevice.DeviceNo)
                    {
                        Task.Run(() => getProfileCurveDataPoints());
                    }
                });
            }

            Task.Run(() =>
            {
                try
                {
                    WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = true, CanDemoDeviceLoad = false });

                    string curveType = ReadValue.ReadString(SelectedDevice, CommandNames.PvsimSelectedCurveType);
                    var profileCurveType = SelectedDevice.Module.PVSIMDeviceModel.PvSimProfileCurveTypes.FirstOrDefault(x => x.Name.ToLowerInvariant().Contains(curveType.ToLowerInvariant()));

                    string[] curves = ReadValue.ReadString(SelectedDevice, CommandNames.PvsimSLNCurvecatalogue).Split(',');
                    string selectedCurve = ReadValue.ReadString(SelectedDevice, CommandNames.PvSimSLNCurveSelect);

                    if (!Directory.Exists(IrradianceProfileDirectory))
                    {
                        Directory.CreateDirectory(IrradianceProfileDirectory);
                    }
                    string[] profiles = Directory.GetFiles(IrradianceProfileDirectory, "*.irtp").Select(f => Path.GetFileNameWithoutExtension(f)).ToArray();
                    string selectedProfile = ReadValue.ReadString(SelectedDevice, CommandNames.PvsimProfileSelection);

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (profileCurveType != null)
                        {
                            profileCurveType.IsJustRead = true;
                            SelectedDevice.Module.PVSIMDeviceModel.PvSimProfileSelectedCurveType = profileCurveType;
                            profileCurveType.IsJustRead = false;
                        }

                        SelectedDevice.Module.PVSIMDeviceModel.AvailableCurveList.Clear();
                        foreach (var curve in curves.Where(x => !string.IsNullOrWhiteSpace(x) && x.Trim().ToUpperInvariant() != "NO SNL CURVES FOUND"))
                        {
                            SelectedDevice.Module.PVSIMDeviceModel.AvailableCurveList.Add(curve.Trim());
                        }
                        SelectedDevice.Module.PVSIMDeviceModel.ProfileSelectedCurve.IsJustRead = true;
                        SelectedDevice.Module.PVSIMDeviceModel.ProfileSelectedCurve.Name = SelectedDevice.Module.PVSIMDeviceModel.AvailableCurveList.FirstOrDefault(x => x.ToLowerInvariant() == selectedCurve.Trim().Trim('"').ToLowerInvariant());
                        SelectedDevice.Module.PVSIMDeviceModel.ProfileSelectedCurve.IsJustRead = false;

                        SelectedDevice.Module.PVSIMDeviceModel.AvailableIrradianceProfileList.Clear();
                        foreach (var profile in profiles)
                        {
                            SelectedDevice.Module.PVSIMDeviceModel.AvailableIrradianceProfileList.Add(profile);
                        }
                        SelectedDevice.Module.PVSIMDeviceModel.SourceIrradianceProfileType.IsJustRead = true;
                        SelectedDevice.Module.PVSIMDeviceModel.SourceIrradianceProfileType.Name = profiles.FirstOrDefault(x => x.ToLowerInvariant() == selectedProfile.Trim().Trim('"').ToLowerInvariant());
                        SelectedDevice.Module.PVSIMDeviceModel.SourceIrradianceProfileType.IsJustRead = false;
                    });

                    getProfileCurveDataPoints();
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.LogSeverity.Error, ex.Message);
                }
                finally
                {
                    WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = false, CanDemoDeviceLoad = true });
                }
            });
        }

        /// <summary>
        /// The view is hidden: changed EN50530 data no longer reloads its curve.
        /// </summary>
        public void onUnLoaded()
        {
            WeakReferenceMessenger.Default.Unregister<UpdateEN50530DatainProfile>(this);
        }

        /// <summary>
        /// Sends the profile curve type picked by the user (a demo device takes the type's name, a
        /// real device its code, as for the steady-state curve type), reads the type back and
        /// reloads the curve points.
        /// </summary>
        public void onPVSimProfileCurveTypeChanged()
        {
            var curveType = SelectedDevice.Module.PVSIMDeviceModel.PvSimProfileSelectedCurveType;
            if (curveType != null && !curveType.IsJustRead)
            {
                try
                {
                    if (SelectedDevice.IsDemoDevice)
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimSelectedCurveType, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + curveType.ModeEnum);
                    }
                    else
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimSelectedCurveType, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + (int)curveType.ModeEnum);
                    }
                    string readCurveType = ReadValue.ReadString(SelectedDevice, CommandNames.PvsimSelectedCurveType);
                    var deviceCurveType = SelectedDevice.Module.PVSIMDeviceModel.PvSimProfileCurveTypes.FirstOrDefault(x => x.Name.ToLowerInvariant().Contains(readCurveType.ToLowerInvariant()));
                    if (deviceCurveType != null && deviceCurveType != curveType)
                    {
                        deviceCurveType.IsJustRead = true;
                        SelectedDevice.Module.PVSIMDeviceModel.PvSimProfileSelectedCurveType = deviceCurveType;
                        deviceCurveType.IsJustRead = false;
                    }
                    Task.Run(() => getProfileCurveDataPoints());
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.LogSeverity.Error, ex.Message);
                }
            }
        }

        /// <summary>
        /// Selects the SNL curve picked by the user on the device (quoted for a real device, as the
        /// configuration view does), reads the selection back and reloads the curve points.
        /// </summary>
        public void OnCurveSelectionChanged()
        {
            var selectedCurve = SelectedDevice.Module.PVSIMDeviceModel.ProfileSelectedCurve;
            if (!selectedCurve.IsJustRead && !string.IsNullOrEmpty(selectedCurve.Name))
            {
                try
                {
                    if (SelectedDevice.IsDemoDevice)
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvSimSLNCurveSelect, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + selectedCurve.Name);
                    }
                    else
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvSimSLNCurveSelect, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + "\"" + selectedCurve.Name.Trim() + "\"");
                    }
                    string readCurve = ReadValue.ReadString(SelectedDevice, CommandNames.PvSimSLNCurveSelect);
                    selectedCurve.IsJustRead = true;
                    selectedCurve.Name = SelectedDevice.Module.PVSIMDeviceModel.AvailableCurveList.FirstOrDefault(x => x.ToLowerInvariant() == readCurve.Trim().Trim('"').ToLowerInvariant());
                    Task.Run(() => getProfileCurveDataPoints());
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.LogSeverity.Error, ex.Message);
                }
            }
            selectedCurve.IsJustRead = false;
        }

        /// <summary>
        /// Selects the irradiance profile picked by the user on the device and reads the selection
        /// back; a programmatic selection only clears IsJustRead.
        /// </summary>
        public void OnIrradianceProfileSelectionChanged(string profileName)
        {
            var selectedProfile = SelectedDevice.Module.PVSIMDeviceModel.SourceIrradianceProfileType;
            if (!selectedProfile.IsJustRead && !string.IsNullOrEmpty(profileName))
            {
                try
                {
                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimProfileSelection, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + profileName);
                    string readProfile = ReadValue.ReadString(SelectedDevice, CommandNames.PvsimProfileSelection);
                    selectedProfile.IsJustRead = true;
                    selectedProfile.Name = SelectedDevice.Module.PVSIMDeviceModel.AvailableIrradianceProfileList.FirstOrDefault(x => x.ToLowerInvariant() == readProfile.Trim().Trim('"').ToLowerInvariant());
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.LogSeverity.Error, ex.Message);
                }
            }
            selectedProfile.IsJustRead = false;
        }

        /// <summary>
        /// Reads the device's curve points (comma-separated voltage and current lists, paired by
        /// index) into the profile curve chart.
        /// </summary>
        private void getProfileCurveDataPoints()
        {
            try
            {
                string[] voltages = ReadValue.ReadString(SelectedDevice, CommandNames.PvSimCurveVoltageData).Split(',');
                string[] currents = ReadValue.ReadString(SelectedDevice, CommandNames.PvSimCurveCurrentData).Split(',');
                var points = new ObservableCollectionEx<PvSimSNLCurveGraphParams>();
                for (int i = 0; i < voltages.Length && i < currents.Length; i++)
                {
                    double voltage = Convert.ToDouble(voltages[i], System.Globalization.CultureInfo.InvariantCulture);
                    double current = Convert.ToDouble(currents[i], System.Globalization.CultureInfo.InvariantCulture);
                    points.Add(new PvSimSNLCurveGraphParams() { Voltage = voltage, Current = current, Power = voltage * current });
                }
                Application.Current.Dispatcher.Invoke(() =>
                {
                    SelectedDevice.Module.PVSIMDeviceModel.PvSimProfileSNLCurveGraphParamsCollection = points;
                });
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, ex.Message);
            }
        }
    }
}
