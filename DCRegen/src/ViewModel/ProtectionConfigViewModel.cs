/*
 * Reads protection and configuration settings from a device on a background worker and loads them
 * into the selected device's module model. ReadSettings sends a loading message over the
 * weak-reference messenger and starts the worker. The worker subscribes to module property changes
 * and runs readConfigData, and on completion a second message ends the loading state.
 * readConfigData reads numeric limits and values through ReadValue, then passes text replies to
 * UpdateValue, which maps them onto enum-keyed option lists in the module. Remote inhibit type is
 * read before state because the state parsing depends on the type already selected.
 */
using CommunityToolkit.Mvvm.Messaging;
using DCRegen.Models;
using DCRegen.Utility;
using DeviceCommunication.Logging;
using System;
using System.Linq;

namespace DCRegen.ViewModel
{
    /// <summary>
    /// Holds one device for its lifetime; every read and update goes through SelectedDevice.Module,
    /// so the device and its module must be non-null before ReadSettings or Loaded runs.
    /// </summary>
    public class ProtectionConfigViewModel : Telerik.Windows.Controls.ViewModelBase
    {
        private DeviceModel _selectedDevice;
        public DeviceModel SelectedDevice
        {
            get
            {
                return _selectedDevice;
            }
            set
            {
                _selectedDevice = value;
                RaisePropertyChanged("SelectedDevice");
            }
        }
        /// <summary>
        /// One worker per view model; its IsBusy flag is what keeps reads from overlapping.
        /// </summary>
        readonly System.ComponentModel.BackgroundWorker readSettingsworker = new System.ComponentModel.BackgroundWorker();
        private readonly ReadValue ReadValue = new ReadValue();
        private UpdateOutputSense UpdateOutputSense;
        private UpdateIsolationPolRelay UpdateIsolationPolRelay;
        private UpdateRemoteInhibitState UpdateRemoteInhibitState;
        private UpdateRemoteInhibitType UpdateRemoteInhibitType;
        private UpdateRemoteInhibitMode UpdateRemoteInhibitMode;
        /// <summary>
        /// Worker handlers are attached here once, so repeated ReadSettings calls reuse the same
        /// wiring.
        /// </summary>
        public ProtectionConfigViewModel(DeviceModel device)
        {
            SelectedDevice = device;
            readSettingsworker!.DoWork += new System.ComponentModel.DoWorkEventHandler(ReadResettingsworker_DoWork);
            readSettingsworker!.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(ReadResettingsworker_RunWorkerCompleted);
        }

        public void Loaded()
        {
            SelectedDevice!.Module!.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Module_PropertyChanged);
        }

        /// <summary>
        /// Removing a new delegate over the same method detaches the handler that Loaded added,
        /// because delegates compare equal by target and method.
        /// </summary>
        public void UnLoaded()
        {
            SelectedDevice!.Module!.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(Module_PropertyChanged);
        }

        /// <summary>
        /// Runs after DoWork returns, including when readConfigData has caught and logged an error,
        /// so the loading state is always cleared.
        /// </summary>
        private void ReadResettingsworker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem { IsLoading = false, CanDemoDeviceLoad = true });
        }

        /// <summary>
        /// Runs on the worker thread: subscribes to module changes, then performs the whole device
        /// read.
        /// </summary>
        private void ReadResettingsworker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            Loaded();
            readConfigData();
        }
        /// <summary>
        /// A call made while a read is still running is dropped without queuing, and no loading
        /// message is sent for it.
        /// </summary>
        public void ReadSettings()
        {
            if (!readSettingsworker.IsBusy)
            {
                WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem { IsLoading = true, CanDemoDeviceLoad = false });
                readSettingsworker.RunWorkerAsync();
            }

        }
        /// <summary>
        /// Order matters: numeric limits first, then sample counts, then the enum-backed settings.
        /// Remote inhibit mode gates whether type and state are read, and type must precede state.
        /// </summary>
        public void readConfigData()
        {
            try
            {
                // For each of OVP, OCP_Positive and OCP_Negative, MinValue and MaxValue are
                // assigned before the current value, so the value arrives after its bounds are
                // set.
                SelectedDevice!.Module!.OVP!.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageProtectionMin);
                SelectedDevice!.Module!.OVP!.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageProtectionMax);
                SelectedDevice!.Module!.OVP!.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageProtection));

                SelectedDevice!.Module!.OCP_Positive!.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentProtectionPosMin);
                SelectedDevice!.Module!.OCP_Positive!.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentProtectionPosMax);
                SelectedDevice!.Module!.OCP_Positive!.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentProtectionPos));

                SelectedDevice!.Module!.OCP_Negative!.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentProtectionNegMin);
                SelectedDevice!.Module!.OCP_Negative!.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentProtectionNegMax);
                SelectedDevice!.Module!.OCP_Negative!.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentProtectionNeg));

                // IsJustRead is raised before each sample count's Value is assigned, so the
                // assignment is made with the flag set.
                SelectedDevice!.Module!.VoltMeasSamples!.IsJustRead = true;
                SelectedDevice!.Module!.VoltMeasSamples.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.MeasSamplesVolt);
                SelectedDevice!.Module!.CurrMeasSamples!.IsJustRead = true;
                SelectedDevice!.Module!.CurrMeasSamples.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.MeasSamplesCurr);

                string readRemoteInhibitMode = ReadValue.ReadString(SelectedDevice, CommandNames.RemoteInhibitMode);
                UpdateValue(readRemoteInhibitMode, CommandNames.RemoteInhibitMode);

                // Case-insensitive substring test: a reply "OFF" skips the type and state reads,
                // while a numeric "0" has no "off" in it, so type and state are still read.
                if (readRemoteInhibitMode.ToLowerInvariant().Contains("off".ToLowerInvariant()) != true)
                {
                    string readRemoteInhibitType = ReadValue.ReadString(SelectedDevice, CommandNames.RemoteInhibitType);
                    UpdateValue(readRemoteInhibitType, CommandNames.RemoteInhibitType);
                    // Type and state options are enabled only on this path; when mode is off they
                    // are left as they were.
                    SelectedDevice.Module!.RemoteInhibitType!.IsEnabled = true;
                    string readRemoteInhibitState = ReadValue.ReadString(SelectedDevice, CommandNames.RemoteInhibitState);
                    UpdateValue(readRemoteInhibitState, CommandNames.RemoteInhibitState);
                    // UpdateValue for state clears IsEnabled on every state option, so this line
                    // re-enables the one just selected.
                    SelectedDevice.Module!.RemoteInhibitState!.IsEnabled = true;
                }
                string readOutPutSense = ReadValue.ReadString(SelectedDevice, CommandNames.OutputSense);
                UpdateValue(readOutPutSense, CommandNames.OutputSense);

                // A model ID equal to "MIB15003040", compared in upper case, marks the device as
                // ERDA and skips the isolation relay read; every other model reads it.
                if (SelectedDevice.DeviceInfo!.ModelID!.ToUpper() != "MIB15003040".ToUpper())
                {
                    SelectedDevice.IsERDADevice = false;
                    string readIsolationRelay = ReadValue.ReadString(SelectedDevice, CommandNames.IsolationRelay);
                    UpdateValue(readIsolationRelay, CommandNames.IsolationRelay);
                }
                else
                {
                    SelectedDevice.IsERDADevice = true;
                }

            }
            catch (Exception ex)
            {
                // Any failure ends the remaining reads; values assigned before the exception stay
                // in the module, and only the message is logged.
                Logger.Log(Logger.LogSeverity.ERROR, ex.Message);
            }
        }

        public void OutputSensesUIUpdate()
        {
        }
        public void IsolationPolRelayUIUpdate()
        {
        }
        public void RemoteInhibitModeUIUpdate()
        {
        }
        public void RemoteInhibitTypeUIUpdate()
        {
        }
        public void RemoteInhibitStateUIUpdate()
        {
        }
        private void Module_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Maps a reply to an enum for one command, then selects the matching option in the
        /// module's list. A reply matching no branch keeps the default set below; for example, mode
        /// "3" selects LIVE.
        /// </summary>
        private void UpdateValue(string response, CommandNames command)
        {
            // Defaults used when a reply is not recognized: LIVE, ACTIVESOURCE, LOW, DISABLE and
            // LOCAL.
            RemoteInhibitModeEnum remoteMode = RemoteInhibitModeEnum.LIVE;
            RemoteInhibitTypeEnum remoteType = RemoteInhibitTypeEnum.ACTIVESOURCE;
            RemoteInhibitStateEnum remoteState = RemoteInhibitStateEnum.LOW;
            IsolationRelayEnum isolationrelay = IsolationRelayEnum.DISABLE;
            OutputSenseEnum sense = OutputSenseEnum.LOCAL;

            if (command == CommandNames.RemoteInhibitMode)
            {
                // Each value is accepted as its numeric code or its word, the word compared
                // exactly after upper-casing: "2" or "latching" give LATCHING.
                if (response == "2" || response.ToUpper() == "LATCHING")
                {
                    remoteMode = RemoteInhibitModeEnum.LATCHING;
                }
                else if (response == "1" || response.ToUpper() == "LIVE")
                {
                    remoteMode = RemoteInhibitModeEnum.LIVE;
                }
                else if (response == "0" || response.ToUpper() == "OFF")
                {
                    remoteMode = RemoteInhibitModeEnum.OFF;
                }

                // IsJustRead is set on every mode option, the selection is made, then the flag is
                // cleared on all of them.
                SelectedDevice!.Module!.RemoteInhibitModes!.ForEach(x => x.IsJustRead = true);
                SelectedDevice!.Module!.RemoteInhibitMode = SelectedDevice!.Module!.RemoteInhibitModes!.FirstOrDefault(x => x.ModeEnum == remoteMode);
                SelectedDevice!.Module!.RemoteInhibitModes!.ForEach(x => x.IsJustRead = false);
            }


            if (command == CommandNames.RemoteInhibitType)
            {
                if (response == "1" || response.ToUpper() == "ACTIVE SOURCE")
                {
                    remoteType = RemoteInhibitTypeEnum.ACTIVESOURCE;
                }
                else if (response == "0" || response.ToUpper() == "CONTACT CLOSURE")
                {
                    remoteType = RemoteInhibitTypeEnum.CONTACTCLOSURE;
                }
                SelectedDevice!.Module!.RemoteInhibitTypes!.ForEach(x => x.IsJustRead = true);
                SelectedDevice!.Module!.RemoteInhibitType = SelectedDevice!.Module!.RemoteInhibitTypes!.FirstOrDefault(x => x.ModeEnum == remoteType);
                SelectedDevice!.Module!.RemoteInhibitTypes!.ForEach(x => x.IsJustRead = false);
                // The selected type decides which states apply: ACTIVESOURCE makes HIGH and LOW
                // applicable; any other type makes OPEN and CLOSE applicable, and the rest not.
                if (SelectedDevice!.Module!.RemoteInhibitType!.ModeEnum == RemoteInhibitTypeEnum.ACTIVESOURCE)
                {
                    SelectedDevice!.Module!.RemoteInhibitStates!.ForEach(x => { if ((x.ModeEnum == RemoteInhibitStateEnum.HIGH) || (x.ModeEnum == RemoteInhibitStateEnum.LOW)) { x.IsApplicable = true; } else { x.IsApplicable = false; } });
                }
                else
                {
                    SelectedDevice!.Module!.RemoteInhibitStates!.ForEach(x => { if ((x.ModeEnum == RemoteInhibitStateEnum.OPEN) || (x.ModeEnum == RemoteInhibitStateEnum.CLOSE)) { x.IsApplicable = true; } else { x.IsApplicable = false; } });
                }
            }
            if (command == CommandNames.RemoteInhibitState)
            {
                // The same code means different states by type: "1" is HIGH for ACTIVESOURCE and
                // CLOSE otherwise. Words here are matched by substring, so "HIGH LEVEL" also gives
                // HIGH.
                if (SelectedDevice!.Module!.RemoteInhibitType!.ModeEnum == RemoteInhibitTypeEnum.ACTIVESOURCE)
                {
                    if (response == "1" || response.ToUpper().Contains("HIGH"))
                    {
                        remoteState = RemoteInhibitStateEnum.HIGH;
                    }
                    else if (response == "0" || response.ToUpper().Contains("LOW"))
                    {
                        remoteState = RemoteInhibitStateEnum.LOW;
                    }
                }
                else
                {
                    if (response == "1" || response.ToUpper().Contains("CLOSE"))
                    {
                        remoteState = RemoteInhibitStateEnum.CLOSE;
                    }
                    else if (response == "0" || response.ToUpper().Contains("OPEN"))
                    {
                        remoteState = RemoteInhibitStateEnum.OPEN;
                    }
                }
                // Uses IsEnabled rather than IsJustRead: every state option is enabled for the
                // assignment and disabled afterwards.
                SelectedDevice!.Module!.RemoteInhibitStates!.ForEach(x => x.IsEnabled = true);
                SelectedDevice!.Module!.RemoteInhibitState = SelectedDevice!.Module!.RemoteInhibitStates!.FirstOrDefault(x => x.ModeEnum == remoteState);
                SelectedDevice!.Module!.RemoteInhibitStates!.ForEach(x => x.IsEnabled = false);
            }
            if (command == CommandNames.IsolationRelay)
            {
                // DISABLE is tested first because "DISABLE" contains "ENABLE"; testing ENABLE
                // first would map a "DISABLE" reply to ENABLE.
                if (response == "0" || response.ToUpper().Trim().Contains("DISABLE"))
                {
                    isolationrelay = IsolationRelayEnum.DISABLE;
                }
                else if (response == "1" || response.ToUpper().Trim().Contains("ENABLE"))
                {
                    isolationrelay = IsolationRelayEnum.ENABLE;
                }
                // The flag is raised on the current and the new selection, and both flags are
                // cleared afterwards.
                var previousIsolationRelay = SelectedDevice!.Module!.IsolationRelay;
                SelectedDevice!.Module!.IsolationRelay!.IsJustRead = true;
                SelectedDevice!.Module!.IsolationRelayList!.FirstOrDefault(x => x.ModeEnum == isolationrelay)!.IsJustRead = true;
                SelectedDevice!.Module!.IsolationRelay = SelectedDevice!.Module!.IsolationRelayList!.FirstOrDefault(x => x.ModeEnum == isolationrelay);
                SelectedDevice!.Module!.IsolationRelay!.IsJustRead = false;
                previousIsolationRelay!.IsJustRead = false;
            }
            if (command == CommandNames.OutputSense)
            {
                // Besides LOCAL and REMOTE, the words OFF and ON are accepted, matched exactly
                // after upper-casing.
                if (response == "0" || response.ToUpper() == "LOCAL" || response.ToUpper() == "OFF")
                {
                    sense = OutputSenseEnum.LOCAL;
                }
                else if (response == "1" || response.ToUpper() == "REMOTE" || response.ToUpper() == "ON")
                {
                    sense = OutputSenseEnum.REMOTE;
                }
                // The previous selection is kept so its IsJustRead flag can be cleared after the
                // new option replaces it; when both are the same object, clearing it twice changes
                // nothing.
                var previousOutputSense = SelectedDevice!.Module!.OutputSense;
                SelectedDevice!.Module!.OutputSense!.IsJustRead = true;
                SelectedDevice!.Module!.OutputSenses!.FirstOrDefault(x => x.ModeEnum == sense)!.IsJustRead = true;
                SelectedDevice!.Module!.OutputSense = SelectedDevice!.Module!.OutputSenses!.FirstOrDefault(x => x.ModeEnum == sense);
                SelectedDevice!.Module!.OutputSenses!.FirstOrDefault(x => x.ModeEnum == sense)!.IsJustRead = false;
                SelectedDevice!.Module!.OutputSense!.IsJustRead = false;
                previousOutputSense!.IsJustRead = false;
            }


        }
    }
}
