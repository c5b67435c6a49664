/*
 * Sends the battery simulation settings edited in the view model to the selected device and reads
 * each value back, so the UI shows what the device accepted. Each handler reacts to a "Value"
 * change on one parameter object and writes a SCPI set command built by SetSCPICommand, with the
 * value formatted in invariant culture. It then sets IsJustRead before assigning the read-back
 * value, so a nested change notification does not write again, and clears the flag at the end.
 * Some handlers also refresh derived data or, on demo devices, send a BatSimLoad 0 command.
 * Selecting a model type or a profile follows the same write-and-read-back pattern, but matches
 * the device's string answer against local lists; a profile change also reloads the settings on a
 * background task while loading messages are broadcast. A single table-data window is reused until
 * it is closed.
 */
using CommunityToolkit.Mvvm.Messaging;
using DCRegen.Controls;
using DeviceCommunication.Logging;
using DCRegen.Models;
using DCRegen.Utility;
using DCRegen.Views;
using System;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.ComponentModel;
using System.Xml.Serialization;
using Telerik.Windows.Controls;

namespace DCRegen.ViewModel
{
    public partial class SteadyStateViewModel : ViewModelBase
    {
        #region Battery Simulation
        /// <summary>
        /// Writes the selected battery model type to the device, then replaces BatterySimModel with
        /// the entry in BatterySimModels whose Name matches the device's answer. A demo device gets
        /// the enum name as text plus a BatSimLoad 0 command. A real device gets the numeric value
        /// of the BatteryModelEnum member with the same name: if that member's value is 2, the
        /// command ends in " 2". A name that BatteryModelEnum lacks makes Enum.Parse throw, and the
        /// catch below logs it.
        /// </summary>
        public void onBatterySimModeChanged()
        {
            try
            {
                // IsJustRead is true when the change came from a device read-back rather than from
                // the user, so nothing is written in that case.
                if (!SelectedDevice.Module.BatterySimDeviceModel.BatterySimModel.IsJustRead)
                {
                    // A model without a Name is never sent; the method only clears the flag below.
                    if (SelectedDevice.Module.BatterySimDeviceModel.BatterySimModel.Name != null)
                    {
                        var res = "";

                        /// Writing Battery Model Profile
                        if (SelectedDevice.IsDemoDevice)
                        {
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimProfileType, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatterySimDeviceModel.BatterySimModel.ModeEnum.ToString());
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimLoad, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " 0");
                        }
                        else
                        {
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimProfileType, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + ((int)Enum.Parse(typeof(BatteryModelEnum), SelectedDevice.Module.BatterySimDeviceModel.BatterySimModel.ModeEnum.ToString())).ToString());
                        }
                        // Update Selected Comboboxes
                        res = ReadValue.ReadString(SelectedDevice, CommandNames.BatSimProfileType);
                        // The flag is raised on the outgoing model object before BatterySimModel
                        // is replaced, so any notification the swap raises is treated as a
                        // read-back.
                        SelectedDevice.Module.BatterySimDeviceModel.BatterySimModel.IsJustRead = true;
                        // Both sides are lowercased, so an answer of "LEAD" matches a list entry
                        // named "Lead". When no entry matches, FirstOrDefault yields null.
                        SelectedDevice.Module.BatterySimDeviceModel.BatterySimModel = SelectedDevice.Module.BatterySimDeviceModel.BatterySimModels.FirstOrDefault(x => x.Name.ToLowerInvariant() == res.ToLowerInvariant());
                        // The newly chosen model object starts with its flag cleared, so the next
                        // user change of the model type is written.
                        SelectedDevice.Module.BatterySimDeviceModel.BatterySimModel.IsJustRead = false;
                        Task.Run(() =>
                        {
                        });
                    }
                }
                // Runs whether or not a write happened. It re-arms whichever model object is
                // current for the next user change.
                SelectedDevice.Module.BatterySimDeviceModel.BatterySimModel.IsJustRead = false;
            }
            catch (Exception error)
            {
                // Failures here are logged at Debug severity, with only the exception message.
                Logger.Log(Logger.LogSeverity.Debug, error.Message);
            }
        }

        /// <summary>
        /// Writes the full voltage, reads the device's value back, and refreshes both the profile
        /// measurement points and the battery pack data, because these depend on it. On demo
        /// devices it then sends BatSimLoad 0.
        /// </summary>
        private void BatterySimFullVolt_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to Value trigger a device write. Notifications for other property names
            // are ignored, and the flag is left as it is.
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.BatterySimDeviceModel.FullVoltage.IsJustRead)
                {
                    try
                    {
                        // InvariantCulture keeps a decimal point in the command. For example, 12.5
                        // is sent as "12.5" even under a culture that would print "12,5".
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimFullVoltage, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatterySimDeviceModel.FullVoltage.Value.ToString(CultureInfo.InvariantCulture));
                        // The flag must be raised before the read-back assignment. If that
                        // assignment calls this handler again, the nested call skips the write, so
                        // there is no endless write/read loop.
                        SelectedDevice.Module.BatterySimDeviceModel.FullVoltage.IsJustRead = true;
                        // The device's answer replaces the user's value, so a value the device
                        // clamped or rounded is what the UI shows.
                        SelectedDevice.Module.BatterySimDeviceModel.FullVoltage.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimFullVoltage);
                        // These refreshes run only after the read-back, so they are based on the
                        // value the device holds.
                        getProfileMeasurementDataPoints();
                        getBatteryPackData();
                        // Demo devices get an extra BatSimLoad 0 after each change. Real devices
                        // do not.
                        if (SelectedDevice.IsDemoDevice)
                        {
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimLoad, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " 0");
                        }
                    }
                    catch (Exception error)
                    {
                        // A failed write or read is logged, and the value the user typed stays in
                        // the model.
                        Logger.Log(Logger.LogSeverity.Error, "Error While Battery Simulation FullVoltage Property Changed - " + error.Message);
                    }
                }
                // Runs for every Value change, including after an exception, so the flag cannot
                // stay set. A nested read-back call also clears it here, before the outer call
                // reaches its refreshes.
                SelectedDevice.Module.BatterySimDeviceModel.FullVoltage.IsJustRead = false;
            }
        }

        /// <summary>
        /// Same write, read-back and flag sequence as the full voltage handler, with the same two
        /// refreshes and the demo BatSimLoad 0 command.
        /// </summary>
        private void BatterySimEmptyVolt_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.BatterySimDeviceModel.EmptyVoltage.IsJustRead)
                {
                    try
                    {
                        // Formatted in invariant culture for the same reason as the full voltage
                        // command.
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimEmptyVoltage, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatterySimDeviceModel.EmptyVoltage.Value.ToString(CultureInfo.InvariantCulture));
                        // Raised before the read-back assignment so that any re-entry skips the
                        // write.
                        SelectedDevice.Module.BatterySimDeviceModel.EmptyVoltage.IsJustRead = true;
                        SelectedDevice.Module.BatterySimDeviceModel.EmptyVoltage.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimEmptyVoltage);
                        getProfileMeasurementDataPoints();
                        getBatteryPackData();
                        if (SelectedDevice.IsDemoDevice)
                        {
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimLoad, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " 0");
                        }
                    }
                    catch (Exception error)
                    {
                        Logger.Log(Logger.LogSeverity.Error, "Error While Battery Simulation EmptyVoltage Property Changed - " + error.Message);
                    }
                }
                // Cleared for every Value change, whether the write succeeded, failed or was
                // skipped.
                SelectedDevice.Module.BatterySimDeviceModel.EmptyVoltage.IsJustRead = false;
            }
        }

        /// <summary>
        /// Same sequence for the series resistance, with both refreshes and the demo BatSimLoad 0
        /// command.
        /// </summary>
        private void BatterySimSeriesResistence_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.BatterySimDeviceModel.SeriesResistence.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimSeriesResistance, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatterySimDeviceModel.SeriesResistence.Value.ToString(CultureInfo.InvariantCulture));
                        // Prevents the read-back assignment from triggering another write.
                        SelectedDevice.Module.BatterySimDeviceModel.SeriesResistence.IsJustRead = true;
                        SelectedDevice.Module.BatterySimDeviceModel.SeriesResistence.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimSeriesResistance);
                        getProfileMeasurementDataPoints();
                        getBatteryPackData();
                        if (SelectedDevice.IsDemoDevice)
                        {
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimLoad, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " 0");
                        }
                    }
                    catch (Exception error)
                    {
                        Logger.Log(Logger.LogSeverity.Error, "Error While Battery Simulation SeriesResistence Property Changed - " + error.Message);
                    }
                }
                // Cleared on every Value change so that the next user edit is sent.
                SelectedDevice.Module.BatterySimDeviceModel.SeriesResistence.IsJustRead = false;
            }
        }

        /// <summary>
        /// Same sequence for the capacity, but it refreshes only the battery pack data, not the
        /// profile measurement points.
        /// </summary>
        private void BatterySimCapacity_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.BatterySimDeviceModel.Capacity.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimCapacity, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatterySimDeviceModel.Capacity.Value.ToString(CultureInfo.InvariantCulture));
                        // Suppresses a second write when the read-back value is assigned.
                        SelectedDevice.Module.BatterySimDeviceModel.Capacity.IsJustRead = true;
                        SelectedDevice.Module.BatterySimDeviceModel.Capacity.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimCapacity);
                        // Only the pack data is refreshed after a capacity change.
                        getBatteryPackData();
                        if (SelectedDevice.IsDemoDevice)
                        {
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimLoad, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " 0");
                        }
                    }
                    catch (Exception error)
                    {
                        Logger.Log(Logger.LogSeverity.Error, "Error While Battery Simulation Capacity Property Changed - " + error.Message);
                    }
                }
                // Re-arms the handler for the next user edit.
                SelectedDevice.Module.BatterySimDeviceModel.Capacity.IsJustRead = false;
            }
        }

        /// <summary>
        /// Writes the charge current and reads it back. This handler does no refresh and sends no
        /// demo BatSimLoad command.
        /// </summary>
        private void BatterySimChargeCurrent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.BatterySimDeviceModel.ChargeCurrent.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimChargeCurrent, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatterySimDeviceModel.ChargeCurrent.Value.ToString(CultureInfo.InvariantCulture));
                        // Raised before the read-back so that a re-entrant call does not write
                        // again.
                        SelectedDevice.Module.BatterySimDeviceModel.ChargeCurrent.IsJustRead = true;
                        SelectedDevice.Module.BatterySimDeviceModel.ChargeCurrent.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimChargeCurrent);
                    }
                    catch (Exception error)
                    {
                        Logger.Log(Logger.LogSeverity.Error, "Error While Battery Simulation Capacity Property Changed - " + error.Message);
                    }
                }
                // Cleared on every Value change, including after a failure.
                SelectedDevice.Module.BatterySimDeviceModel.ChargeCurrent.IsJustRead = false;
            }
        }

        /// <summary>
        /// Same as the charge current handler, for the discharge current: write and read-back only,
        /// with no refresh and no demo load command.
        /// </summary>
        private void BatterySimDischargeCurrent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.BatterySimDeviceModel.DischargeCurrent.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimDischargeCurrent, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatterySimDeviceModel.DischargeCurrent.Value.ToString(CultureInfo.InvariantCulture));
                        // Keeps the read-back assignment from producing another write.
                        SelectedDevice.Module.BatterySimDeviceModel.DischargeCurrent.IsJustRead = true;
                        SelectedDevice.Module.BatterySimDeviceModel.DischargeCurrent.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimDischargeCurrent);
                    }
                    catch (Exception error)
                    {
                        Logger.Log(Logger.LogSeverity.Error, "Error While Battery Simulation Capacity Property Changed - " + error.Message);
                    }
                }
                // Re-arms the handler for the next user edit.
                SelectedDevice.Module.BatterySimDeviceModel.DischargeCurrent.IsJustRead = false;
            }
        }

        /// <summary>
        /// Writes the initial state of charge and reads it back. No derived data is refreshed, but
        /// demo devices still get BatSimLoad 0.
        /// </summary>
        private void BatterySimInitialSOC_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.BatterySimDeviceModel.InitialSOC.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimInitialSOC, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatterySimDeviceModel.InitialSOC.Value.ToString(CultureInfo.InvariantCulture));
                        // Raised before the read-back assignment so that any re-entry skips the
                        // write.
                        SelectedDevice.Module.BatterySimDeviceModel.InitialSOC.IsJustRead = true;
                        SelectedDevice.Module.BatterySimDeviceModel.InitialSOC.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimInitialSOC);
                        if (SelectedDevice.IsDemoDevice)
                        {
                            // Demo devices get the load command here, although no pack data is
                            // recalculated.
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimLoad, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " 0");
                        }
                    }
                    catch (Exception error)
                    {
                        Logger.Log(Logger.LogSeverity.Error, "Error While Battery Simulation Capacity Property Changed - " + error.Message);
                    }
                }
                // Cleared on every Value change so that the next edit is sent.
                SelectedDevice.Module.BatterySimDeviceModel.InitialSOC.IsJustRead = false;
            }
        }

        /// <summary>
        /// Writes the number of batteries in parallel, reads it back as a double, refreshes the
        /// pack data, and sends BatSimLoad 0 on demo devices.
        /// </summary>
        private void BatterySimBatteriesInParallel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.BatterySimDeviceModel.BatteriesInParallel.IsJustRead)
                {
                    try
                    {
                        // The count is formatted in invariant culture like the other values. A
                        // whole number such as 4 is sent as "4".
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimParallel, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatterySimDeviceModel.BatteriesInParallel.Value.ToString(CultureInfo.InvariantCulture));
                        // Suppresses the write that the read-back assignment would otherwise
                        // trigger.
                        SelectedDevice.Module.BatterySimDeviceModel.BatteriesInParallel.IsJustRead = true;
                        SelectedDevice.Module.BatterySimDeviceModel.BatteriesInParallel.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimParallel);
                        getBatteryPackData();
                        if (SelectedDevice.IsDemoDevice)
                        {
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimLoad, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " 0");
                        }
                    }
                    catch (Exception error)
                    {
                        Logger.Log(Logger.LogSeverity.Error, "Error While Battery Simulation Capacity Property Changed - " + error.Message);
                    }
                }
                // Re-arms the handler for the next user edit.
                SelectedDevice.Module.BatterySimDeviceModel.BatteriesInParallel.IsJustRead = false;
            }
        }

        /// <summary>
        /// Same sequence as the parallel count, for the number of batteries in series: write, read
        /// back, refresh the pack data, then the demo load command.
        /// </summary>
        private void BatterySimBatteriesInSeries_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.BatterySimDeviceModel.BatteriesInSeries.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimSeries, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatterySimDeviceModel.BatteriesInSeries.Value.ToString(CultureInfo.InvariantCulture));
                        // Raised before the read-back so that a re-entrant call skips the write.
                        SelectedDevice.Module.BatterySimDeviceModel.BatteriesInSeries.IsJustRead = true;
                        SelectedDevice.Module.BatterySimDeviceModel.BatteriesInSeries.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimSeries);
                        getBatteryPackData();
                        if (SelectedDevice.IsDemoDevice)
                        {
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimLoad, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " 0");
                        }
                    }
                    catch (Exception error)
                    {
                        Logger.Log(Logger.LogSeverity.Error, "Error While Battery Simulation Capacity Property Changed - " + error.Message);
                    }
                }
                // Cleared on every Value change, whether the write happened or not.
                SelectedDevice.Module.BatterySimDeviceModel.BatteriesInSeries.IsJustRead = false;
            }
        }

        /// <summary>
        /// Writes the upper state-of-charge cutoff and reads it back, with no refresh or demo
        /// command afterwards.
        /// </summary>
        private void BatterySimCutoffSOCHigh_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.BatterySimDeviceModel.CutoffSOC_High.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimCutoffSOCHigh, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatterySimDeviceModel.CutoffSOC_High.Value.ToString(CultureInfo.InvariantCulture));
                        // Keeps the read-back assignment from producing another write.
                        SelectedDevice.Module.BatterySimDeviceModel.CutoffSOC_High.IsJustRead = true;
                        SelectedDevice.Module.BatterySimDeviceModel.CutoffSOC_High.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimCutoffSOCHigh);
                    }
                    catch (Exception error)
                    {
                        Logger.Log(Logger.LogSeverity.Error, "Error While Battery Simulation Capacity Property Changed - " + error.Message);
                    }
                }
                // Re-arms the handler for the next user edit.
                SelectedDevice.Module.BatterySimDeviceModel.CutoffSOC_High.IsJustRead = false;
            }
        }

        /// <summary>
        /// Same write and read-back only sequence, for the lower state-of-charge cutoff.
        /// </summary>
        private void BatterySimCutoffSOCLow_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.BatterySimDeviceModel.CutoffSOC_Low.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimCutoffSOCLow, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatterySimDeviceModel.CutoffSOC_Low.Value.ToString(CultureInfo.InvariantCulture));
                        // Raised before the read-back so that any re-entry skips the write.
                        SelectedDevice.Module.BatterySimDeviceModel.CutoffSOC_Low.IsJustRead = true;
                        SelectedDevice.Module.BatterySimDeviceModel.CutoffSOC_Low.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimCutoffSOCLow);
                    }
                    catch (Exception error)
                    {
                        Logger.Log(Logger.LogSeverity.Error, "Error While Battery Simulation Capacity Property Changed - " + error.Message);
                    }
                }
                // Cleared on every Value change.
                SelectedDevice.Module.BatterySimDeviceModel.CutoffSOC_Low.IsJustRead = false;
            }
        }

        /// <summary>
        /// Same write and read-back only sequence, for the upper capacity cutoff.
        /// </summary>
        private void BatterySimCutoffCapacityHigh_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.BatterySimDeviceModel.CutoffCapacity_High.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimCutoffCapacityHigh, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatterySimDeviceModel.CutoffCapacity_High.Value.ToString(CultureInfo.InvariantCulture));
                        // Suppresses a second write when the read-back value is assigned.
                        SelectedDevice.Module.BatterySimDeviceModel.CutoffCapacity_High.IsJustRead = true;
                        SelectedDevice.Module.BatterySimDeviceModel.CutoffCapacity_High.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimCutoffCapacityHigh);
                    }
                    catch (Exception error)
                    {
                        Logger.Log(Logger.LogSeverity.Error, "Error While Battery Simulation Capacity Property Changed - " + error.Message);
                    }
                }
                // Re-arms the handler for the next user edit.
                SelectedDevice.Module.BatterySimDeviceModel.CutoffCapacity_High.IsJustRead = false;
            }
        }

        /// <summary>
        /// Same write and read-back only sequence, for the lower capacity cutoff.
        /// </summary>
        private void BatterySimCutoffCapacityLow_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.BatterySimDeviceModel.CutoffCapacity_Low.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimCutoffCapacityLow, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatterySimDeviceModel.CutoffCapacity_Low.Value.ToString(CultureInfo.InvariantCulture));
                        // Raised before the read-back so that any re-entry skips the write.
                        SelectedDevice.Module.BatterySimDeviceModel.CutoffCapacity_Low.IsJustRead = true;
                        SelectedDevice.Module.BatterySimDeviceModel.CutoffCapacity_Low.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimCutoffCapacityLow);
                    }
                    catch (Exception error)
                    {
                        Logger.Log(Logger.LogSeverity.Error, "Error While Battery Simulation Capacity Property Changed - " + error.Message);
                    }
                }
                // Cleared on every Value change, including after a failure.
                SelectedDevice.Module.BatterySimDeviceModel.CutoffCapacity_Low.IsJustRead = false;
            }
        }
        #endregion

        #region BatterySim View
        /// <summary>
        /// Sends the selected profile name to the device, reads back the name the device reports,
        /// and then reloads the dependent settings on a background task. The write, read-back and
        /// flag steps run on the calling thread. The reload runs asynchronously, so this method
        /// returns before the settings have been read.
        /// </summary>
        private void SelectedBatSimProfile_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // A profile name set by a read-back is not sent to the device again.
                if (!SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.IsJustRead)
                {
                    if (SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.Name != null)
                    {
                        /// Sending Battery Selected Profile and Read 
                        if (SelectedDevice.IsDemoDevice)
                        {
                            // Demo devices get the trimmed name without quotes, followed by
                            // BatSimLoad 0.
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimProfileSelect, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.Name.Trim());
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimLoad, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " 0");
                        }
                        else
                        {
                            // Real devices get the trimmed name in double quotes. For example, "
                            // Cell A " is sent as "Cell A" in quotes.
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimProfileSelect, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " \"" + SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.Name.Trim() + "\"");
                        }
                        // Reads the selection back before the flag is raised. The raised flag then
                        // guards only the local assignment below.
                        var res = ReadValue.ReadString(SelectedDevice, CommandNames.BatSimProfileSelect);
                        SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.IsJustRead = true;
                        // The name is matched against the catalogue by lowercasing both sides, so
                        // the catalogue's spelling is used. If no catalogue entry matches,
                        // FirstOrDefault yields null and Name becomes null.
                        SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.Name = SelectedDevice.Module.BatterySimDeviceModel.BatterySimCatalogue.FirstOrDefault(x => x.ToLowerInvariant() == res.ToLowerInvariant());
                        // Keeps a copy of the name the device confirmed in this class's own
                        // batteryProfileSelected field.
                        batteryProfileSelected = SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.Name;
                        // The reload runs on a thread-pool task that nobody awaits. An exception
                        // rethrown inside it is not caught by the catch at the end of this method.
                        Task.Run(() =>
                        {
                            {
                                try
                                {
                                    // Announces that loading has started and blocks demo loading
                                    // until the reload finishes or fails.
                                    WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem { IsLoading = true, CanDemoDeviceLoad = false });
                                    // Pauses the worker thread for 300 ms before the settings
                                    // reads begin; the UI thread is not blocked.
                                    Thread.Sleep(300);
                                    BatterySimModeReadSettings();
                                    getBatteryPackData();
                                    // Marks the second configuration type as selected. The list
                                    // needs at least two entries, otherwise the indexer throws and
                                    // the catch below handles it.
                                    SelectedDevice.Module.BatterySimDeviceModel.BatSimConfigTypes[1].IsChecked = true;
                                    SelectedDevice.Module.BatterySimDeviceModel.IsProfileSelected = true;
                                    // Runs only if everything above succeeded. After an exception
                                    // the catch below clears the loading state.
                                    WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem { IsLoading = false, CanDemoDeviceLoad = true });
                                }
                                catch (Exception error)
                                {
                                    // The exception is logged and the loading state is cleared
                                    // before it is rethrown into the task.
                                    Logger.Log(Logger.LogSeverity.Error, "Error While Battery Simulation Profile Reload - " + error.Message);
                                    // The loading state is cleared here too, so a failed reload
                                    // does not leave the UI waiting.
                                    WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem { IsLoading = false, CanDemoDeviceLoad = true });
                                    throw;
                                }
                                finally
                                {
                                    // Clears the model's flag, not the profile's, on every exit
                                    // from the task, whether the reload succeeded or failed. A
                                    // later user change of the model type is then written by
                                    // onBatterySimModeChanged.
                                    SelectedDevice.Module.BatterySimDeviceModel.BatterySimModel.IsJustRead = false;
                                }
                            }
                        });
                    }
                }
                // This runs as soon as the task has been started, not when it completes, so the
                // profile flag is clear while the reload may still be running.
                SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.IsJustRead = false;
            }
            catch (Exception error)
            {
                // Only failures on the calling thread reach this point, and they are logged at
                // Debug severity.
                Logger.Log(Logger.LogSeverity.Debug, error.Message);
            }
        }

        private void SelectedBATSIMModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Holds the one open table-data window. It is null when no window is open.
        /// </summary>
        private BatSimTableDataView BatSimTableDataViewDialog { get; set; }
        /// <summary>
        /// Creates, configures and shows the window on the first call and subscribes to its Closed
        /// event. Later calls show the existing window again instead of opening a second one.
        /// </summary>
        private void OnViewBatSimTableData()
        {
            if (BatSimTableDataViewDialog == null)
            {
                BatSimTableDataViewDialog = new BatSimTableDataView(SelectedDevice);
                BatSimTableDataViewDialog.Title = "Battery Test Config View";
                // The Closed subscription lets the handler below drop the reference, so the next
                // call builds a new window.
                BatSimTableDataViewDialog.Closed += BatSimTableDataViewDialog_Closed;
                BatSimTableDataViewDialog.ResizeMode = ResizeMode.CanResize;
                BatSimTableDataViewDialog.Show();
            }
            else
            {
                BatSimTableDataViewDialog.Show();
            }
        }

        /// <summary>
        /// A WPF window cannot be shown again after it is closed, so the reference is cleared and
        /// the next call creates a fresh window.
        /// </summary>
        private void BatSimTableDataViewDialog_Closed(object sender, EventArgs e)
        {
            BatSimTableDataViewDialog = null;
        }

        #endregion
    }
}
