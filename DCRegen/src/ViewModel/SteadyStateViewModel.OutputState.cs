/*
 * Sends user changes to the output state and regulation delay to the device as SCPI commands, and
 * applies settings read back from the device to the selected module's model. User edits arrive
 * through the two PropertyChanged handlers. Values read from the device pass through the
 * UpdateValue overloads, which set IsJustRead on the affected items while assigning them, so the
 * output-state handler sees the flag and does not write the value back. The output-state handler
 * does its device I/O on a thread-pool task and sends alert dialogs to the UI dispatcher. In
 * battery simulator, battery test and PV simulator modes, turning the output on requires a loaded
 * profile, sequence or curve; on demo devices it also seeds simulated readings.
 */
#region Using Directives
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using Telerik.Windows.Diagrams.Core;
using DCRegen.Models;
using DeviceCommunication;
using DeviceCommunication.Logging;
using DCRegen.Utility;
using System.Windows.Media.Animation;
using System.Security.Cryptography;
#endregion

namespace DCRegen.ViewModel
{
    public partial class SteadyStateViewModel : ViewModelBase
    {
        #region Commands
        /// <summary>
        /// Acts only on changes to Value whose IsJustRead flag is false, so values set by
        /// UpdateValue do not cause a device write. The work runs on a task, so the handler returns
        /// before the command is sent.
        /// </summary>
        private void OutputState_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value" && !SelectedDevice.Module.OutputState.IsJustRead)
            {
                OutputStateChangedResetCounter = 0;
                OutputStateChanged = true;

                // Everything inside runs on a thread-pool thread. RadWindow alerts are therefore
                // raised through Application.Current.Dispatcher.Invoke, and any exception,
                // including a failed write or a missing simulation parameter, is caught and logged
                // by the catch below instead of reaching the caller.
                Task.Run(() =>
                {
                    try
                    {
                        // Switching off is checked before the operating mode, so OFF is sent in
                        // every mode, even when no profile, sequence or curve is loaded. In this
                        // branch the ternary always yields OFF.
                        if (SelectedDevice.Module.OutputState.Value == false)
                        {
                            // The command text is the SetSCPICommand string for OutputState
                            // followed by a space and ON or OFF.
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.OutputState, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + (SelectedDevice.Module.OutputState.Value ? "ON" : "OFF"));
                        }
                        else if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.BATSIM)
                        {
                            // In battery simulator mode, ON is sent only when a profile is both
                            // selected and loaded. Otherwise an alert is shown and no command is
                            // written.
                            if (SelectedDevice.Module.BatterySimDeviceModel.IsProfileSelected)
                            {
                                if (SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileLoaded == true)
                                {
                                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.OutputState, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + (SelectedDevice.Module.OutputState.Value ? "ON" : "OFF"));

                                    // On a demo device, the profile run is started or stopped
                                    // locally through the profile commands after the write.
                                    if (SelectedDevice.IsDemoDevice)// === DEMO CODE ===
                                    {
                                        if (SelectedDevice.Module.OutputState.Value)
                                            OnRunProfileCommand();
                                        else
                                            OnStopProfileCommand();
                                    }
                                }
                                else
                                    Application.Current.Dispatcher.Invoke(new Action(() =>
                                    {
                                        RadWindow.Alert(new DialogParameters { Content = "Battery profile not Loaded.!" + Environment.NewLine + "Load the Battery and Turn ON the Output", Owner = Application.Current.MainWindow });
                                    }));
                            }
                            else
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    RadWindow.Alert(new DialogParameters { Content = "Battery profile not Selected.!" + Environment.NewLine + "Select a Battery and load to Turn ON the Output", Owner = Application.Current.MainWindow });
                                }));
                        }
                        else if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.BATTEST)
                        {
                            // In battery test mode, the profile must be selected and loaded. The
                            // loaded check reads BatterySimProfileLoaded on the battery test
                            // model.
                            if (SelectedDevice.Module.BatteryTestDeviceModel.IsProfileSelected)
                            {
                                if (SelectedDevice.Module.BatteryTestDeviceModel.BatterySimProfileLoaded == true)
                                {
                                    // The Standard type sends the command at once. The Sequence
                                    // type also requires the sequence view and the sequence to be
                                    // loaded. Any other operating type sends nothing.
                                    if (SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestOperatingType.ModeEnum == BatteryTestOperatingTypeEnum.Standard)
                                    {
                                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.OutputState, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + (SelectedDevice.Module.OutputState.Value ? "ON" : "OFF"));

                                        // Demo seeding looks up simulation parameters by
                                        // ParameterName. ToArray()[0] throws when a name is
                                        // missing, and that exception ends up in the catch below.
                                        // Values are stored as text using the current culture.
                                        if ((SelectedDevice.IsDemoDevice) && SelectedDevice.Module.OutputState.Value)// === DEMO CODE ===
                                            {
                                            // Restarts the demo elapsed-time count from zero and
                                            // marks the simulated test status as Running.
                                            DemoBatTestET = 0;
                                            SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.BatTestTimeElapsed.ToString()).ToArray()[0].Value = DemoBatTestET.ToString();
                                            SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.BatteryTestStatus.ToString()).ToArray()[0].Value = "Running";

                                            // Computes the starting state of charge as a
                                            // percentage of the capacity limit. For example,
                                            // InitialCapacity 20 and BatCapacityLimit 100 give 20.
                                            // Because this is double division, a zero limit yields
                                            // Infinity or NaN instead of an exception.
                                            double soc = ((SelectedDevice.Module.BatteryTestDeviceModel.InitialCapacity.Value * 100) / SelectedDevice.Module.BatteryTestDeviceModel.BatCapacityLimit.Value);
                                            SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.MeasSOC.ToString()).ToArray()[0].Value = soc.ToString();
                                            DemoCapacity = SelectedDevice.Module.BatteryTestDeviceModel.InitialCapacity.Value;
                                            DemoBatCurrent = SelectedDevice.Module.BatteryTestDeviceModel.ChargeCurrent.Value;
                                            // DeltaVoltage holds the battery's voltage span and is
                                            // kept in a field, not a local.
                                            DeltaVoltage = SelectedDevice.Module.BatteryTestDeviceModel.BatVoltageMax.Value - SelectedDevice.Module.BatteryTestDeviceModel.BatVoltageMin.Value;
                                            // Places the simulated voltage linearly between the
                                            // minimum and maximum voltages. For example, a minimum
                                            // of 10 V and a maximum of 14 V give a DeltaVoltage of
                                            // 4; at an SOC of 20 the result is 10 + 4 × 0.2 = 10.8
                                            // V.
                                            double volt = SelectedDevice.Module.BatteryTestDeviceModel.BatVoltageMin.Value + (DeltaVoltage * (soc / 100.0));
                                            SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.Voltage.ToString()).ToArray()[0].Value = volt.ToString();
                                            // The simulated current is the charge current in
                                            // Charge mode and the discharge current in any other
                                            // battery mode.
                                            if (SelectedDevice.Module.BatteryTestDeviceModel.BatteryMode.ModeEnum == BatteryTestOperatingModeEnum.Charge)
                                            {
                                                SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.Current.ToString()).ToArray()[0].Value = SelectedDevice.Module.BatteryTestDeviceModel.ChargeCurrent.Value.ToString();
                                            }
                                            else
                                            {
                                                SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.Current.ToString()).ToArray()[0].Value = SelectedDevice.Module.BatteryTestDeviceModel.DischargeCurrent.Value.ToString();
                                            }
                                        }
                                    }
                                    else if (SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestOperatingType.ModeEnum == BatteryTestOperatingTypeEnum.Sequence)
                                    {
                                        // Both flags must be true. When either is false, the alert
                                        // is shown and no command is sent.
                                        if (SelectedDevice.Module.BatteryTestDeviceModel.SequenceViewLoaded == true && SelectedDevice.Module.BatteryTestDeviceModel.BatSeqLoaded == true)
                                        {
                                            // Each row's Status is cleared before the output
                                            // command is written.
                                            SelectedDevice.Module.BatteryTestDeviceModel.TestSequenceTableParams.ForEach(x =>
                                            {
                                                x.Status = "";
                                            });
                                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.OutputState, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + (SelectedDevice.Module.OutputState.Value ? "ON" : "OFF"));
                                        }
                                        else
                                            Application.Current.Dispatcher.Invoke(new Action(() =>
                                            {
                                                RadWindow.Alert(new DialogParameters { Content = "Battery Sequence not Loaded.!" + Environment.NewLine + "Load battery sequence and turn ON the output", Owner = Application.Current.MainWindow });
                                            }));
                                    }
                                    // Runs after either type branch. In Sequence type with the
                                    // view loaded, the row statuses are cleared again, even when
                                    // the sequence was not loaded and only the alert was shown.
                                    if (SelectedDevice.Module.BatteryTestDeviceModel.SequenceViewLoaded == true && SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestOperatingType.ModeEnum == BatteryTestOperatingTypeEnum.Sequence)
                                    {
                                        SelectedDevice.Module.BatteryTestDeviceModel.TestSequenceTableParams.ForEach(x =>
                                        {
                                            x.Status = "";
                                        });
                                    }
                                }
                                else
                                {
                                    // The alert text is the same as in battery simulator mode when
                                    // a selected profile is not loaded.
                                    Application.Current.Dispatcher.Invoke(new Action(() =>
                                    {
                                        RadWindow.Alert(new DialogParameters { Content = "Battery profile not Loaded.!" + Environment.NewLine + "Load the Battery and Turn ON the Output", Owner = Application.Current.MainWindow });
                                    }));
                                }
                            }
                            else
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    RadWindow.Alert(new DialogParameters { Content = "Battery profile not Selected.!" + Environment.NewLine + "Select a Battery and load to Turn ON the Output", Owner = Application.Current.MainWindow });
                                }));
                        }
                        else if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.PVSIM)
                        {
                            // In PV simulator mode, ON is sent only when a curve is loaded.
                            if (SelectedDevice.Module.PVSIMDeviceModel.IsCurveLoaded == true)
                            {
                                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.OutputState, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + (SelectedDevice.Module.OutputState.Value ? "ON" : "OFF"));

                                if (SelectedDevice.IsDemoDevice)
                                {
                                    // On a demo device, the MPPT counter is reset and calVolt
                                    // starts at DisplayVoc. incVolt is one tenth of the gap
                                    // between Voc and Vmp; for example, Voc 40 and Vmp 30 give an
                                    // incVolt of 1.0.
                                    DemoMppt = 0;
                                    double vdif = DisplayVoc - DisplayVmp;
                                    incVolt = vdif / 10.0;
                                    calVolt = DisplayVoc;
                                }
                            }
                            else
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    RadWindow.Alert(new DialogParameters { Content = "Curve not Loaded.!" + Environment.NewLine + "Load the Curve and Turn ON the Output", Owner = Application.Current.MainWindow });
                                }));
                        }
                        else
                        {
                            // In every other operating mode, ON is sent with no preconditions.
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.OutputState, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + (SelectedDevice.Module.OutputState.Value ? "ON" : "OFF"));
                        }

                    }
                    catch (Exception ex)
                    {
                        // Only the exception message is logged. The stack trace is not kept.
                        Logger.Log(Logger.LogSeverity.Error, "Error While Output State Property Changed - " + ex.Message);
                    }
                    finally
                    {
                        // Clears the flag whether the write succeeded or failed.
                        SelectedDevice.Module.OutputState.IsJustRead = false;
                    }
                });

                // Also clears the flag on the calling thread right after the task is queued, so
                // this line can run before the task body starts.
                SelectedDevice.Module.OutputState.IsJustRead = false;
            }
        }
        /// <summary>
        /// Runs synchronously on the caller's thread. The delay is written, then read back from the
        /// device, and the value the device reports is stored through BackgroundUpdateValue.
        /// IsBackgroundUpdate is reset after every Value change, so a true flag skips exactly one
        /// write.
        /// </summary>
        private void RegDelay_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (SelectedDevice.Module.RegDelay.IsBackgroundUpdate == false)
                {
                    try
                    {
                        // Invariant culture keeps a dot as the decimal separator whatever the PC
                        // locale is. For example, 0.5 is sent as 0.5, never as 0,5.
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.OutputProtectionDelay, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.RegDelay.Value.ToString(CultureInfo.InvariantCulture));
                        SelectedDevice.Module.RegDelay.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.OutputProtectionDelay));
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(Logger.LogSeverity.Error, "Error While Regulation Delay Property Changed - " + ex.Message);
                    }
                }

                // Runs even when the write was skipped or failed, so a later user edit is sent.
                SelectedDevice.Module.RegDelay.IsBackgroundUpdate = false;
            }
        }
        #endregion

        #region === Device response ===
        /// <summary>
        /// Reads the output state from a numeric reply. Only exactly 1 maps to true; 0, 2 or NaN
        /// map to false. Setting IsJustRead around the assignment lets the check in
        /// OutputState_PropertyChanged skip this change.
        /// </summary>
        private void UpdateValue(double readValue, CommandNames command)
        {
            if (command == CommandNames.OutputState)
            {
                SelectedDevice.Module.OutputState.IsJustRead = true;
                SelectedDevice.Module.OutputState.Value = (readValue == 1);
                SelectedDevice.Module.OutputState.IsJustRead = false;
            }
        }
        /// <summary>
        /// Applies a text reply to whichever setting the command names. The locals start at NORMAL,
        /// Volt and Int, and these defaults are used when the reply text is not recognised.
        /// </summary>
        private void UpdateValue(string readValue, CommandNames command)
        {
            PolarityEnum polrelay = PolarityEnum.NORMAL;
            ExtRefSourceEnum extRefSource = ExtRefSourceEnum.Volt;
            ExtRefModeEnum extRefMode = ExtRefModeEnum.Int;

            if (command == CommandNames.OutputProtectionMode)
            {
                // The regulation mode is updated only when one is already set. Name and reply are
                // compared trimmed and case-insensitively, and when nothing matches the current
                // mode is kept. Every entry is flagged as just read during the swap.
                if (SelectedDevice.Module.RegMode != null)
                {
                    SelectedDevice.Module.RegModes.ForEach(x =>
                    {
                        x.IsJustRead = true;
                    });
                    SelectedDevice.Module.RegMode = SelectedDevice.Module.RegModes.FirstOrDefault(x => x.Name.ToString().ToLower() == readValue.Trim().ToLower()) ?? SelectedDevice.Module.RegMode;
                    SelectedDevice.Module.RegModes.ForEach(x =>
                    {
                        x.IsJustRead = false;
                    });
                    #region Update DIY Mode
                    // For CV with series resistance, the voltage limits and the resistance are
                    // refreshed from the device. The resistance's MinValue and MaxValue are set
                    // before its value is applied.
                    if (SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CVSerResistance)
                    {
                        SelectedDevice.Module.VoltHighLim.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageHighLim));
                        SelectedDevice.Module.VoltLowLim.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageLowLim));
                        SelectedDevice.Module.SeriesResistance.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.SeriesResistanceMin);
                        SelectedDevice.Module.SeriesResistance.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.SeriesResistanceMax);
                        SelectedDevice.Module.SeriesResistance.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.SeriesResistance));
                    }
                    #endregion
                }
            }
            else if (command == CommandNames.OutputProgType)
            {
                SelectedDevice.Module.ProgrammingTypes.ForEach(x => 
                    {
                        x.IsJustRead = true;
                    });
                // Matches when the lower-cased reply is contained in the enum name, and the first
                // match in list order wins. UpdateRegulationSettings runs before ProgrammingType
                // is assigned. An unmatched reply leaves the type unchanged.
                var progType = SelectedDevice.Module.ProgrammingTypes.FirstOrDefault(x => x.ModeEnum.ToString().ToLower().Contains(readValue.ToLower()));
                if (progType != null)
                {
                    UpdateRegulationSettings(progType.ModeEnum);
                    SelectedDevice.Module.ProgrammingType = progType;
                }
                SelectedDevice.Module.ProgrammingTypes.ForEach(x =>
                {
                    x.IsJustRead = false;
                });
                // The regulation mode list box is flagged for update even when no programming type
                // matched.
                updateRegulationModeListbox.Update = true;

            }
            else if (command == CommandNames.PolarityRelay)
            {
                polrelay = PolarityEnum.NORMAL;
                // Prefix-style substring checks on the trimmed, upper-cased reply. Anything that
                // is neither NORM nor INVE leaves the polarity at NORMAL.
                if (readValue.ToUpper().Trim().Contains("NORM"))
                {
                    polrelay = PolarityEnum.NORMAL;
                }
                else if (readValue.ToUpper().Trim().Contains("INVE"))
                {
                    polrelay = PolarityEnum.INVERT;
                }
                // Both the current selection and the new entry are flagged before the swap.
                // Afterwards only the new selection is cleared.
                SelectedDevice.Module.PolarityState.IsJustRead = true;
                SelectedDevice.Module.PolarityStates.FirstOrDefault(x => x.ModeEnum == polrelay).IsJustRead = true;
                SelectedDevice.Module.PolarityState = SelectedDevice.Module.PolarityStates.FirstOrDefault(x => x.ModeEnum == polrelay);

                SelectedDevice.Module.PolarityState.IsJustRead = false;
            }
            else if (command == CommandNames.OutputState)
            {
                SelectedDevice.Module.OutputState.IsJustRead = true;
                // The text is upper-cased but not trimmed, so only ON in any letter case gives
                // true. Anything else, including 1 or ON with trailing whitespace, gives false.
                SelectedDevice.Module.OutputState.Value = (readValue.ToUpper() == "ON") ? true : false;
                SelectedDevice.Module.OutputState.IsJustRead = false;
            }

            // These checks are separate ifs rather than else-ifs, but each compares against a
            // different command, so at most one of them runs. Matching is exact on trimmed,
            // upper-cased text, and unknown text falls back to Volt.
            if (command == CommandNames.ExtVoltageRefSource)
            {
                if (readValue.ToUpper().Trim() == "VOLT")
                {
                    extRefSource = ExtRefSourceEnum.Volt;
                }
                else if (readValue.ToUpper().Trim() == "CURR")
                {
                    extRefSource = ExtRefSourceEnum.Curr;
                }
                SelectedDevice.Module.ExtRef.VoltExtRefSource.IsJustRead = true;
                SelectedDevice.Module.ExtRef.VoltExtRefSources.FirstOrDefault(x => x.ModeEnum == extRefSource).IsJustRead = true;
                SelectedDevice.Module.ExtRef.VoltExtRefSource = SelectedDevice.Module.ExtRef.VoltExtRefSources.FirstOrDefault(x => x.ModeEnum == extRefSource);
                // Entries other than the new selection get their flag cleared. The selected one is
                // cleared on the line after.
                SelectedDevice.Module.ExtRef.VoltExtRefSources.Where(x => x.ModeEnum != extRefSource).ToList().ForEach(x => { x.IsJustRead = false; });

                SelectedDevice.Module.ExtRef.VoltExtRefSource.IsJustRead = false;
            }
            if (command == CommandNames.ExtVoltageRefMode)
            {
                // Unknown text leaves the mode at Int.
                extRefMode = ExtRefModeEnum.Int;
                if (readValue.ToUpper().Trim() == "INT")
                {
                    extRefMode = ExtRefModeEnum.Int;
                }
                else if (readValue.ToUpper().Trim() == "EXT")
                {
                    extRefMode = ExtRefModeEnum.Ext;
                }
                SelectedDevice.Module.ExtRef.VoltExtRefMode.IsJustRead = true;
                SelectedDevice.Module.ExtRef.VoltExtRefModes.FirstOrDefault(x => x.ModeEnum == extRefMode).IsJustRead = true;
                SelectedDevice.Module.ExtRef.VoltExtRefMode = SelectedDevice.Module.ExtRef.VoltExtRefModes.FirstOrDefault(x => x.ModeEnum == extRefMode);
                SelectedDevice.Module.ExtRef.VoltExtRefMode.IsJustRead = false;
                // Same end state as the source case: every entry ends with IsJustRead false. Here
                // the selected entry is cleared first.
                SelectedDevice.Module.ExtRef.VoltExtRefModes.Where(x => x.ModeEnum != extRefMode).ToList().ForEach(x => { x.IsJustRead = false; });
            }

            // Same exact-text mapping for the current reference source. Unrecognised text falls
            // back to Volt.
            if (command == CommandNames.ExtCurrentRefSource)
            {
                if (readValue.ToUpper().Trim() == "VOLT")
                {
                    extRefSource = ExtRefSourceEnum.Volt;
                }
                else if (readValue.ToUpper().Trim() == "CURR")
                {
                    extRefSource = ExtRefSourceEnum.Curr;
                }
                SelectedDevice.Module.ExtRef.CurrExtRefSource.IsJustRead = true;
                SelectedDevice.Module.ExtRef.CurrExtRefSources.FirstOrDefault(x => x.ModeEnum == extRefSource).IsJustRead = true;
                SelectedDevice.Module.ExtRef.CurrExtRefSource = SelectedDevice.Module.ExtRef.CurrExtRefSources.FirstOrDefault(x => x.ModeEnum == extRefSource);
                SelectedDevice.Module.ExtRef.CurrExtRefSources.Where(x => x.ModeEnum != extRefSource).ToList().ForEach(x => { x.IsJustRead = false; });

                SelectedDevice.Module.ExtRef.CurrExtRefSource.IsJustRead = false;
            }

            // extRefMode still holds its initial Int here, because only one command branch runs
            // per call.
            if (command == CommandNames.ExtCurrRefMode)
            {
                if (readValue.ToUpper().Trim() == "INT")
                {
                    extRefMode = ExtRefModeEnum.Int;
                }
                else if (readValue.ToUpper().Trim() == "EXT")
                {
                    extRefMode = ExtRefModeEnum.Ext;
                }
                SelectedDevice.Module.ExtRef.CurrExtRefMode.IsJustRead = true;
                SelectedDevice.Module.ExtRef.CurrExtRefModes.FirstOrDefault(x => x.ModeEnum == extRefMode).IsJustRead = true;
                SelectedDevice.Module.ExtRef.CurrExtRefMode = SelectedDevice.Module.ExtRef.CurrExtRefModes.FirstOrDefault(x => x.ModeEnum == extRefMode);
                SelectedDevice.Module.ExtRef.CurrExtRefMode.IsJustRead = false;
                SelectedDevice.Module.ExtRef.CurrExtRefModes.Where(x => x.ModeEnum != extRefMode).ToList().ForEach(x => { x.IsJustRead = false; });
            }

            if (command == CommandNames.VoltProtProgMode)
            {
                if (readValue.ToUpper().Trim() == "INT")
                {
                    extRefMode = ExtRefModeEnum.Int;
                }
                else if (readValue.ToUpper().Trim() == "EXT")
                {
                    extRefMode = ExtRefModeEnum.Ext;
                }
            }
        }
        #endregion

        #region === XAML interactions ===
        /// <summary>
        /// Refresh reads every setting from the device again through ReadSettings.
        /// </summary>
        private void OnRefresh()
        {
            ReadSettings();
        }
        #endregion
        /// <summary>
        /// Saves to the slot chosen by SaveRecallSelectedIndex.
        /// </summary>
        private void OnSaveSteadyStateToDevice(String parameter)
        {
            SaveSteadyStateToDevice(SaveRecallSelectedIndex);
        }

    }
}
