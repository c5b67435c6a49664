/*
 * Sends user edits of several Pons settings to the selected device and replaces each edited value
 * with the one the device reports back. Each handler acts only on a "Value" change of its own
 * setting while that setting's IsJustRead flag is false. It writes a SCPI set command, built from
 * the command name, device parameter and chassis address, followed by a space and the new value in
 * invariant-culture form. It then raises IsJustRead, assigns the value read back with
 * ReadValue.ReadDouble, and lowers the flag, so any "Value" change caused by that assignment is
 * not sent again. Errors are logged, not thrown, and the flag is cleared afterwards so later edits
 * still reach the device.
 */
using DCRegen.Models;
using System;
using System.Globalization;
using System.Windows;
using Telerik.Windows.Controls;
using System.ComponentModel;
using DCRegen.Utility;


namespace DCRegen.ViewModel
{
    partial class PonsConfigurationViewModel : ViewModelBase
    {
        private void Pons_ExtOVPFsc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to any other property of the setting are ignored, so only a new value causes
            // device traffic.
            if (e.PropertyName == "Value")
            {
                try
                {
                    // This handler checks the flag inside the try, and the catch resets it.
                    if (!SelectedDevice.Module.Pons.ExtRef.ExtOvpFsc.IsJustRead)
                    {
                       
                        // InvariantCulture keeps the decimal point a dot whatever the UI culture
                        // is, so 2.5 is sent as "2.5" and never as "2,5".
                        SelectedDevice.CommunicationService.Write((SCPICommandNames.SetSCPICommand(CommandNames.PonsVoltProtProgFSC,
                                       SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress)) + " " +
                                       SelectedDevice.Module.Pons.ExtRef.ExtOvpFsc.Value.ToString(CultureInfo.InvariantCulture));
                        // The flag must be raised before the read-back assignment. If that
                        // assignment raises "Value" again while the flag is down, the handler
                        // would write and read once more.
                        SelectedDevice.Module.Pons.ExtRef.ExtOvpFsc.IsJustRead = true;

                        // The device's answer overwrites the user's entry, so the bound control
                        // shows the value the device actually holds, which can differ from the one
                        // typed.
                        SelectedDevice.Module.Pons.ExtRef.ExtOvpFsc.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltProtProgFSC);

                        SelectedDevice.Module.Pons.ExtRef.ExtOvpFsc.IsJustRead = false;
                    }
                }
                catch (Exception ex)
                {
                    DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, "Error While ExtOVPFsc Changed - " + ex.Message);
                    // If the write or read throws after the flag was raised, this reset is what
                    // keeps every later edit of this setting from being skipped.
                    SelectedDevice.Module.Pons.ExtRef.ExtOvpFsc.IsJustRead = false;
                }
              
            }
        }

        /// <summary>
        /// Here the IsJustRead check sits in the entry condition, so a read-back assignment returns
        /// before any try block or device call.
        /// </summary>
        private void Pons_ExtCurrFsc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value" && !SelectedDevice.Module.Pons.ExtRef.ExtCurrFsc.IsJustRead)
            {
                try
                {
                    // The external reference source mode picks the command. In Curr mode the FSCR
                    // command is used; any other mode uses the FSC command. Each branch reads back
                    // with the same command it wrote, so the shown value comes from the setting
                    // just changed.
                    if (SelectedDevice.Module.Pons.ExtRef.CurrExtRefSource.ModeEnum == ExtRefSourceEnum.Curr)
                    {
                        SelectedDevice.CommunicationService.Write((SCPICommandNames.SetSCPICommand(CommandNames.PonsCurrentProgFSCR,
                                     SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress)) + " " +
                                     SelectedDevice.Module.Pons.ExtRef.ExtCurrFsc.Value.ToString(CultureInfo.InvariantCulture));
                        // Same ordering as the other handlers: raise the flag first so the
                        // assignment below does not trigger a second write.
                        SelectedDevice.Module.Pons.ExtRef.ExtCurrFsc.IsJustRead = true;

                        SelectedDevice.Module.Pons.ExtRef.ExtCurrFsc.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentProgFSCR);

                        SelectedDevice.Module.Pons.ExtRef.ExtCurrFsc.IsJustRead = false;
                    }
                    else
                    {
                        // This branch covers every ModeEnum value other than Curr, not just one
                        // other mode.
                        SelectedDevice.CommunicationService.Write((SCPICommandNames.SetSCPICommand(CommandNames.PonsCurrentProgFSC,
                                    SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress)) + " " +
                                    SelectedDevice.Module.Pons.ExtRef.ExtCurrFsc.Value.ToString(CultureInfo.InvariantCulture));
                        SelectedDevice.Module.Pons.ExtRef.ExtCurrFsc.IsJustRead = true;

                        SelectedDevice.Module.Pons.ExtRef.ExtCurrFsc.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentProgFSC);

                        SelectedDevice.Module.Pons.ExtRef.ExtCurrFsc.IsJustRead = false;
                    }
                }
                catch (Exception ex)
                {
                    DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, "Error While ExtCurrFsc Changed - " + ex.Message);
                }
                // This runs after both success and a caught exception, so the flag ends up false
                // whichever path was taken.
                SelectedDevice.Module.Pons.ExtRef.ExtCurrFsc.IsJustRead = false;
              
            }
        }

        /// <summary>
        /// Writes the output protection delay with PonsoutputProtDelay and reads it back with the
        /// same command.
        /// </summary>
        private void Pons_RegDelay_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value" && !SelectedDevice.Module.Pons.RegDelay.IsJustRead)
            {
                try
                {

                    // The value is appended after a single space to the generated command text, in
                    // the same form as the other handlers.
                    SelectedDevice.CommunicationService.Write((SCPICommandNames.SetSCPICommand(CommandNames.PonsoutputProtDelay,
                                         SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress)) + " " +
                                         SelectedDevice.Module.Pons.RegDelay.Value.ToString(CultureInfo.InvariantCulture));
                    SelectedDevice.Module.Pons.RegDelay.IsJustRead = true;
                    // The device may adjust the delay it was sent, for example by rounding, and
                    // the value read here replaces the user's entry.
                    SelectedDevice.Module.Pons.RegDelay.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsoutputProtDelay);
                    SelectedDevice.Module.Pons.RegDelay.IsJustRead = false;

                }
                catch (Exception ex)
                {
                    DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, "Error While RegDelay Property Changed - " + ex.Message);
                }
                // Clears the flag on both paths, so a failed read-back does not block later delay
                // edits.
                SelectedDevice.Module.Pons.RegDelay.IsJustRead = false;

            }
        }

        /// <summary>
        /// Handles changes to the number of current measurement samples, using PonsMeasSamplesCurr
        /// both to set and to read back.
        /// </summary>
        private void Pons_CurrentAvgSample_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value" && !SelectedDevice.Module.Pons.CurrMeasSamples.IsJustRead)
            {
                try
                {

                    SelectedDevice.CommunicationService.Write((SCPICommandNames.SetSCPICommand(CommandNames.PonsMeasSamplesCurr,
                                         SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress)) + " " +
                                          SelectedDevice.Module.Pons.CurrMeasSamples.Value.ToString(CultureInfo.InvariantCulture));
                    SelectedDevice.Module.Pons.CurrMeasSamples.IsJustRead = true;
                    // The read-back is parsed as a double whatever type the sample count is
                    // displayed as, so this assignment relies on Value accepting a double.
                    SelectedDevice.Module.Pons.CurrMeasSamples.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsMeasSamplesCurr);
                    SelectedDevice.Module.Pons.CurrMeasSamples.IsJustRead = false;

                }
                catch (Exception ex)
                {
                    DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, "Error While Current Average Sample Property Changed - " + ex.Message);
                }
                // Clears the flag on both paths so a failed read-back does not stop later
                // sample-count edits.
                SelectedDevice.Module.Pons.CurrMeasSamples.IsJustRead = false;
            }
        }

        /// <summary>
        /// Matches the current-sample handler, but uses PonsMeasSamplesVolt and the VoltMeasSamples
        /// setting.
        /// </summary>
        private void Pons_VoltageAvgSample_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value" && !SelectedDevice.Module.Pons.VoltMeasSamples.IsJustRead)
            {
                try
                {

                    SelectedDevice.CommunicationService.Write((SCPICommandNames.SetSCPICommand(CommandNames.PonsMeasSamplesVolt,
                                         SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress)) + " " +
                                          SelectedDevice.Module.Pons.VoltMeasSamples.Value.ToString(CultureInfo.InvariantCulture));
                    SelectedDevice.Module.Pons.VoltMeasSamples.IsJustRead = true;
                    // The flag raised just above keeps the "Value" change from this assignment
                    // from sending the count again.
                    SelectedDevice.Module.Pons.VoltMeasSamples.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsMeasSamplesVolt);
                    SelectedDevice.Module.Pons.VoltMeasSamples.IsJustRead = false;

                }
                catch (Exception ex)
                {
                    DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, "Error While Voltage Average Sample Property Changed - " + ex.Message);
                }
                SelectedDevice.Module.Pons.VoltMeasSamples.IsJustRead = false;
            }
        }

        /// <summary>
        /// Writes the series resistance with PonsSeriesResistance and then shows the value the
        /// device reports.
        /// </summary>
        private void Pons_SeriesResistanceValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value" && !SelectedDevice.Module.Pons.SeriesResistance.IsJustRead)
            {
                try
                {

                    SelectedDevice.CommunicationService.Write((SCPICommandNames.SetSCPICommand(CommandNames.PonsSeriesResistance,
                                         SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress)) + " " +
                                          SelectedDevice.Module.Pons.SeriesResistance.Value.ToString(CultureInfo.InvariantCulture));
                    SelectedDevice.Module.Pons.SeriesResistance.IsJustRead = true;
                    // The device value replaces the user's, so an out-of-range entry shows
                    // whatever the device kept after the write.
                    SelectedDevice.Module.Pons.SeriesResistance.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsSeriesResistance);
                    SelectedDevice.Module.Pons.SeriesResistance.IsJustRead = false;

                }
                catch (Exception ex)
                {
                    DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, "Error While Series Resistance Property Changed - " + ex.Message);
                }
                // Clears the flag on both paths, the same way the other handlers after the first
                // one do.
                SelectedDevice.Module.Pons.SeriesResistance.IsJustRead = false;
            }
        }
    }
}
