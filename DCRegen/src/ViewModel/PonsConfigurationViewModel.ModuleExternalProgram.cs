/*
 * Turns user edits of PONS module and external-program settings on SelectedDevice into SCPI set
 * commands, each built by SCPICommandNames.SetSCPICommand plus a space and an argument, and sent
 * through the device's CommunicationService. Every setting has an IsJustRead flag that marks a
 * value loaded from the device, so the handlers skip the write for that change and only write user
 * edits. Demo devices usually receive the symbolic name of a setting, while real devices receive
 * the enum's integer value. After a successful write, the matching Update object's Update flag is
 * set. The external-program handlers also read dependent values back from the device and assign
 * them with IsJustRead held true, so that assignment does not trigger another write. A
 * chassis-type change can be routed through a confirmation dialog, whose Closed handler either
 * writes the new type or calls ReadSettings.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Reflection;
using Telerik.Windows.Controls;
using System.Windows;
using System.Windows.Threading;
using DCRegen.Models;

namespace DCRegen.ViewModel
{
    internal partial class PonsConfigurationViewModel: ViewModelBase
    {
        /// <summary>
        /// Handles every PONS module setting through a chain of independent ifs on e.PropertyName.
        /// The names are compared as plain strings, so renaming a model property quietly stops its
        /// branch from running. Each branch leaves the device untouched when the setting's
        /// IsJustRead is true. Write errors are caught and logged in most branches, so a failed
        /// write leaves its Update flag unset and does not reach the caller.
        /// </summary>
        private void Pons_Module_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "RegMode")
            {
                // RegMode may be unset, so both the write and the IsJustRead reset are guarded by
                // this null check.
                if (SelectedDevice.Module.Pons.RegMode != null)
                {
                    if (!SelectedDevice.Module.Pons.RegMode.IsJustRead)
                    {
                        try
                        {
                            // Enum.Parse converts ModeEnum by its name. If that name is not a
                            // member of RegulationModeEnum, it throws, the catch logs the error,
                            // and nothing is sent.
                            int value = (int)Enum.Parse(typeof(RegulationModeEnum), SelectedDevice.Module.Pons.RegMode.ModeEnum.ToString());
                            // Demo devices get the mode's Name, and real devices get its numeric
                            // value. The same setting therefore goes out in two different formats
                            // depending on IsDemoDevice.
                            if (SelectedDevice.IsDemoDevice)
                            {
                                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PonsoutputProtFold, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.Pons.RegMode.Name);
                            }
                            else
                            {
                                // The enum is parsed by name and then cast to int. For example, a
                                // member whose underlying value is 1 goes out as the argument "1"
                                // after the command text and a space.
                                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PonsoutputProtFold, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + ((int)(RegulationModeEnum)Enum.Parse(typeof(RegulationModeEnum), SelectedDevice.Module.Pons.RegMode.ModeEnum.ToString())).ToString());
                            }
                            // This is reached only if Write did not throw, so the flag means a
                            // command was actually sent.
                            UpdateRegMode.Update = true;
                        }
                        catch (Exception ex)
                        {
                            DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, "Error While Regulation settings Property Changed - " + ex.Message);
                        }
                    }
                    // This is cleared outside the try block and whether or not a write happened. A
                    // change raised while loading from the device is swallowed once, and the next
                    // change after that counts as a user edit.
                    SelectedDevice.Module.Pons.RegMode.IsJustRead = false;
                }
            }
            if (e.PropertyName == "ProgrammingType")
            {
                if (SelectedDevice != null)
                {
                    if (!SelectedDevice.Module.Pons.ProgrammingType.IsJustRead)
                    {
                        try
                        {
                            // Programming type is sent by Name for demo and real devices alike,
                            // with no numeric conversion.
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PonsOutputProgType, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.Pons.ProgrammingType.Name);
                            UpdateProgType.Update = true;
                        }
                        catch (Exception ex)
                        {
                            DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, "Error While Programming Type Property Changed - " + ex.Message);
                        }
                    }
                }
                // The flag is reset after the null-guarded block, whether or not a write was
                // attempted.
                SelectedDevice.Module.Pons.ProgrammingType.IsJustRead = false;
            }
            if (e.PropertyName == "OutputSense")
            {
                try
                {
                    // The null check and the IsJustRead check are combined into one condition
                    // here. This branch does not reset IsJustRead.
                    if (SelectedDevice != null && !SelectedDevice.Module.Pons.OutputSense.IsJustRead)
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PonsoutputSense, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.Pons.OutputSense.Name);
                        UpdateOutputSense.Update = true;
                        // Along with the flag, UpdateState keeps the exact mode that was just
                        // sent.
                        UpdateOutputSense.UpdateState = SelectedDevice.Module.Pons.OutputSense.ModeEnum;
                    }
                }
                catch (Exception ex)
                {
                    DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, "Error While OutputSense Changed - " + ex.Message);
                }
            }
            if (e.PropertyName == "ACInput")
            {
                try
                {
                    if (SelectedDevice != null)
                    {
                        if (!SelectedDevice.Module.Pons.ACInput.IsJustRead)
                        {
                            // The demo path sends ModeEnum's name as text, while the real path
                            // parses that name as ACInputEnum and sends the integer.
                            if (SelectedDevice.IsDemoDevice)
                            {
                                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PonsACInputConfig, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.Pons.ACInput.ModeEnum.ToString());
                            }
                            else
                            {
                                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PonsACInputConfig, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + ((int)Enum.Parse(typeof(ACInputEnum), SelectedDevice.Module.Pons.ACInput.ModeEnum.ToString())).ToString());
                            }
                            UpdateACInput.Update = true;
                            // UpdateState keeps the AC input mode that was sent, the same way
                            // OutputSense does.
                            UpdateACInput.UpdateState = SelectedDevice.Module.Pons.ACInput.ModeEnum;
                        }
                        // This reset sits inside the null check but outside the IsJustRead test,
                        // so a device-loaded value is skipped only once.
                        SelectedDevice.Module.Pons.ACInput.IsJustRead = false;
                    }
                }
                catch (Exception ex)
                {
                    DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, "Error While OutputSense Changed - " + ex.Message);
                }
            }
            if (e.PropertyName == "ChassisType")
            {
                try
                {
                    if (SelectedDevice != null)
                    {
                        if (!SelectedDevice.Module.Pons.ChassisType.IsJustRead)
                        {
                            // In the BATSIM, BATTEST and PVSIM operating modes, choosing any
                            // chassis type other than STs_80kW needs the user's confirmation
                            // before it is sent. STs_80kW, or any other operating mode, is written
                            // at once.
                            if (SelectedDevice.Module.Pons.OperatingMode.ModeEnum == OperatingModeEnum.BATSIM || SelectedDevice.Module.Pons.OperatingMode.ModeEnum == OperatingModeEnum.BATTEST || SelectedDevice.Module.Pons.OperatingMode.ModeEnum == OperatingModeEnum.PVSIM)
                            {
                                // STs_80kW skips the confirmation and is written straight away,
                                // using the same demo-or-numeric formatting as the other branches.
                                if (SelectedDevice.Module.Pons.ChassisType.ModeEnum == ChassisTypeEnum.STs_80kW)
                                {
                                    if (SelectedDevice.IsDemoDevice)
                                    {
                                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PONSChassisType, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.Pons.ChassisType.ModeEnum.ToString());
                                    }
                                    else
                                    {
                                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PONSChassisType, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + ((int)Enum.Parse(typeof(ChassisTypeEnum), SelectedDevice.Module.Pons.ChassisType.ModeEnum.ToString())).ToString());
                                    }
                                    UpdateChassisType.Update = true;
                                }
                                else
                                {
                                    // No command is sent here. The write is deferred to
                                    // OnConfirmationChassisType, which runs when the dialog
                                    // closes.
                                    DialogParameters dp = new DialogParameters
                                    {
                                        Content = "PONS Settings will be changed to default for this Chassis Type" + Environment.NewLine + "Do you want to Continue",
                                        OkButtonContent = "YES",
                                        CancelButtonContent = "NO"
                                    };
                                    // A new DialogParameters is created on every change, so each
                                    // dialog carries its own single subscription to the Closed
                                    // handler.
                                    dp.Closed += OnConfirmationChassisType;
                                    // Setting the owner to the main window ties the confirmation
                                    // dialog to the application's main window.
                                    dp.Owner = Application.Current.MainWindow;
                                    RadWindow.Confirm(dp);
                                }
                            }
                            else
                            {
                                {
                                    // This is the path outside the three battery and PV modes: the
                                    // chassis type is written with no confirmation, using the same
                                    // formatting as the STs_80kW path.
                                    if (SelectedDevice.IsDemoDevice)
                                    {
                                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PONSChassisType, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.Pons.ChassisType.ModeEnum.ToString());
                                    }
                                    else
                                    {
                                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PONSChassisType, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + ((int)Enum.Parse(typeof(ChassisTypeEnum), SelectedDevice.Module.Pons.ChassisType.ModeEnum.ToString())).ToString());
                                    }
                                    UpdateChassisType.Update = true;
                                }
                            }
                        }
                        // The flag is cleared even while a confirmation dialog is still open. The
                        // dialog's outcome is then handled only by OnConfirmationChassisType.
                        SelectedDevice.Module.Pons.ChassisType.IsJustRead = false;
                    }
                }
                catch (Exception ex)
                {
                    DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, "Error While Pons Chassis Type Changed - " + ex.Message);
                }
            }
            if (e.PropertyName == "SeriesMode")
            {
                try
                {
                    if (SelectedDevice != null)
                    {
                        if (!SelectedDevice.Module.Pons.SeriesMode.IsJustRead)
                        {
                            // Series mode uses the same formatting rule: its name for demo
                            // devices, and the SeriesModeEnum integer for real devices.
                            if (SelectedDevice.IsDemoDevice)
                            {
                                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PONSSeriesMode, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.Pons.SeriesMode.ModeEnum.ToString());
                            }
                            else
                            {
                                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PONSSeriesMode, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + ((int)Enum.Parse(typeof(SeriesModeEnum), SelectedDevice.Module.Pons.SeriesMode.ModeEnum.ToString())).ToString());
                            }
                            UpdateSeriesMode.Update = true;
                        }
                        // As with the other mode settings, IsJustRead is reset whether or not a
                        // write happened.
                        SelectedDevice.Module.Pons.SeriesMode.IsJustRead = false;
                    }
                }
                catch (Exception ex)
                {
                    DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, "Error While Pons Chassis Type Changed - " + ex.Message);
                }
            }

            if (e.PropertyName == "ParallelOperatingMode")
            {
                try
                {
                    if (SelectedDevice != null)
                    {
                        if (!SelectedDevice.Module.Pons.ParallelOperatingMode.IsJustRead)
                        {
                            // The parallel operating mode goes out as the ModeEnum name on demo
                            // devices and as the ParallelOperatingModeEnum integer otherwise.
                            if (SelectedDevice.IsDemoDevice)
                            {
                                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PONSSystemParallelMode, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.Pons.ParallelOperatingMode.ModeEnum.ToString());
                            }
                            else
                            {
                                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PONSSystemParallelMode, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + ((int)Enum.Parse(typeof(ParallelOperatingModeEnum), SelectedDevice.Module.Pons.ParallelOperatingMode.ModeEnum.ToString())).ToString());
                            }
                            UpdateParallelOperatingMode.Update = true;
                        }
                        SelectedDevice.Module.Pons.ParallelOperatingMode.IsJustRead = false;
                    }
                }
                catch (Exception ex)
                {
                    DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, "Error While Pons Parallele Operating Mode Changed - " + ex.Message);
                }
            }
            if (e.PropertyName == "PolarityState")
            {
                try
                {
                    if (SelectedDevice != null)
                    {
                        if (!SelectedDevice.Module.Pons.PolarityState.IsJustRead)
                        {
                            // The polarity relay state is sent by Name on every device type. This
                            // branch does not reset IsJustRead.
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PonsPolarityRelay, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.Pons.PolarityState.Name);
                            UpdatePolarityState.Update = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, "Error While Polarity State Changed - " + ex.Message);
                }
            }
            if (e.PropertyName == "IsolationRelayState")
            {
                try
                {
                    if (SelectedDevice != null)
                    {
                        if (!SelectedDevice.Module.Pons.IsolationRelayState.IsJustRead)
                        {
                            // Demo devices get the relay state's Name, while real devices get
                            // ModeEnum parsed as IsolationRelayEnum and sent as an integer.
                            if (SelectedDevice.IsDemoDevice)
                            {
                                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PonsIsolationRelay, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.Pons.IsolationRelayState.Name);
                            }
                            else
                            {
                                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PonsIsolationRelay, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + ((int)Enum.Parse(typeof(IsolationRelayEnum), SelectedDevice.Module.Pons.IsolationRelayState.ModeEnum.ToString())).ToString());
                            }
                            UpdateIsolationRelayState.Update = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, "Error While Isolation Relay State Changed - " + ex.Message);
                }
            }
            if (e.PropertyName == "RemoteInhibitMode")
            {
                try
                {
                    if (SelectedDevice != null)
                    {
                        if (!SelectedDevice.Module.Pons.RemoteInhibitMode.IsJustRead)
                        {
                            // The remote inhibit mode is sent by Name, with no demo or real
                            // distinction.
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PonsRemoteInhibitMode, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.Pons.RemoteInhibitMode.Name);
                            UpdateRemoteInhibitMode.Update = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, "Error While Polarity State Changed - " + ex.Message);
                }
            }

            // Unlike the branches above, this one has no null check and no try block. Any
            // exception from the parse or the write therefore goes to whoever raised
            // PropertyChanged.
            if (e.PropertyName == "RemoteInhibitType")
            {
                if (!SelectedDevice.Module.Pons.RemoteInhibitType.IsJustRead)
                {
                    // The value is always sent as the RemoteInhibitTypeEnum integer, including on
                    // demo devices.
                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PonsRemoteInhibitType, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + ((int)Enum.Parse(typeof(RemoteInhibitTypeEnum), SelectedDevice.Module.Pons.RemoteInhibitType.ModeEnum.ToString())).ToString());
                    UpdateRemoteInhibitType.Update = true;
                }
                SelectedDevice.Module.Pons.RemoteInhibitType.IsJustRead = false;
            }

            if (e.PropertyName == "RemoteInhibitState")
            {
                if (!SelectedDevice.Module.Pons.RemoteInhibitState.IsJustRead)
                {
                    // The enum's integer is remapped before sending: 3 becomes 1 and 2 becomes 0,
                    // while any other value goes out unchanged. For example, a member with
                    // underlying value 3 sends "1", and one with value 0 sends "0". The two checks
                    // do not interfere, because the first one never produces 2.
                    int value = (int)Enum.Parse(typeof(RemoteInhibitStateEnum), SelectedDevice.Module.Pons.RemoteInhibitState.ModeEnum.ToString());
                    if (value == 3)
                    { value = 1; }
                    if (value == 2)
                    { value = 0; }

                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PonsRemoteInhibitState, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + value.ToString());
                    UpdateRemoteInhibitState.Update = true;
                }
                // The flag is reset unconditionally, as in the RemoteInhibitType branch, so a
                // device-loaded value suppresses just one write.
                SelectedDevice.Module.Pons.RemoteInhibitState.IsJustRead = false;
            }
        }
        /// <summary>
        /// This is the Closed handler for the chassis-type confirmation started in
        /// Pons_Module_PropertyChanged. Confirming sends the chassis type currently in the model,
        /// using the usual demo-or-numeric formatting. Any other outcome calls ReadSettings and
        /// sends nothing.
        /// </summary>
        void OnConfirmationChassisType(object sender, WindowClosedEventArgs e)
        {
            // DialogResult is a nullable bool. The null test stops the cast from throwing when the
            // dialog closes without a choice; that case, like NO, goes to ReadSettings.
            if (e.DialogResult != null && (bool)e.DialogResult)
            {
                if (SelectedDevice.IsDemoDevice)
                {
                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PONSChassisType, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.Pons.ChassisType.ModeEnum.ToString());
                }
                else
                {
                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PONSChassisType, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + ((int)Enum.Parse(typeof(ChassisTypeEnum), SelectedDevice.Module.Pons.ChassisType.ModeEnum.ToString())).ToString());
                }
                // This is set only on the confirmed path, matching the direct-write branches in
                // Pons_Module_PropertyChanged.
                UpdateChassisType.Update = true;
            }
            else
            {
                ReadSettings();
            }
        }

        /// <summary>
        /// Handles the external-reference settings. After writing a mode or source, it reads the
        /// dependent source and full-scale values back from the device. These read-backs are
        /// assigned with IsJustRead held true, so Pons_ExtVoltFsc_PropertyChanged and the other
        /// handlers do not echo them back as writes.
        /// </summary>
        private void Pons_ExternalProgram_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "VoltExtRefMode")
            {
                if (SelectedDevice != null)
                {
                    if (!SelectedDevice.Module.Pons.ExtRef.VoltExtRefMode.IsJustRead)
                    {
                        try
                        {
                            // Voltage reference mode is sent by name on demo devices and as the
                            // ExtRefModeEnum integer on real devices.
                            if (SelectedDevice.IsDemoDevice)
                            {
                                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PonsVoltProgMode, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.Pons.ExtRef.VoltExtRefMode.ModeEnum.ToString());
                            }
                            else
                            {
                                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PonsVoltProgMode, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + ((int)Enum.Parse(typeof(ExtRefModeEnum), SelectedDevice.Module.Pons.ExtRef.VoltExtRefMode.ModeEnum.ToString())).ToString());
                            }
                            UpdateVoltExtRefMode.Update = true;
                            // Switching to Ext fetches the device's current voltage source, so the
                            // full-scale read below uses the right command.
                            if (SelectedDevice.Module.Pons.ExtRef.VoltExtRefMode.ModeEnum == ExtRefModeEnum.Ext)
                            {
                                string ss = ReadValue.ReadString(SelectedDevice, CommandNames.PonsVoltProgSource);
                                // The source must be refreshed through UpdateValue before the
                                // check below. That check reads VoltExtRefSource, and a stale
                                // source would pick the wrong full-scale command.
                                UpdateValue(ss, CommandNames.PonsVoltProgSource);
                                // A Curr source uses the FSCR command, and any other source uses
                                // FSC. The same rule decides the write command in
                                // Pons_ExtVoltFsc_PropertyChanged.
                                if (SelectedDevice.Module.Pons.ExtRef.VoltExtRefSource.ModeEnum == ExtRefSourceEnum.Curr)
                                {
                                    // IsJustRead stays true only around the assignment. This lets
                                    // the value-changed handler ignore the device's value, and it
                                    // is cleared again right after.
                                    SelectedDevice.Module.Pons.ExtRef.ExtVoltFsc.IsJustRead = true;
                                    SelectedDevice.Module.Pons.ExtRef.ExtVoltFsc.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltageProgFSCR);
                                    SelectedDevice.Module.Pons.ExtRef.ExtVoltFsc.IsJustRead = false;
                                }
                                else
                                {
                                    SelectedDevice.Module.Pons.ExtRef.ExtVoltFsc.IsJustRead = true;
                                    SelectedDevice.Module.Pons.ExtRef.ExtVoltFsc.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltageProgFSC);
                                    SelectedDevice.Module.Pons.ExtRef.ExtVoltFsc.IsJustRead = false;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, "Error While VoltExtRefMode Changed - " + ex.Message);
                        }
                    }
                }
            }

            if (e.PropertyName == "CurrExtRefMode")
            {
                if (SelectedDevice != null)
                {
                    if (!SelectedDevice.Module.Pons.ExtRef.CurrExtRefMode.IsJustRead)
                    {
                        try
                        {
                            // The current reference mode is sent by ModeEnum name on every device
                            // type, with no numeric conversion as there is for the voltage mode.
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PonsCurrentProgMode, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.Pons.ExtRef.CurrExtRefMode.ModeEnum.ToString());
                            UpdateCurrExtRefMode.Update = true;
                            if (SelectedDevice.Module.Pons.ExtRef.CurrExtRefMode.ModeEnum == ExtRefModeEnum.Ext)
                            {
                                string ss = ReadValue.ReadString(SelectedDevice, CommandNames.PonsCurrentProgSource);
                                // The device's current source is read back first, so the
                                // CurrExtRefSource check below sees the device's value.
                                UpdateValue(ss, CommandNames.PonsCurrentProgSource);
                                // The same rule applies as for voltage: a Curr source reads the
                                // FSCR full scale, and any other source reads FSC.
                                if (SelectedDevice.Module.Pons.ExtRef.CurrExtRefSource.ModeEnum == ExtRefSourceEnum.Curr)
                                {
                                    SelectedDevice.Module.Pons.ExtRef.ExtCurrFsc.IsJustRead = true;
                                    SelectedDevice.Module.Pons.ExtRef.ExtCurrFsc.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentProgFSCR);

                                    SelectedDevice.Module.Pons.ExtRef.ExtCurrFsc.IsJustRead = false;
                                }
                                else
                                {
                                    SelectedDevice.Module.Pons.ExtRef.ExtCurrFsc.IsJustRead = true;
                                    SelectedDevice.Module.Pons.ExtRef.ExtCurrFsc.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentProgFSC);

                                    SelectedDevice.Module.Pons.ExtRef.ExtCurrFsc.IsJustRead = false;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, "Error While CurrExtRefMode Changed - " + ex.Message);
                        }
                    }
                }
            }

            if (e.PropertyName == "OVPExtRefMode")
            {
                if (SelectedDevice != null)
                {
                    if (!SelectedDevice.Module.Pons.ExtRef.OVPExtRefMode.IsJustRead)
                    {
                        try
                        {
                            // OVP mode is sent by Name. When it becomes Ext, a single full-scale
                            // command is read, with no dependence on the source.
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PonsVoltProtProgMode, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.Pons.ExtRef.OVPExtRefMode.Name);
                            UpdateOVPExtRefMode.Update = true;

                            if (SelectedDevice.Module.Pons.ExtRef.OVPExtRefMode.ModeEnum == ExtRefModeEnum.Ext)
                            {
                                SelectedDevice.Module.Pons.ExtRef.ExtOvpFsc.IsJustRead = true;
                                SelectedDevice.Module.Pons.ExtRef.ExtOvpFsc.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltProtProgFSC);
                                SelectedDevice.Module.Pons.ExtRef.ExtOvpFsc.IsJustRead = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, "Error While OVPExtRefMode Changed - " + ex.Message);
                        }
                    }
                }
            }

            if (e.PropertyName == "VoltExtRefSource")
            {
                if (SelectedDevice != null)
                {
                    if (!SelectedDevice.Module.Pons.ExtRef.VoltExtRefSource.IsJustRead)
                    {
                        try
                        {
                            // The source name is lowercased before sending. For example,
                            // ExtRefSourceEnum.Curr goes out as "curr".
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PonsVoltProgSource, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.Pons.ExtRef.VoltExtRefSource.ModeEnum.ToString().ToLower());
                            UpdateVoltExtRefSource.Update = true;

                            // Changing the source changes which full-scale command applies, so the
                            // matching full scale is read back right after the write.
                            if (SelectedDevice.Module.Pons.ExtRef.VoltExtRefSource.ModeEnum == ExtRefSourceEnum.Curr)
                            {
                                SelectedDevice.Module.Pons.ExtRef.ExtVoltFsc.IsJustRead = true;
                                SelectedDevice.Module.Pons.ExtRef.ExtVoltFsc.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltageProgFSCR);
                                SelectedDevice.Module.Pons.ExtRef.ExtVoltFsc.IsJustRead = false;
                            }
                            else
                            {
                                SelectedDevice.Module.Pons.ExtRef.ExtVoltFsc.IsJustRead = true;
                                SelectedDevice.Module.Pons.ExtRef.ExtVoltFsc.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltageProgFSC);
                                SelectedDevice.Module.Pons.ExtRef.ExtVoltFsc.IsJustRead = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, "Error While VoltExtRefSource Changed - " + ex.Message);
                        }
                    }
                }
            }
            if (e.PropertyName == "CurrExtRefSource")
            {
                if (SelectedDevice != null)
                {
                    if (!SelectedDevice.Module.Pons.ExtRef.CurrExtRefSource.IsJustRead)
                    {
                        try
                        {
                            // The current source is sent lowercased, the same as the voltage
                            // source.
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PonsCurrentProgSource, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.Pons.ExtRef.CurrExtRefSource.ModeEnum.ToString().ToLower());
                            UpdateCurrExtRefSource.Update = true;

                            // The current full scale is reread with FSCR for a Curr source and FSC
                            // otherwise, guarded by IsJustRead like the voltage case.
                            if (SelectedDevice.Module.Pons.ExtRef.CurrExtRefSource.ModeEnum == ExtRefSourceEnum.Curr)
                            {
                                SelectedDevice.Module.Pons.ExtRef.ExtCurrFsc.IsJustRead = true;
                                SelectedDevice.Module.Pons.ExtRef.ExtCurrFsc.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentProgFSCR);
                                SelectedDevice.Module.Pons.ExtRef.ExtCurrFsc.IsJustRead = false;
                            }
                            else
                            {
                                SelectedDevice.Module.Pons.ExtRef.ExtCurrFsc.IsJustRead = true;
                                SelectedDevice.Module.Pons.ExtRef.ExtCurrFsc.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentProgFSC);
                                SelectedDevice.Module.Pons.ExtRef.ExtCurrFsc.IsJustRead = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, "Error While CurrExtRefSource Changed - " + ex.Message);
                        }
                    } 
                }
            }
        }

        /// <summary>
        /// Writes a user-edited external voltage full-scale value. The command depends on the
        /// voltage source: FSCR for Curr, FSC otherwise. The value is then read back so the model
        /// shows what the device accepted.
        /// </summary>
        private void Pons_ExtVoltFsc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                // Values assigned by the read-backs in this file have IsJustRead set, so they stop
                // here instead of being written back to the device.
                if (!SelectedDevice.Module.Pons.ExtRef.ExtVoltFsc.IsJustRead)
                {
                    try
                    {
                        if (SelectedDevice.Module.Pons.ExtRef.VoltExtRefSource.ModeEnum == ExtRefSourceEnum.Curr)
                        {
                            // The value is formatted with the invariant culture, so 10.5 goes out
                            // as "10.5" even where the system locale uses a decimal comma.
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PonsVoltageProgFSCR, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.Pons.ExtRef.ExtVoltFsc.Value.ToString(CultureInfo.InvariantCulture));
                            // IsJustRead is set before assigning the read-back value. Without it,
                            // this assignment would raise Value again and re-enter this handler,
                            // writing the value once more.
                            SelectedDevice.Module.Pons.ExtRef.ExtVoltFsc.IsJustRead = true;
                            SelectedDevice.Module.Pons.ExtRef.ExtVoltFsc.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltageProgFSCR);
                            SelectedDevice.Module.Pons.ExtRef.ExtVoltFsc.IsJustRead = false;
                        }
                        else
                        {
                            // A non-Curr source writes through FSC with the same invariant
                            // formatting, then reads the value back the same way.
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PonsVoltageProgFSC, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.Pons.ExtRef.ExtVoltFsc.Value.ToString(CultureInfo.InvariantCulture));
                            SelectedDevice.Module.Pons.ExtRef.ExtVoltFsc.IsJustRead = true;
                            SelectedDevice.Module.Pons.ExtRef.ExtVoltFsc.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltageProgFSC);
                            SelectedDevice.Module.Pons.ExtRef.ExtVoltFsc.IsJustRead = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, "Error While ExtVoltFsc Changed - " + ex.Message);
                    }
                }
            }
        }
    }
}
