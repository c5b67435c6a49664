/*
 * Wraps one IDeviceCommunication transport, either a SimulationCommunication or an
 * NiVisaCommunication, and exposes SCPI read, write, connect and scan operations on top of it.
 * Each operation passes its command through CheckForScpiChangesforPowerSeries and forwards it to
 * the transport. It reports traffic and failures through the public notification delegates. When a
 * connection or communication error occurs, most operations disconnect, switch IsSimulationMode
 * back to true, and reapply the current model from
 * DeviceConfigurationService.DeviceDescriptionController, so callers keep working against the
 * simulator. Connect, Read and the two WithoutUpdatingBusMonitor methods serialize on one
 * SemaphoreSlim, while Write, WriteCommand, ReadCommand and the option and error queries do not
 * take it.
 */
using Unity;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using DeviceCommunication.DeviceDescription.Entities;
using System.Threading;
using DeviceCommunication.Logging;
using DeviceCommunication.Exceptions;

namespace DeviceCommunication
{
    /// <summary>
    /// Holds per-instance connection state (communication, ConnSettings, ProductRange, the
    /// voltage-range flags) and raises PropertyChanged only for IsSimulationMode.
    /// </summary>
    public class DeviceCommunicationService : INotifyPropertyChanged
    {
        /// <summary>
        /// The active transport; it is replaced with a new instance every time IsSimulationMode is
        /// assigned, so any reference a caller keeps to it can become stale after a mode change.
        /// </summary>
        public IDeviceCommunication communication;
        #region Private Variables
        /// <summary>
        /// Set by the constructor and by Connect; the IsSimulationMode setter reads it when
        /// choosing a real transport, and a null value is tolerated there.
        /// </summary>
        private ConnectionSettings ConnSettings;
        private static object syncObject;

        #endregion

        #region Public Events

        /// <summary>
        /// Plain delegate fields rather than events, so any holder of the service can replace or
        /// invoke them. Several methods below invoke OnResonseFromDevice and OnCommunicationLost
        /// without a null check, so these should be assigned before reads or writes are issued.
        /// </summary>
        public Notification.OnRequestToDevice OnRequestToDevice;
        public Notification.OnResonseFromDevice OnResonseFromDevice;
        public Notification.OnExceptionOccurred OnExceptionOccurred;
        public Notification.OnCommunicationLost OnCommunicationLost;
        #endregion

        #region Public Properties
        public static IUnityContainer UnityContainer { get; set; }

        private CommunicationProtocol hardwareInterfaceProtocol;
        public OnDeviceModelChanged OnDeviceModelChanged;

        /// <summary>
        /// Product range ID of the active model; it is set by Connect, both scan methods,
        /// SetToSimulation and every Connect fallback path, and it is read by
        /// CheckForScpiChangesforPowerSeries.
        /// </summary>
        public string ProductRange
        {
            get;
            private set;
        }

        /// <summary>
        /// Passed as the error-check flag to QueryString, WriteString and WriteStringCommand by
        /// Read, Write and WriteCommand; the WithoutUpdatingBusMonitor variants always pass false
        /// instead.
        /// </summary>
        public bool ErrorCheck { get; set; }

        /// <summary>
        /// Switching the mode swaps the transport. Callers that set it must reconfigure the new
        /// instance afterwards, for example with SetPowerModel, and must do so in that order, or
        /// the call lands on the discarded object.
        /// </summary>
        public bool IsSimulationMode
        {
            get { return isSimulationMode; }
            private set
            {
                // True always creates a fresh SimulationCommunication. False creates an
                // NiVisaCommunication for every protocol and for a null ConnSettings.
                if(value)
                {
                    communication = new SimulationCommunication();
                }
                else
                {
                    if (ConnSettings != null)
                    {
                        if (ConnSettings.CommunicationProtocol == CommunicationProtocol.TcpIp)
                        {
                            communication = new NiVisaCommunication();
                        }
                        else
                        {
                            communication = new NiVisaCommunication();
                        }
                    }
                    else
                    {
                        communication = new NiVisaCommunication();
                    }
                }
                // The backing field is updated and PropertyChanged is raised even when the new
                // value equals the old one, so listeners see every assignment.
                isSimulationMode = value;
                RaisePropertyChanged(nameof(IsSimulationMode));
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Chooses the initial transport directly rather than through IsSimulationMode, so
        /// isSimulationMode keeps its initializer value of true and no PropertyChanged is raised
        /// here, even when isSimulation is false.
        /// </summary>
        public DeviceCommunicationService(bool isSimulation, ConnectionSettings connectionSettings)
        {
            this.ConnSettings = connectionSettings;
            if (isSimulation)
            {
                communication = new SimulationCommunication();
            }
            else
            {
                if (ConnSettings?.CommunicationProtocol == CommunicationProtocol.TcpIp)
                {
                    communication = new NiVisaCommunication();
                }
                else
                {
                    communication = new NiVisaCommunication();
                }
            }
            // syncObject is static, so each new instance replaces the object shared by all
            // instances.
            syncObject = new object();
        }
        #endregion

        #region ucRead and ucSave methods

        /// <summary>
        /// Non-reentrant gate of count one: a method that already holds it (Connect, Read,
        /// ReadWithoutUpdatingBusMonitor, WriteWithoutUpdatingBusMonitor) would block if it called
        /// another of these on the same instance. Disconnect does not take it, which is why the
        /// catch blocks can call Disconnect while holding it.
        /// </summary>
        SemaphoreSlim _ConnectSemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Initial value true means ReadSettings takes the per-setting path until the setter is
        /// first assigned false, for example by Connect or GetSerialResources.
        /// </summary>
        private bool isSimulationMode = true;

        /// <summary>
        /// Latches that let only one voltage-range setting per list be read or assigned. They are
        /// public and are set but never cleared in this class, so once a latch is true, later calls
        /// skip voltage-range settings until a caller resets it.
        /// </summary>
        public bool bIsVoltRangeRead;
        public bool bIsVoltRangeReadAll;
        public bool bIsVoltRangeUpdated;
        /// <summary>
        /// On a real device, builds one combined SCPI query from all readable commands, sends it
        /// through Read, and distributes the semicolon-separated reply back to the settings in
        /// order. In simulation, it reads each setting individually through ReadSetting. The same
        /// list is returned with DeviceValue filled in, and it is returned unchanged if the batch
        /// read fails or yields null.
        /// </summary>
        public List<DeviceSetting> ReadSettings(List<DeviceSetting> settings)
        {
            try
            {
                if (!IsSimulationMode)
                {
                    // Accumulator for the batch. The first readable command gets a leading colon
                    // and each later one is joined with ";:", so query commands "VOLT?" and
                    // "CURR?" become ":VOLT?;:CURR?".
                    string QueryCommand = "";

                    settings.ForEach(x =>
                    {
                        // Any setting whose ID contains "voltagerange", compared
                        // case-insensitively, adds its commands only while bIsVoltRangeReadAll is
                        // false, so at most the first such setting contributes.
                        if (x.ID.ToLowerInvariant().Contains("voltagerange"))
                        {
                            if (!bIsVoltRangeReadAll)
                            {
                                x.DeviceCommunicationSettings.ForEach(y =>
                                {
                                    if (y.CanbeReadFromDevice)
                                    {
                                        if (QueryCommand == "")
                                            QueryCommand += ":" + y.ScpiQueryCommand;
                                        else
                                            QueryCommand += ";:" + y.ScpiQueryCommand;
                                    }
                                });
                                bIsVoltRangeReadAll = true;
                            }
                        }
                        else
                        {
                            x.DeviceCommunicationSettings.ForEach(y =>
                            {
                                if (y.CanbeReadFromDevice)
                                {
                                    if (QueryCommand == "")
                                        QueryCommand += ":" + y.ScpiQueryCommand;
                                    else
                                        QueryCommand += ";:" + y.ScpiQueryCommand;
                                }
                            });
                        }
                    });
                    // Read takes the connect semaphore itself, which is why ReadSettings must not
                    // hold it; on a connection error Read has already switched to simulation and
                    // returns an unsuccessful result.
                    var res = Read(QueryCommand);
                    if (!res.IsOperationSuccessful || res.DeviceValue == null)
                    {
                        return settings;
                    }
                    // Splitting on ';' relies on the device answering each query in the batch with
                    // one field in the same order, so the reply "1.5;0.2" yields DataArray ["1.5",
                    // "0.2"].
                    var DataArray = res.DeviceValue.Split(';');

                    var CommandArray = QueryCommand.Split(';');
                    int i = 0;
                    // Values are matched by position. The i-th field goes to the i-th setting
                    // whose first communication setting is readable, so the batch relies on each
                    // such setting having contributed exactly one query, in list order. A
                    // voltage-range setting takes a field only the first time bIsVoltRangeUpdated
                    // is false.
                    settings.ForEach(x =>
                    {
                        if (x.DeviceCommunicationSettings[0].CanbeReadFromDevice)
                        {
                            if (x.ID.ToLowerInvariant().Contains("voltagerange"))
                            {
                                if (!bIsVoltRangeUpdated)
                                {
                                    x.DeviceValue = DataArray[i];
                                    bIsVoltRangeUpdated = true;
                                    i++;
                                }
                            }
                            else
                            {
                                x.DeviceValue = DataArray[i];
                                i++;
                            }
                        }
                    });
                }
                else
                {
                    // Simulation path: each setting is queried on its own through ReadSetting, and
                    // bIsVoltRangeRead limits voltage-range settings to one read.
                    settings.ForEach(x =>
                    {
                        if (x.ID.ToLowerInvariant().Contains("voltagerange"))
                        {
                            if (!bIsVoltRangeRead)
                            {
                                ReadSetting(x);
                                bIsVoltRangeRead = true;
                            }
                        }
                        else
                        {
                            ReadSetting(x);

                        }
                    });
                }


                return settings;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Reads setting from device
        /// </summary>
        /// <param name="setting"></param>
        /// <returns></returns>
        public DeviceSetting ReadSetting(DeviceSetting setting)
        {
            // Settings not marked IsCommunicable are returned untouched. Otherwise each readable
            // command is queried in turn and overwrites DeviceValue, so with several readable
            // commands the last reply wins.
            if (setting.IsCommunicable)
            {
                foreach (var scpCmd in setting.DeviceCommunicationSettings)
                {
                    if (scpCmd.CanbeReadFromDevice)
                    {
                        var ret = new ReadOperationResult();
                        // The possibly rewritten command is stored back into the setting, so later
                        // reads of this setting reuse it.
                        scpCmd.ScpiQueryCommand = CheckForScpiChangesforPowerSeries(scpCmd.ScpiQueryCommand);
                        ret = Read(scpCmd.ScpiQueryCommand);
                        setting.DeviceValue = ret.DeviceValue;
                        // Only a value ending in "\n" is cleaned, and then every "\n" in it is
                        // removed. Read has normally already stripped newlines, so this mostly
                        // matters for transports that return them.
                        if (setting.DeviceValue != null && setting.DeviceValue.EndsWith("\n"))
                        {
                            setting.DeviceValue = setting.DeviceValue.Replace("\n", string.Empty);
                        }
                    }
                }
            }
            return setting;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Chassis address reported by the last Connect; it is compared with the address the user
        /// entered.
        /// </summary>
        private int chassisAddressFrmResponse { get; set; }
        /// <summary>
        /// Connects through a new real transport and validates the reply against the device
        /// descriptions. The reply must name a known model, and its chassis address must equal
        /// enteredChassisAddr. On success the active model is switched to the device's model and
        /// stamped with its ID, product range, firmware and serial number, and the identification
        /// info is returned. On any failure the service falls back to simulation with the current
        /// model, notifies OnExceptionOccurred, logs the error and rethrows.
        /// </summary>
        public DeviceIdentificationInfo Connect(ConnectionSettings connectionSettings, int enteredChassisAddr)
        {
            // Held until the finally block, so concurrent Read calls wait for the whole connect
            // and model switch to finish.
            _ConnectSemaphore.Wait();
            ConnSettings = connectionSettings;
            // Assigning false here replaces the transport with a new NiVisaCommunication before
            // connecting, so any earlier transport object is dropped without DisConnect being
            // called on it.
            IsSimulationMode = false;
            DeviceIdentificationInfo deviceIdentificationInfo = new DeviceIdentificationInfo();

            try
            {
                deviceIdentificationInfo = communication.Connect(connectionSettings);
                chassisAddressFrmResponse = deviceIdentificationInfo.ChassisAddress;
                if (deviceIdentificationInfo != null && !string.IsNullOrEmpty(deviceIdentificationInfo.Model))
                {
                    var modelReceivedfrmDevice = DeviceConfigurationService.DeviceDescriptionController.GetModelByName(deviceIdentificationInfo.ModelID);
                    // Success requires both a known model and a matching chassis address. For
                    // example, a device answering with chassis address 3 when the user entered 1
                    // goes to the else branch and is rejected.
                    if (modelReceivedfrmDevice != null && chassisAddressFrmResponse == enteredChassisAddr)
                    {
                        var currentModel = DeviceConfigurationService.DeviceDescriptionController.GetCurrentDeviceModel();
                        // The transport is first given the currently selected model's parameters.
                        // They are replaced with the device's own identification only when the
                        // device reports a different model name.
                        communication.UpdateDeviceParams(currentModel.ToDeviceIndetificationInfo());
                        if (currentModel.Name != deviceIdentificationInfo.Model)
                        {
                            DeviceConfigurationService.DeviceDescriptionController.SetDeviceModelByModelName(deviceIdentificationInfo.ModelID);
                            communication.UpdateDeviceParams(deviceIdentificationInfo);
                        }

                        var requiredModel = DeviceConfigurationService.DeviceDescriptionController.GetCurrentDeviceModel();
                        if (requiredModel != null)
                        {
                            deviceIdentificationInfo.ModelID = requiredModel.ID;
                            // A model without a product range gets one looked up by model ID, and
                            // that value is written back into the model so later calls reuse it.
                            if (string.IsNullOrEmpty(requiredModel.ProductRangeID))
                            {
                                requiredModel.ProductRangeID = DeviceConfigurationService.DeviceDescriptionController.GetProductRangeByModelName(requiredModel.ID).ToString();
                            }
                            deviceIdentificationInfo.ProductRangeID = requiredModel.ProductRangeID;
                            ProductRange = requiredModel.ProductRangeID;
                            requiredModel.FirmwareRevision = deviceIdentificationInfo.FirmWareRevision;
                            requiredModel.SerialNo = deviceIdentificationInfo.SerialNo;

                        }
                    }
                    else
                    {
                        // Known model but wrong chassis: disconnects, switches to simulation, and
                        // throws. The DeviceModelNotSupportedException catch below then repeats
                        // the fallback and notification.
                        if (modelReceivedfrmDevice != null && deviceIdentificationInfo.ChassisAddress != enteredChassisAddr)
                        {
                            Disconnect();
                            var exceptionMessage = string.Format("Entered Chassis Address :{0} is not matching with Device response :{1}", enteredChassisAddr, deviceIdentificationInfo.ChassisAddress);
                            IsSimulationMode = true;
                            var currentModel = DeviceConfigurationService.DeviceDescriptionController.GetCurrentDeviceModel();
                            communication.SetPowerModel(currentModel.ToDeviceIndetificationInfo());
                            throw new DeviceModelNotSupportedException() { Message = exceptionMessage };
                        }
                        // Unknown model: OnCommunicationLost is raised here, and
                        // OnExceptionOccurred is raised again by the catch block when the
                        // exception below is caught.
                        var exceptionMessage1 = deviceIdentificationInfo.Model + " is not supported";
                        IsSimulationMode = true;
                        var currentModel1 = DeviceConfigurationService.DeviceDescriptionController.GetCurrentDeviceModel();
                        communication.SetPowerModel(currentModel1.ToDeviceIndetificationInfo());
                        if (OnCommunicationLost != null)
                        {
                            OnCommunicationLost(exceptionMessage1);
                        }


                        throw new DeviceModelNotSupportedException() { Message = exceptionMessage1 };
                    }
                }
                else
                {
                    // An empty model name or a null reply is treated as a failed connection.
                    IsSimulationMode = true;
                    var currentModel = DeviceConfigurationService.DeviceDescriptionController.GetCurrentDeviceModel();
                    communication.SetPowerModel(currentModel.ToDeviceIndetificationInfo());
                    ProductRange = currentModel.ProductRangeID;
                    throw new DeviceConnectionException();
                }
                return deviceIdentificationInfo;
            }
            catch (DeviceConnectionException dex)
            {
                // Each catch block performs the same fallback: simulation mode, current model
                // pushed to the new simulator, ProductRange reset from that model, then notify,
                // log and rethrow. SetPowerModel must follow the mode switch, because the switch
                // creates a new transport.
                IsSimulationMode = true;
                var currentModel = DeviceConfigurationService.DeviceDescriptionController.GetCurrentDeviceModel();
                communication.SetPowerModel(currentModel.ToDeviceIndetificationInfo());
                ProductRange = currentModel.ProductRangeID;
                if (OnExceptionOccurred != null)
                {
                    OnExceptionOccurred(dex.Message);
                }
                Logger.Log(dex, dex.Message);
                throw dex;
            }
            catch (DeviceModelNotSupportedException dex)
            {
                IsSimulationMode = true;
                var currentModel = DeviceConfigurationService.DeviceDescriptionController.GetCurrentDeviceModel();
                communication.SetPowerModel(currentModel.ToDeviceIndetificationInfo());
                ProductRange = currentModel.ProductRangeID;
                if (OnExceptionOccurred != null)
                {
                    OnExceptionOccurred(dex.Message);
                }
                Logger.Log(dex, dex.Message);
                throw dex;
            }
            catch (Exception ex)
            {
                IsSimulationMode = true;
                var currentModel = DeviceConfigurationService.DeviceDescriptionController.GetCurrentDeviceModel();
                communication.SetPowerModel(currentModel.ToDeviceIndetificationInfo());
                ProductRange = currentModel.ProductRangeID;
                if (OnExceptionOccurred != null)
                {
                    OnExceptionOccurred(ex.Message);
                }
                Logger.Log(ex, ex.Message);
                throw ex;
            }
            finally
            {
                // Released on every path, including rethrown exceptions, so a failed Connect does
                // not block later reads.
                _ConnectSemaphore.Release();
            }
        }

        /// <summary>
        /// Gets the device Hardware Interface Name
        /// </summary>
        /// <returns></returns>
        public string GetDeviceHardwareInterfaceName()
        {
            string hardwareInterfaceName = string.Empty;
            // Returns an empty string instead of querying when the transport is not connected.
            if (communication.ConnectionStatus == DeviceConnectionStatus.Connected)
            {
                hardwareInterfaceName = communication.GetHardWareInterfaceName();

            }
            return hardwareInterfaceName;
        }

        /// <summary>
        /// Gets the hardware interface protocol 
        /// </summary>
        /// <returns></returns>
        public CommunicationProtocol GetHardwareInterfaceProtocol()
        {
            // Queries the transport regardless of connection state, so in simulation mode it
            // reports whatever the simulator returns.
            return communication.GetCommunicationProtocol();
        }

        /// <summary>
        /// DisConnects from the device
        /// </summary>
        public void Disconnect()
        {
            try
            {
                // Does nothing unless the transport reports Connected, which lets the error
                // handlers call it unconditionally, even after the link is already gone.
                if (communication.ConnectionStatus == DeviceConnectionStatus.Connected)
                {
                    communication.DisConnect();
                    // After a real disconnect the service always continues in simulation,
                    // configured with the currently selected model.
                    IsSimulationMode = true;
                    var currentModel = DeviceConfigurationService.DeviceDescriptionController.GetCurrentDeviceModel();
                    communication.SetPowerModel(currentModel.ToDeviceIndetificationInfo());
                }
            }
            catch (DeviceConnectionException dex)
            {
                if (OnExceptionOccurred != null)
                {
                    OnExceptionOccurred(dex.Message);
                }
                throw dex;
            }
        }

        /// <summary>
        /// Scanning the serial resources
        /// </summary>
        /// <param name="comport"></param>
        /// <param name="baudRate"></param>
        /// <returns></returns>
        public SerialConnectionDeviceInfo ScanDevice(string comport, int baudRate)
        {
            // Identifies a device on the given serial port. If its model ID is known, that model
            // becomes the active one and is stamped with the device's details. An unknown model
            // throws DeviceModelNotSupportedException without changing the transport or the mode.
            SerialConnectionDeviceInfo deviceIdentificationInfo = communication.ScanDeviceConnectedSerially(comport, baudRate);

            var modelReceivedfrmDevice = DeviceConfigurationService.DeviceDescriptionController.GetModelByName(deviceIdentificationInfo.ModelID);
            if (modelReceivedfrmDevice != null)
            {
                // Here the current model name is compared with the reported ModelID, while
                // ScanGPIBDevice compares it with the reported Model.
                if (DeviceConfigurationService.DeviceDescriptionController.GetCurrentDeviceModel().Name != deviceIdentificationInfo.ModelID)
                {
                    DeviceConfigurationService.DeviceDescriptionController.SetDeviceModelByModelName(deviceIdentificationInfo.ModelID);
                }

                var requiredModel = DeviceConfigurationService.DeviceDescriptionController.GetCurrentDeviceModel();
                if (requiredModel != null)
                {
                    deviceIdentificationInfo.ModelID = requiredModel.ID;
                    if (string.IsNullOrEmpty(requiredModel.ProductRangeID))
                    {
                        requiredModel.ProductRangeID = DeviceConfigurationService.DeviceDescriptionController.GetProductRangeByModelName(requiredModel.ID).ToString();
                    }

                    ProductRange = requiredModel.ProductRangeID;

                    deviceIdentificationInfo.ProductRangeID = requiredModel.ProductRangeID;
                    requiredModel.FirmwareRevision = deviceIdentificationInfo.FirmWareRevision;
                    requiredModel.SerialNo = deviceIdentificationInfo.SerialNo;
                }
            }
            else
            {
                // Transport exceptions from the scan itself are not caught here and reach the
                // caller unchanged.
                var exceptionMessage = deviceIdentificationInfo.Model + " is not supported";
                throw new DeviceModelNotSupportedException() { Message = exceptionMessage };
            }
            return deviceIdentificationInfo;
        }

        public GPIBConnectionDeviceInfo ScanGPIBDevice(string address, int boardID)
        {
            // Same flow as ScanDevice, for a GPIB address and board ID.
            GPIBConnectionDeviceInfo deviceIdentificationInfo = communication.ScanDeviceConnectedThroughGPIB(address,boardID);

            var modelReceivedfrmDevice = DeviceConfigurationService.DeviceDescriptionController.GetModelByName(deviceIdentificationInfo.ModelID);
            if (modelReceivedfrmDevice != null)
            {
                // SetDeviceModelByModelName runs only when the current model name differs from the
                // reported Model text, and it is passed the ModelID.
                if (DeviceConfigurationService.DeviceDescriptionController.GetCurrentDeviceModel().Name != deviceIdentificationInfo.Model)
                {
                    DeviceConfigurationService.DeviceDescriptionController.SetDeviceModelByModelName(deviceIdentificationInfo.ModelID);
                }

                var requiredModel = DeviceConfigurationService.DeviceDescriptionController.GetCurrentDeviceModel();
                if (requiredModel != null)
                {
                    deviceIdentificationInfo.ModelID = requiredModel.ID;
                    if (string.IsNullOrEmpty(requiredModel.ProductRangeID))
                    {
                        requiredModel.ProductRangeID = DeviceConfigurationService.DeviceDescriptionController.GetProductRangeByModelName(requiredModel.ID).ToString();
                    }
                    
                    ProductRange = requiredModel.ProductRangeID;
                    
                    deviceIdentificationInfo.ProductRangeID = requiredModel.ProductRangeID;
                    requiredModel.FirmwareRevision = deviceIdentificationInfo.FirmWareRevision;
                    requiredModel.SerialNo = deviceIdentificationInfo.SerialNo;
                }
            }
            else
            {
                var exceptionMessage = deviceIdentificationInfo.Model + " is not supported";
                throw new DeviceModelNotSupportedException() { Message = exceptionMessage };
            }
            return deviceIdentificationInfo;
        }

        /// <summary>
        /// Get the option infor from the Device
        /// </summary>
        /// <param name="deviceOptions"></param>
        /// 
        public void ReadDeviceOptions(List<DeviceOption> deviceOptions)
        {
            var res = new ReadOperationResult();
            // Queries the device's option string once and marks each DeviceOption available when
            // its DeviceValue appears anywhere in that string, ignoring case.
            string OPTCMD = "*OPT?";
            try
            {
                // Sent with error checking off and without taking the connect semaphore.
                string OptionsStr = communication.QueryString(OPTCMD, false);

                foreach (var opt in deviceOptions)
                {
                    // This is a substring test, so for the reply "ABC,XYZ" an option "xyz" becomes
                    // available while "QRS" does not, and a short value such as "AB" also matches.
                    // A null DeviceValue on any option throws here and lands in the general catch.
                    if (OptionsStr.ToLowerInvariant().Contains(opt.DeviceValue.ToLowerInvariant()))
                    {
                        opt.IsAvailable = true;
                    }
                    else
                    {
                        opt.IsAvailable = false;
                    }
                }
                // The reply is reported only after all options have been updated, with newlines
                // removed for display.
                OnResonseFromDevice(Notification.CommandType.Read, OPTCMD, OptionsStr.Replace("\n", string.Empty));
            }
            catch (DeviceConnectionException dc)
            {
                // Lost connection: options keep their previous IsAvailable values. Unlike Read,
                // this path does not reapply the model, and Disconnect switches to simulation only
                // if the link was still Connected.
                Disconnect();
                OnCommunicationLost(dc.Message);
            }
            catch (DeviceCommunicationException dc)
            {
                Disconnect();
                OnCommunicationLost(dc.Message);
            }
            catch (DeviceReadException dred)
            {
                // res is local and never returned, so a read error reaches callers only through
                // the two notifications.
                res.ErrorMessage = dred.Message + "\n" + dred.ErrorCode;
                res.IsOperationSuccessful = false;
                if (OnResonseFromDevice != null)
                {
                    OnResonseFromDevice(Notification.CommandType.Write, "SCPI Command " + OPTCMD + "NOT executed successfully" + "\n ErrorMessage:" + res.ErrorMessage, "");
                }
                if (OnExceptionOccurred != null)
                {
                    OnExceptionOccurred(res.ErrorMessage);
                }
            }
            catch (Exception ex)
            {
                // Any other failure is only logged, and options processed before it keep their new
                // values.
                Logger.Log(ex, ex.Message);
            }
        }


        /// <summary>
        /// Sends one command through WriteString, honouring ErrorCheck, without taking the connect
        /// semaphore. The command is reported to OnResonseFromDevice before it is sent, so the
        /// monitor shows it even when sending fails.
        /// </summary>
        public SimpleOperationResult Write(string scpiCommand)
        {

            SimpleOperationResult simpleOperationResult = new SimpleOperationResult();
            try
            {
                scpiCommand = CheckForScpiChangesforPowerSeries(scpiCommand);
                OnResonseFromDevice(Notification.CommandType.Write, scpiCommand, "");
                communication.WriteString(scpiCommand, ErrorCheck);
                simpleOperationResult.IsOperationSuccessful = true;
            }
            catch (DeviceCommunicationException dc)
            {
                // Connection-level failures disconnect and fall back to simulation, and the
                // returned result keeps IsOperationSuccessful unset.
                Disconnect();
                IsSimulationMode = true;
                var currentModel = DeviceConfigurationService.DeviceDescriptionController.GetCurrentDeviceModel();
                communication.SetPowerModel(currentModel.ToDeviceIndetificationInfo());
                OnCommunicationLost(dc.Message);
            }
            catch (DeviceConnectionException dex)
            {
                Disconnect();
                IsSimulationMode = true;
                var currentModel = DeviceConfigurationService.DeviceDescriptionController.GetCurrentDeviceModel();
                communication.SetPowerModel(currentModel.ToDeviceIndetificationInfo());
                OnCommunicationLost(dex.Message);
            }
            catch (DeviceWriteException dwex)
            {

                // A device-side write error keeps the connection and reports the message with its
                // error code appended on a new line.
                simpleOperationResult.ErrorMessage = dwex.Message + "\n" + dwex.ErrorCode;
                if (OnResonseFromDevice != null)
                {
                    OnResonseFromDevice(Notification.CommandType.Write, simpleOperationResult.ErrorMessage, "");
                }
                if (OnExceptionOccurred != null)
                {
                    OnExceptionOccurred(simpleOperationResult.ErrorMessage);
                }
                simpleOperationResult.IsOperationSuccessful = false;
            }
            catch (Exception ex)
            {
                // Unexpected exceptions are only logged; the result is returned with
                // IsOperationSuccessful unset.
                Logger.Log(ex, ex.Message);
            }
            return simpleOperationResult;
        }

        /// <summary>
        /// Like Read, but it sends no OnResonseFromDevice traffic, always queries with error
        /// checking off, and treats every exception, read errors included, as a lost connection.
        /// </summary>
        public ReadOperationResult ReadWithoutUpdatingBusMonitor(string scpiCommand)
        {
            _ConnectSemaphore.Wait();
            ReadOperationResult readOperationResult = new ReadOperationResult();
            try
            {
                scpiCommand = CheckForScpiChangesforPowerSeries(scpiCommand);
                // The reply is trimmed and stripped of newlines, so " 12.5\n" becomes "12.5". Null
                // or empty replies are kept as they are.
                readOperationResult.DeviceValue = communication.QueryString(scpiCommand, false);

                if (!string.IsNullOrEmpty(readOperationResult.DeviceValue))
                {
                    readOperationResult.DeviceValue = readOperationResult.DeviceValue.Trim().Replace("\n", string.Empty);
                }

                readOperationResult.IsOperationSuccessful = true;
                return readOperationResult;
            }
            catch (DeviceConnectionException dex)
            {
                Disconnect();
                IsSimulationMode = true;
                var currentModel = DeviceConfigurationService.DeviceDescriptionController.GetCurrentDeviceModel();
                communication.SetPowerModel(currentModel.ToDeviceIndetificationInfo());
                OnCommunicationLost(dex.Message);
            }
            catch (DeviceCommunicationException dcex)
            {
                Disconnect();
                IsSimulationMode = true;
                var currentModel = DeviceConfigurationService.DeviceDescriptionController.GetCurrentDeviceModel();
                communication.SetPowerModel(currentModel.ToDeviceIndetificationInfo());
                OnCommunicationLost(dcex.Message);
            }
            catch (Exception ex)
            {
                // Any other exception is logged with the command, then handled like a connection
                // loss.
                Logger.Log(ex, "Error While Reading " + scpiCommand + ":" + ex.Message);

                Disconnect();
                IsSimulationMode = true;
                var currentModel = DeviceConfigurationService.DeviceDescriptionController.GetCurrentDeviceModel();
                communication.SetPowerModel(currentModel.ToDeviceIndetificationInfo());
                OnCommunicationLost(ex.Message);

            }
            finally
            {
                _ConnectSemaphore.Release();
            }
            return readOperationResult;
        }


        /// <summary>
        /// Write counterpart of ReadWithoutUpdatingBusMonitor: it serializes on the connect
        /// semaphore, skips the notification of the outgoing command, and always writes with error
        /// checking off.
        /// </summary>
        public SimpleOperationResult WriteWithoutUpdatingBusMonitor(string scpiCommand)
        {
            _ConnectSemaphore.Wait();
            SimpleOperationResult simpleOperationResult = new SimpleOperationResult();
            try
            {
                scpiCommand = CheckForScpiChangesforPowerSeries(scpiCommand);
                communication.WriteString(scpiCommand, false);
                simpleOperationResult.IsOperationSuccessful = true;
            }
            catch (DeviceCommunicationException dc)
            {
                Disconnect();
                IsSimulationMode = true;
                var currentModel = DeviceConfigurationService.DeviceDescriptionController.GetCurrentDeviceModel();
                communication.SetPowerModel(currentModel.ToDeviceIndetificationInfo());
                OnCommunicationLost(dc.Message);
            }
            catch (DeviceConnectionException dex)
            {
                Disconnect();
                IsSimulationMode = true;
                var currentModel = DeviceConfigurationService.DeviceDescriptionController.GetCurrentDeviceModel();
                communication.SetPowerModel(currentModel.ToDeviceIndetificationInfo());
                OnCommunicationLost(dex.Message);
            }
            catch (DeviceWriteException dwex)
            {

                simpleOperationResult.ErrorMessage = dwex.Message + "\n" + dwex.ErrorCode;
                if (OnResonseFromDevice != null)
                {
                    OnResonseFromDevice(Notification.CommandType.Write, simpleOperationResult.ErrorMessage, "");
                }
                if (OnExceptionOccurred != null)
                {
                    OnExceptionOccurred(simpleOperationResult.ErrorMessage);
                }
                simpleOperationResult.IsOperationSuccessful = false;
            }
            catch (Exception ex)
            {
                Logger.Log(ex, ex.Message);
            }
            finally
            {
                _ConnectSemaphore.Release();
            }
            return simpleOperationResult;
        }

        /// <summary>
        /// Pass-through of the transport's value, so the answer depends on whether the simulator or
        /// the real transport is active.
        /// </summary>
        public double GetMaxCurrentDeratingPercentage()
        {
            return communication.MaxCurrentDeratingPercentage;
        }
        /// <summary>
        /// Reads from the device wirh SCPI commands
        /// </summary>
        /// <param name="scpiCommand"></param>
        /// <returns></returns>
        public ReadOperationResult Read(string scpiCommand)
        {
            // Serializes with Connect and the other gated calls; the finally block releases it on
            // every path.
            _ConnectSemaphore.Wait();


            ReadOperationResult readOperationResult = new ReadOperationResult();
            try
            {
                scpiCommand = CheckForScpiChangesforPowerSeries(scpiCommand);
                // ErrorCheck is forwarded, so with it enabled the transport may raise
                // DeviceReadException, which is handled below without dropping the connection.
                readOperationResult.DeviceValue = communication.QueryString(scpiCommand, ErrorCheck);

                if (!string.IsNullOrEmpty(readOperationResult.DeviceValue))
                {
                    readOperationResult.DeviceValue = readOperationResult.DeviceValue.Trim().Replace("\n", string.Empty);
                }

                readOperationResult.IsOperationSuccessful = true;
                // The successful read is reported as CommandType.Read with the command and the
                // cleaned reply.
                OnResonseFromDevice(Notification.CommandType.Read, scpiCommand, readOperationResult.DeviceValue.Replace("\n", string.Empty));
                return readOperationResult;
            }
            catch (DeviceConnectionException dex)
            {
                // Connection and communication failures disconnect, switch to simulation, reapply
                // the current model and raise OnCommunicationLost. The returned result keeps a
                // null DeviceValue and IsOperationSuccessful unset.
                Disconnect();
                IsSimulationMode = true;
                var currentModel = DeviceConfigurationService.DeviceDescriptionController.GetCurrentDeviceModel();
                communication.SetPowerModel(currentModel.ToDeviceIndetificationInfo());
                OnCommunicationLost(dex.Message);
            }
            catch (DeviceCommunicationException dcex)
            {
                Disconnect();
                IsSimulationMode = true;
                var currentModel = DeviceConfigurationService.DeviceDescriptionController.GetCurrentDeviceModel();
                communication.SetPowerModel(currentModel.ToDeviceIndetificationInfo());
                OnCommunicationLost(dcex.Message);
            }
            catch (DeviceReadException drex)
            {
                // Device-side read errors keep the connection. The message and error code are
                // joined by a newline and reported to the monitor as a Write entry.
                readOperationResult.ErrorMessage = drex.Message + "\n" + drex.ErrorCode;
                readOperationResult.IsOperationSuccessful = false;
                if (OnResonseFromDevice != null)
                {
                    OnResonseFromDevice(Notification.CommandType.Write, "SCPI Command " + scpiCommand + "NOT executed successfully" + "\n ErrorMessage:" + readOperationResult.ErrorMessage, "");
                }
                if (OnExceptionOccurred != null)
                {
                    OnExceptionOccurred(readOperationResult.ErrorMessage);
                }
            }
            catch (Exception ex)
            {
                // Any other exception is treated like a lost connection and is also logged with
                // the failing command.
                Disconnect();
                IsSimulationMode = true;
                var currentModel = DeviceConfigurationService.DeviceDescriptionController.GetCurrentDeviceModel();
                communication.SetPowerModel(currentModel.ToDeviceIndetificationInfo());
                OnCommunicationLost(ex.Message);
                Logger.Log(ex, "Error While Reading " + scpiCommand + ":" + ex.Message);
            }
            finally
            {
                _ConnectSemaphore.Release();
            }

            return readOperationResult;
        }

        /// <summary>
        /// Writes SCPI commands to the device
        /// </summary>
        /// <param name="scpiCommand"></param>
        /// <returns></returns>
        public SimpleOperationResult WriteCommand(string scpiCommand)
        {
            SimpleOperationResult simpleOperationResult = new SimpleOperationResult();
            try
            {
                scpiCommand = CheckForScpiChangesforPowerSeries(scpiCommand);
                OnResonseFromDevice(Notification.CommandType.Write, scpiCommand, "");
                // Same flow as Write, but through the transport's WriteStringCommand.
                communication.WriteStringCommand(scpiCommand, ErrorCheck);
                simpleOperationResult.IsOperationSuccessful = true;
            }
            catch (DeviceCommunicationException dc)
            {
                Disconnect();
                IsSimulationMode = true;
                var currentModel = DeviceConfigurationService.DeviceDescriptionController.GetCurrentDeviceModel();
                communication.SetPowerModel(currentModel.ToDeviceIndetificationInfo());
                OnCommunicationLost(dc.Message);
            }
            catch (DeviceConnectionException dex)
            {
                Disconnect();
                IsSimulationMode = true;
                var currentModel = DeviceConfigurationService.DeviceDescriptionController.GetCurrentDeviceModel();
                communication.SetPowerModel(currentModel.ToDeviceIndetificationInfo());
                OnCommunicationLost(dex.Message);
            }
            catch (DeviceWriteException dwex)
            {

                simpleOperationResult.ErrorMessage = dwex.Message + "\n" + dwex.ErrorCode;
                if (OnResonseFromDevice != null)
                {
                    OnResonseFromDevice(Notification.CommandType.Write, simpleOperationResult.ErrorMessage, "");
                }
                if (OnExceptionOccurred != null)
                {
                    OnExceptionOccurred(simpleOperationResult.ErrorMessage);
                }
                simpleOperationResult.IsOperationSuccessful = false;
            }
            catch (Exception ex)
            {
                Logger.Log(ex, ex.Message);
            }
            return simpleOperationResult;
        }

        /// <summary>
        /// Reads from the device wirh SCPI commands
        /// </summary>
        /// <param name="scpiCommand"></param>
        /// <returns></returns>
        public ReadOperationResult ReadCommand(string scpiCommand)
        {
            // Query through QueryStringCommand, with no connect semaphore and no ErrorCheck flag.
            // It reports like Read, but a DeviceReadException message is used without its error
            // code.
            ReadOperationResult readOperationResult = new ReadOperationResult();
            try
            {
                scpiCommand = CheckForScpiChangesforPowerSeries(scpiCommand);
                // Cleaned the same way as in Read: trimmed and newlines removed when not empty.
                readOperationResult.DeviceValue = communication.QueryStringCommand(scpiCommand);

                if (!string.IsNullOrEmpty(readOperationResult.DeviceValue))
                {
                    readOperationResult.DeviceValue = readOperationResult.DeviceValue.Trim().Replace("\n", string.Empty);
                }

                readOperationResult.IsOperationSuccessful = true;
                OnResonseFromDevice(Notification.CommandType.Read, scpiCommand, readOperationResult.DeviceValue.Replace("\n", string.Empty));
                return readOperationResult;
            }
            catch (DeviceConnectionException dex)
            {
                Disconnect();
                IsSimulationMode = true;
                var currentModel = DeviceConfigurationService.DeviceDescriptionController.GetCurrentDeviceModel();
                communication.SetPowerModel(currentModel.ToDeviceIndetificationInfo());
                OnCommunicationLost(dex.Message);
            }
            catch (DeviceCommunicationException dcex)
            {
                Disconnect();
                IsSimulationMode = true;
                var currentModel = DeviceConfigurationService.DeviceDescriptionController.GetCurrentDeviceModel();
                communication.SetPowerModel(currentModel.ToDeviceIndetificationInfo());
                OnCommunicationLost(dcex.Message);
            }
            catch (DeviceReadException drex)
            {
                readOperationResult.ErrorMessage = drex.Message;
                readOperationResult.IsOperationSuccessful = false;
                if (OnResonseFromDevice != null)
                {
                    OnResonseFromDevice(Notification.CommandType.Write, readOperationResult.ErrorMessage, "");
                }
                if (OnExceptionOccurred != null)
                {
                    OnExceptionOccurred(readOperationResult.ErrorMessage);
                }
            }
            catch (Exception ex)
            {
                // For unexpected exceptions the connection is kept and the device's own error
                // state is inspected instead.
                var esr = 0;

                // An *ESR? reply that does not parse as an integer leaves esr at 0, so the error
                // queue is not read. Exceptions from these follow-up queries are not caught and
                // escape ReadCommand.
                var esrRead = communication.QueryString("*ESR?\n", false).Replace("\n", string.Empty);
                int.TryParse(esrRead, NumberStyles.Integer, CultureInfo.InvariantCulture, out esr);

                if (esr > 0)
                {
                    var errStr = communication.QueryString("SYST:ERROR?\n", false);
                    // A queue entry is reported only when it is non-empty, lacks "no error" in any
                    // case, and its code before the first comma is not "0". For example,
                    // "-113,\"Undefined header\"" is reported and "0,\"No error\"" is not.
                    if (!errStr.ToLowerInvariant().Contains("no error") && !string.IsNullOrEmpty(errStr))
                    {
                        if ((errStr.Split(',')[0]) != "0")
                        {
                            readOperationResult.ErrorMessage = errStr;
                            readOperationResult.IsOperationSuccessful = false;
                            if (OnResonseFromDevice != null)
                            {
                                OnResonseFromDevice(Notification.CommandType.Write, (readOperationResult.ErrorMessage), "");
                            }
                            if (OnExceptionOccurred != null)
                            {
                                OnExceptionOccurred(readOperationResult.ErrorMessage);
                            }
                        }
                    }
                }

                // The original exception is logged whether or not a device error was found.
                Logger.Log(ex, ex.Message);
            }
            return readOperationResult;
        }
        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the delegate to a local first, so a handler removed on another thread between the
        /// null check and the call cannot cause a null invocation.
        /// </summary>
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        private static Semaphore _readSemaphore = new Semaphore(1, 1);
        private static Semaphore _writeSemaphore = new Semaphore(1, 1);
        DateTime _writeDateTime = DateTime.Now;

        /// <summary>
        /// Pass-through to the transport; the boolean result is whatever the active transport
        /// returns.
        /// </summary>
        public bool EnableLocalRemote(bool IsRemote)
        {
            return communication.EnableLocalRemote(IsRemote);
        }

        public List<string> GetSerialResources()
        {
            // Forces a new real transport before enumerating ports, which discards the current
            // transport object, including any simulator configured with SetPowerModel.
            IsSimulationMode = false;
            return communication.GetSerialResources();
        }

        /// <summary>
        /// Same transport swap as GetSerialResources, for GPIB resources.
        /// </summary>
        public List<string> GetGPIBResources()
        {
            IsSimulationMode = false;
            return communication.GetGPIBResources();
        }

        /// <summary>
        /// Converts the model to identification info and applies it to the current transport only;
        /// a later mode switch creates a transport without it.
        /// </summary>
        public void SetPowerSeriesModel(DeviceModel deviceModel)
        {
            communication.SetPowerModel(deviceModel.ToDeviceIndetificationInfo());
        }


        /// <summary>
        /// Returns true if the device's error queue held any entry, draining the queue in the
        /// process. It runs only when the *esr? reply parses as an integer, zero included;
        /// otherwise it returns false without reading the queue.
        /// </summary>
        public bool CheckforErrorsinPowerSource()
        {
            bool bErroroccured = false;
            string strEsr = communication.QueryString("*esr?", false);

            var esr = 0;
            if (int.TryParse(strEsr, NumberStyles.Integer, CultureInfo.InvariantCulture, out esr))
            {
                bool BlNoerrorsInList = false;
                // Reads SYST:ERROR? repeatedly and stops only when a reply contains "no error",
                // ignoring case. A device that never returns such a reply keeps this loop running.
                do
                {
                    var resp = communication.QueryString("SYST:ERROR?", false).ToLowerInvariant();
                    if (resp.Contains("no error"))
                    {
                        BlNoerrorsInList = true;
                    }
                    else
                    {
                        bErroroccured = true;
                    }
                } while (!BlNoerrorsInList);
            }
            return bErroroccured;
        }

        /// <summary>
        /// Every read and write path except ReadDeviceOptions and CheckforErrorsinPowerSource
        /// passes its command through here before sending.
        /// </summary>
        public string CheckForScpiChangesforPowerSeries(string scpiCommand)
        {
            string productRange = this.ProductRange;

            // The command is returned exactly as passed; ProductRange is read but does not affect
            // the result.
            return scpiCommand;
        }

        /// <summary>
        /// The same fallback the error handlers use, available to callers: new simulator, current
        /// model applied to it, and ProductRange taken from that model.
        /// </summary>
        public void SetToSimulation()
        {
            IsSimulationMode = true;
            var currentModel = DeviceConfigurationService.DeviceDescriptionController.GetCurrentDeviceModel();
            communication.SetPowerModel(currentModel.ToDeviceIndetificationInfo());
            ProductRange = currentModel.ProductRangeID;
        }

        /// <summary>
        /// Applies to the current transport only; a later change of IsSimulationMode creates a new
        /// transport that does not carry this timeout.
        /// </summary>
        public void SetConnectionTimeout(int timeout)
        {
            communication.SetConnectionTimeout(timeout);
        }

        /// <summary>
        /// Reads the timeout from whichever transport is active, so the value can differ right
        /// after a mode switch.
        /// </summary>
        public int GetConnectionTimeout()
        {
           return communication.GetConnectionTimeout();
        }
    }
}
