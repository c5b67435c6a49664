/*
 * Brings the steady-state view model in line with the hardware by reading the selected device's
 * current settings over its communication service and copying them into the device's module model.
 * It marks steady state active, refreshes the display status, and matches the reported system mode
 * against the module's known operating modes. An unknown mode ends the method with a confirmation
 * dialog. A known applicable mode leads to a per-mode branch: source and load only set view flags,
 * while battery simulator, battery tester and PV simulator read hard limits, catalogues,
 * selections and load states, sometimes writing a default back to the device. A mode that is not
 * applicable only reads the six hard limits.
 */
using System;
using System.Linq;
using Telerik.Windows.Controls;
using System.Windows;
using System.Threading;
using DeviceCommunication.Logging;
using CommunityToolkit.Mvvm.Messaging;
using DCRegen.Models;
using Telerik.Windows.Diagrams.Core;

namespace DCRegen.ViewModel
{
    public partial class SteadyStateViewModel : ViewModelBase
    {
        /// <summary>
        /// Runs as one blocking sequence of device reads and writes and needs SelectedDevice and
        /// its Module to be set. Each collection refill and each tab message is passed to
        /// Dispatcher.Invoke, which waits until the UI thread has run it. The steps after that
        /// point therefore see the filled catalogue: the profile, config and curve lookups further
        /// down search the list that was just rebuilt. Reordering these steps would make a lookup
        /// search a stale or empty list.
        /// </summary>
        public void Initialize()
        {
            // This is set before any device read, so it is already true even when the method
            // returns early for an unsupported mode.
            SelectedDevice.Module.IsSteadyStateActive = true;

            //UPDATE MPP UI IN SS
            var status = ReadValue.ReadStringLiveUpdate(SelectedDevice, CommandNames.DispLed, CancellationToken.None);
            // The status reply is read for every device, but only a real device passes it to
            // UpdateStatus, with the second argument true. Demo devices keep their module status
            // unchanged.
            if (!SelectedDevice.IsDemoDevice)
                SelectedDevice.Module.UpdateStatus(status, true);


            // The raw system-mode reply drives everything below. The operating mode is picked from
            // it, and that mode chooses the branch.
            var selectedMode = ReadValue.ReadString(SelectedDevice, CommandNames.SystemMode);
            // Matching is case-insensitive and by substring: the first mode whose name contains
            // the reply wins, so list order decides when several names contain it. For example, a
            // reply "BATSIM" picks the first mode whose name contains "batsim". An empty reply is
            // contained in every name, so it would pick the first mode.
            var mode = SelectedDevice.Module.OperatingModes.FirstOrDefault(x => x.Name.ToString().ToLowerInvariant().Contains(selectedMode.ToLowerInvariant()));
            // A mode the program does not know is not shown. The user is asked to switch the
            // device to the first known mode; OnConfirmationOperatingWindowClosed writes it, or
            // closes the program when the user declines.
            if (mode == null)
            {
                // The dialog is built on the UI thread through the dispatcher. The user's answer
                // is handled later by the Closed callback, not by code in this method.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // The message names the reply as it was read and offers the first known mode.
                    // If the module has no modes, the null-conditional gives null and the text
                    // after "Switch the device to" is left blank.
                    RadWindow.Confirm(new DialogParameters
                    {
                        Content = "The device is in the operating mode \"" + selectedMode + "\", which this program does not support." + Environment.NewLine + "Switch the device to " + SelectedDevice.Module.OperatingModes.FirstOrDefault()?.Name + "?",
                        OkButtonContent = "Yes",
                        CancelButtonContent = "No",
                        Closed = OnConfirmationOperatingWindowClosed,
                        Owner = Application.Current.MainWindow
                    });
                });
                // Returning here skips the mode assignment and every limit read, so the module
                // keeps whatever OperatingMode and limits it held before.
                return;
            }

            // The matched mode is stored before SetselectedOperatingModes runs, so that call
            // receives the device with its new mode already in place.
            SelectedDevice.Module.OperatingMode = mode;
            SetselectedOperatingModes(SelectedDevice);

            // Applicable modes go through the per-mode branches below. Any other mode falls
            // through to the final else branch, which only reads the voltage, current and power
            // limits.
            if (SelectedDevice.Module.OperatingMode.IsApplicable)
            {
                // This local is used only to choose the branch. The branches themselves read and
                // write through SelectedDevice.Module.
                var currentOpMode = SelectedDevice.Module.OperatingMode;
                //SOURCE
                if (currentOpMode.ModeEnum == OperatingModeEnum.SOURCE || currentOpMode.ModeEnum == OperatingModeEnum.None)
                {
                    // SOURCE and the None value share this path. It calls SetSourceModes with
                    // false and reads no limits.
                    SetSourceModes(false);
                }
                //LOAD
                else if (currentOpMode.ModeEnum == OperatingModeEnum.ELOAD)
                {
                    // The load branch only clears IsSourceMode. It reads no limits and leaves the
                    // Rating values as they were.
                    IsSourceMode = false;
                }
                //BATTERY SIMULATOR
                else if (currentOpMode.ModeEnum == OperatingModeEnum.BATSIM)
                {
                    //VOLTAGE HARD LIMIT
                    SelectedDevice.Module.Volt.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageHardLimitMax);
                    // Only the upper voltage limit is read in this branch, so Volt.MinValue keeps
                    // its earlier value. The Rating voltage follows the same maximum.
                    SelectedDevice.Module.Rating.Volt = SelectedDevice.Module.Volt.MaxValue;

                    //CURRENT HARD LIMIT
                    SelectedDevice.Module.Curr.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentHardLimitMin);
                    // Both current limits are read, and the Rating mirrors them: the maximum
                    // becomes Curr and the minimum becomes CurrNeg. For example, limits of -40 and
                    // 40 give a Rating.Curr of 40 and a Rating.CurrNeg of -40.
                    SelectedDevice.Module.Curr.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentHardLimitMax);
                    // Rating.Curr is copied from the value just read, so the two match until the
                    // next refresh.
                    SelectedDevice.Module.Rating.Curr = SelectedDevice.Module.Curr.MaxValue;
                    SelectedDevice.Module.Rating.CurrNeg = SelectedDevice.Module.Curr.MinValue;

                    //POWER HARD LIMIT
                    SelectedDevice.Module.Power.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PowerHardLimitMin);
                    // Power follows the same pattern as current. The maximum goes to Rating.Power
                    // and the minimum goes to Rating.PowerNeg.
                    SelectedDevice.Module.Power.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PowerHardLimitMax);
                    SelectedDevice.Module.Rating.Power = SelectedDevice.Module.Power.MaxValue;
                    SelectedDevice.Module.Rating.PowerNeg = SelectedDevice.Module.Power.MinValue;

                    //Battery Simulator Profile Type
                    var batteryType = ReadValue.ReadString(SelectedDevice, CommandNames.BatSimProfileType);

                    //Battery Simulator Model Types
                    SelectedDevice.Module.BatterySimDeviceModel.BatterySimModels.ForEach(x => { x.IsJustRead = true; });
                    // The model is chosen as the first name that contains the profile-type reply,
                    // ignoring case. IsJustRead is set to true on every candidate model before the
                    // assignment and back to false afterwards. If nothing matches, BatterySimModel
                    // becomes null and the check below skips all profile handling.
                    SelectedDevice.Module.BatterySimDeviceModel.BatterySimModel = SelectedDevice.Module.BatterySimDeviceModel.BatterySimModels.FirstOrDefault(x => x.Name.ToLowerInvariant().Contains(batteryType.ToLowerInvariant()));
                    SelectedDevice.Module.BatterySimDeviceModel.BatterySimModels.ForEach(x => { x.IsJustRead = false; });

                    if (SelectedDevice.Module.BatterySimDeviceModel.BatterySimModel != null)
                    {
                        // The catalogue is cleared and refilled on the UI thread. Because Invoke
                        // blocks, the list is complete before the profile selection is matched
                        // against it.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            string[] battserialist;
                            var battCat = ReadValue.ReadString(SelectedDevice, CommandNames.BatSimProfilecatalogue);
                            // Split returns at least one element. An empty reply therefore yields
                            // a single empty entry, which the filter below drops, leaving the
                            // catalogue empty.
                            battserialist = battCat.Split(',');
                            if (battserialist.Length > 0)
                            {
                                SelectedDevice.Module.BatterySimDeviceModel.BatterySimCatalogue.Clear();
                                foreach (string s in battserialist)
                                {
                                    // Empty pieces and the two "no profile found" replies are
                                    // skipped; the comparison trims each piece and ignores case.
                                    // Kept entries are stored trimmed, so "A, B ,NO Battery Model
                                    // profile FOUND" gives the catalogue A and B.
                                    if (!string.IsNullOrEmpty(s) && s.Trim().ToLower() != "NO Table Models Profile FOUND".ToLower() && s.Trim().ToLower() != "NO Battery Model profile FOUND".ToLower())
                                    {
                                        SelectedDevice.Module.BatterySimDeviceModel.BatterySimCatalogue.Add(s.Trim());
                                    }
                                }
                            }
                        });

                        var res = ReadValue.ReadString(SelectedDevice, CommandNames.BatSimProfileSelect);
                        // Either of the two "not selected" replies, compared ignoring case, is
                        // treated as no profile. The profile name is then cleared and
                        // IsProfileSelected becomes false.
                        if (res.ToLowerInvariant() == "Table Model profile Not Selected".ToLowerInvariant() || res.ToLowerInvariant() == "Battery Model profile Not Selected".ToLowerInvariant())
                        {
                            SelectedDevice.Module.BatterySimDeviceModel.IsProfileSelected = false;
                            SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.IsJustRead = true;
                            // The empty name is assigned while IsJustRead is true, the same way
                            // every reply-driven assignment in this method is bracketed.
                            SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.Name = "";
                            SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.IsJustRead = false;
                        }
                        else
                        {
                            SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.IsJustRead = true;
                            // The device reply is matched exactly against each catalogue entry,
                            // trimmed and ignoring case. If nothing matches, Name becomes null.
                            SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.Name = SelectedDevice.Module.BatterySimDeviceModel.BatterySimCatalogue.FirstOrDefault(x => x.ToLowerInvariant().Trim() == res.ToLowerInvariant().Trim());
                            SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.IsJustRead = false;
                            // A demo device whose reply matches no catalogue entry falls back to
                            // the first entry. If the catalogue is empty, that fallback is also
                            // null.
                            if (SelectedDevice.IsDemoDevice && SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.Name == null)
                            {
                                SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.Name = SelectedDevice.Module.BatterySimDeviceModel.BatterySimCatalogue.FirstOrDefault();
                            }
                            // IsProfileSelected becomes true on this path even when Name stayed
                            // null on a real device.
                            SelectedDevice.Module.BatterySimDeviceModel.IsProfileSelected = true;
                        }

                        // Demo and real devices report the load state differently. A demo device
                        // answers "1" when loaded, and a real device answers "loaded". Either
                        // comparison ignores case, and any other reply counts as not loaded.
                        var loaded = ReadValue.ReadString(SelectedDevice, CommandNames.BatSimLoad);
                        if (SelectedDevice.IsDemoDevice)
                            SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileLoaded = loaded.ToLowerInvariant() == "1".ToLowerInvariant() ? true : false;
                        else
                            SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileLoaded = loaded.ToLowerInvariant() == "loaded".ToLowerInvariant() ? true : false;

                        // Pack data is fetched only for a loaded profile. Demo devices use
                        // getBatteryPackData, and real devices use BatSimLoadedPackData.
                        if (SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileLoaded)
                        {
                            if (SelectedDevice.IsDemoDevice)
                                getBatteryPackData();
                            else
                                BatSimLoadedPackData();
                        }
                    }
                }
                //BATTERY TESTER
                else if (currentOpMode.ModeEnum == OperatingModeEnum.BATTEST)
                {
                    //VOLTAGE HARD LIMIT
                    SelectedDevice.Module.Volt.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageHardLimitMax);
                    // The battery tester reads the same six limits as the battery simulator and
                    // mirrors them into Rating in the same way. Volt.MinValue is again left
                    // untouched.
                    SelectedDevice.Module.Rating.Volt = SelectedDevice.Module.Volt.MaxValue;

                    //CURRENT HARD LIMIT
                    SelectedDevice.Module.Curr.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentHardLimitMin);
                    SelectedDevice.Module.Curr.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentHardLimitMax);
                    SelectedDevice.Module.Rating.Curr = SelectedDevice.Module.Curr.MaxValue;
                    SelectedDevice.Module.Rating.CurrNeg = SelectedDevice.Module.Curr.MinValue;

                    //POWER HARD LIMIT
                    SelectedDevice.Module.Power.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PowerHardLimitMin);
                    SelectedDevice.Module.Power.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PowerHardLimitMax);
                    SelectedDevice.Module.Rating.Power = SelectedDevice.Module.Power.MaxValue;
                    SelectedDevice.Module.Rating.PowerNeg = SelectedDevice.Module.Power.MinValue;

                    var opeartingType = string.Empty;
                    // The operating-mode reply can be numeric or textual. "0" and "standard" are
                    // both taken as the Standard type.
                    var res = ReadValue.ReadString(SelectedDevice, CommandNames.BatteryTestOperatingMode);

                    // In the Standard case the type is chosen by its enum text, and
                    // SequenceViewLoaded is reset. That way a later switch to sequence opens the
                    // sequence tab again.
                    if (res == "0" || res.ToLowerInvariant() == "STANDARD".ToLowerInvariant())
                    {
                        opeartingType = BatteryTestOperatingTypeEnum.Standard.ToString();
                        SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestOperatingType.IsJustRead = true;
                        SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestOperatingType = SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestOperatingTypes.FirstOrDefault(x => x.ModeEnum.ToString().ToLowerInvariant().Contains(opeartingType.ToLowerInvariant()));
                        SelectedDevice.Module.BatteryTestDeviceModel.SequenceViewLoaded = false;
                    }
                    else
                    {
                        // Any other reply is treated as sequence, and SequenceViewLoaded makes
                        // successive calls alternate. On the first call the sequence tab is
                        // requested and the flag is set. On the next call with the flag still set,
                        // the device is written back to Standard and the flag is cleared.
                        if (!SelectedDevice.Module.BatteryTestDeviceModel.SequenceViewLoaded)
                        {
                            opeartingType = BatteryTestOperatingTypeEnum.Sequence.ToString();
                            SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestOperatingType = SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestOperatingTypes.FirstOrDefault(x => x.Name.ToLowerInvariant().Contains(opeartingType.ToLowerInvariant()));
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                // The message is sent on the UI thread and carries only the device
                                // number.
                                WeakReferenceMessenger.Default.Send(new BatTestSeqTabItem() { DeviceNo = SelectedDevice.DeviceNo });
                            }));
                            SelectedDevice.Module.BatteryTestDeviceModel.SequenceViewLoaded = true;
                        }
                        else
                        {
                            // The set command is the formatted command text, a space, then the
                            // integer value of the Standard enum member. The mode is then read
                            // back so the selection follows what the device actually reports.
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryTestOperatingMode, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + (int)BatteryTestOperatingTypeEnum.Standard);
                            res = ReadValue.ReadString(SelectedDevice, CommandNames.BatteryTestOperatingMode);
                            BatteryTestOperatingTypeEnum operatingType = BatteryTestOperatingTypeEnum.Standard;
                            // For a demo device, operatingType is Standard on every path, so the
                            // type whose ModeEnum is Standard is chosen whatever the read-back
                            // reply says.
                            if (SelectedDevice.IsDemoDevice)
                            {
                                if (res == "0" || res.ToLowerInvariant() == "standrad".ToLowerInvariant())
                                {
                                    operatingType = BatteryTestOperatingTypeEnum.Standard;
                                }
                                
                                SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestOperatingType = SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestOperatingTypes.FirstOrDefault(x => x.ModeEnum == operatingType);
                            }
                            else
                            {
                                // A real device's read-back reply is matched as a substring of the
                                // type names, ignoring case. If nothing matches, the type becomes
                                // null.
                                SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestOperatingType = SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestOperatingTypes.FirstOrDefault(x => x.Name.ToString().ToLowerInvariant().Contains(res.ToLowerInvariant()));
                            }
                            SelectedDevice.Module.BatteryTestDeviceModel.SequenceViewLoaded = false;
                        }
                    }
                    // The battery config catalogue is rebuilt on the UI thread before the config
                    // selection is matched against it below.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        string[] batserialist;
                        var battCat = ReadValue.ReadString(SelectedDevice, CommandNames.BatteryTestConfigCat);
                        batserialist = battCat.Split(',');
                        if (batserialist.Length > 0)
                        {
                            // IsJustRead is true only around the Clear call. The entries are then
                            // added one by one with the flag already back to false.
                            SelectedDevice.Module.BatteryTestDeviceModel.BatteryTypeSelected.IsJustRead = true;
                            SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestTypes.Clear();
                            SelectedDevice.Module.BatteryTestDeviceModel.BatteryTypeSelected.IsJustRead = false;
                            foreach (string s in batserialist)
                            {
                                // Empty pieces and the "NO Battery Configs FOUND" reply are
                                // skipped; the comparison trims each piece and ignores case. Kept
                                // entries are stored trimmed.
                                if (!string.IsNullOrEmpty(s) && s.Trim().ToLower() != "NO Battery Configs FOUND".ToLower())
                                {
                                    SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestTypes.Add(s.Trim());
                                }
                            }
                        }
                    });

                    var test = ReadValue.ReadString(SelectedDevice, CommandNames.BatteryTestConfigSelect);
                    // Only this exact reply, ignoring case, counts as no config. Any other reply
                    // is looked up in the catalogue.
                    if (test.ToLowerInvariant() == "Battery Config Not Selected".ToLowerInvariant())
                    {
                        SelectedDevice.Module.BatteryTestDeviceModel.BatteryTypeSelected.IsJustRead = true;
                        SelectedDevice.Module.BatteryTestDeviceModel.BatteryTypeSelected.Name = "";
                        SelectedDevice.Module.BatteryTestDeviceModel.BatteryTypeSelected.IsJustRead = false;
                        SelectedDevice.Module.BatteryTestDeviceModel.IsProfileSelected = false;
                    }
                    else
                    {
                        SelectedDevice.Module.BatteryTestDeviceModel.BatteryTypeSelected.IsJustRead = true;
                        // The first catalogue entry that contains the reply is taken. With no
                        // match the name becomes null, yet IsProfileSelected is still set to true
                        // and ReadBatTestConfig still runs.
                        SelectedDevice.Module.BatteryTestDeviceModel.BatteryTypeSelected.Name = SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestTypes.FirstOrDefault(x => x.ToLowerInvariant().Contains(test.ToLowerInvariant()));
                        SelectedDevice.Module.BatteryTestDeviceModel.BatteryTypeSelected.IsJustRead = false;
                        SelectedDevice.Module.BatteryTestDeviceModel.IsProfileSelected = true;
                        // Battery Tester Parameters

                        ReadBatTestConfig();
                    }
                }
                //PV SIMULATOR
                else if (currentOpMode.ModeEnum == OperatingModeEnum.PVSIM)
                {
                    // Every exception raised in the PV simulator branch is caught below and
                    // logged. Whatever was assigned before the failure stays assigned, and the
                    // remaining steps are skipped.
                    try
                    {
                        //VOLTAGE HARD LIMIT
                        SelectedDevice.Module.Volt.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageHardLimitMax);
                        // The limits are read and mirrored into Rating exactly as in the two
                        // battery branches.
                        SelectedDevice.Module.Rating.Volt = SelectedDevice.Module.Volt.MaxValue;

                        //CURRENT HARD LIMIT
                        SelectedDevice.Module.Curr.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentHardLimitMin);
                        SelectedDevice.Module.Curr.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentHardLimitMax);
                        SelectedDevice.Module.Rating.Curr = SelectedDevice.Module.Curr.MaxValue;
                        SelectedDevice.Module.Rating.CurrNeg = SelectedDevice.Module.Curr.MinValue;

                        //POWER HARD LIMIT
                        SelectedDevice.Module.Power.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PowerHardLimitMin);
                        SelectedDevice.Module.Power.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PowerHardLimitMax);
                        SelectedDevice.Module.Rating.Power = SelectedDevice.Module.Power.MaxValue;
                        SelectedDevice.Module.Rating.PowerNeg = SelectedDevice.Module.Power.MinValue;

                        //PV SIM OPERATING TYPE
                        var opeartingType = string.Empty;
                        // The type reply "0" or "steady state", ignoring case, selects
                        // SteadyState. Any other reply is handled as profile mode.
                        var res = ReadValue.ReadString(SelectedDevice, CommandNames.PvsimTypeSelection);

                        if (res == "0" || res.ToLowerInvariant() == "Steady State".ToLowerInvariant())
                        {
                            opeartingType = PvSimOperatingTypesEnum.SteadyState.ToString();
                            // The SteadyState type is found by its enum text. ProfileViewLoaded is
                            // not changed on this path.
                            SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingType = SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingTypes.FirstOrDefault(x => x.ModeEnum.ToString().ToLowerInvariant().Contains(opeartingType.ToLowerInvariant()));
                        }
                        else
                        {
                            // ProfileViewLoaded alternates the same way as the battery tester's
                            // sequence flag. The first profile reply opens the profile tab, and
                            // the next one writes SteadyState back to the device.
                            if (!SelectedDevice.Module.PVSIMDeviceModel.ProfileViewLoaded)
                            {


                                // Both output-state branches do the same three things: select the
                                // Profiles type, send the profile-tab message on the UI thread,
                                // and set ProfileViewLoaded.
                                if (!SelectedDevice.Module.OutputState.Value)
                                {
                                    opeartingType = PvSimOperatingTypesEnum.Profiles.ToString();
                                    SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingType = SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingTypes.FirstOrDefault(x => x.Name.ToLowerInvariant().Contains(opeartingType.ToLowerInvariant()));

                                    //PV SIM PROFILE
                                    Application.Current.Dispatcher.Invoke(new Action(() =>
                                    {
                                        WeakReferenceMessenger.Default.Send(new PVSIMProfileTabItem() { DeviceNo = SelectedDevice.DeviceNo });
                                    }));
                                    SelectedDevice.Module.PVSIMDeviceModel.ProfileViewLoaded = true;
                                }
                                else
                                {
                                    opeartingType = PvSimOperatingTypesEnum.Profiles.ToString();
                                    SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingType = SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingTypes.FirstOrDefault(x => x.Name.ToLowerInvariant().Contains(opeartingType.ToLowerInvariant()));

                                    //PV SIM PROFILE
                                    Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        WeakReferenceMessenger.Default.Send(new PVSIMProfileTabItem() { DeviceNo = SelectedDevice.DeviceNo });
                                    });
                                    SelectedDevice.Module.PVSIMDeviceModel.ProfileViewLoaded = true;
                                }

                            }
                            else
                            {

                                // The integer value of SteadyState is written, then the type is
                                // read back. The read-back reply is matched as a substring of the
                                // type names, ignoring case.
                                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimTypeSelection, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + (int)PvSimOperatingTypesEnum.SteadyState);
                                res = ReadValue.ReadString(SelectedDevice, CommandNames.PvsimTypeSelection);
                                SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingType = SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingTypes.FirstOrDefault(x => x.Name.ToString().ToLowerInvariant().Contains(res.ToLowerInvariant()));
                            }

                        }

                        //PV SIM OPERATING MODE
                        var resCurveType = ReadValue.ReadString(SelectedDevice, CommandNames.PvsimModeSelection);

                        // The curve-type reply decides between the standard and array paths below.
                        SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingMode.IsJustRead = true;
                        // The reply has to match one of the mode names. With no match, the next
                        // line's member access throws and the catch below logs it.
                        SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingMode = SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingModes.FirstOrDefault(x => x.Name.ToLowerInvariant().Contains(resCurveType.ToLowerInvariant()));
                        SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingMode.IsJustRead = false;

                        // IsStandardMode is set only for Standard and Array. Any other ModeEnum
                        // leaves the value from a previous call, and that value then picks the
                        // path.
                        if (SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingMode.ModeEnum == PvSimOperatingModesEnum.Standard)
                        {
                            IsStandardMode = true;

                        }
                        else if (SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingMode.ModeEnum == PvSimOperatingModesEnum.Array)
                        {
                            IsStandardMode = false;

                        }

                        if (IsStandardMode)
                        {
                            // Standard mode reads the selected curve type. IsJustRead is set to
                            // true on the current selection and on every candidate before the new
                            // one is assigned.
                            var selectedCurveTYpe = ReadValue.ReadString(SelectedDevice, CommandNames.PvsimSelectedCurveType);

                            SelectedDevice.Module.PVSIMDeviceModel.PvSimSelectedCurveType.IsJustRead = true;
                            SelectedDevice.Module.PVSIMDeviceModel.PvSimCurveTypes.ForEach(x => x.IsJustRead = true);
                            SelectedDevice.Module.PVSIMDeviceModel.PvSimSelectedCurveType = SelectedDevice.Module.PVSIMDeviceModel.PvSimCurveTypes.FirstOrDefault(x => x.Name.ToString().ToLowerInvariant().Contains(selectedCurveTYpe.ToLowerInvariant()));


                            var curveLoaded = "";
                            // SNL is recognised by the curve type's Name. User-defined and EN50530
                            // are recognised by the text of ModeEnum.
                            if (SelectedDevice.Module.PVSIMDeviceModel.PvSimSelectedCurveType.Name.ToLowerInvariant() == "SNL".ToLowerInvariant())
                            {
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    // The SNL catalogue is read and applied on the UI thread. A
                                    // reply that contains or equals the "no SNL curves found" text
                                    // just empties AvailableCurveList.
                                    var snlCurv = ReadValue.ReadString(SelectedDevice, CommandNames.PvsimSLNCurvecatalogue);
                                    if (snlCurv.ToLowerInvariant().Contains("No SNL curves Found".ToLowerInvariant()) || snlCurv.ToUpperInvariant() == "NO SNL CURVES FOUND".ToUpperInvariant())
                                    {
                                        SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.IsJustRead = true;
                                        SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedCurveType.IsJustRead = true;
                                        SelectedDevice.Module.PVSIMDeviceModel.AvailableCurveList.Clear();
                                        SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.IsJustRead = false;
                                        SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedCurveType.IsJustRead = false;
                                    }
                                    else
                                    {
                                        string[] serialist;

                                        serialist = snlCurv.Split(',');
                                        if (serialist.Length > 0)
                                        {
                                            SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.IsJustRead = true;
                                            SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedCurveType.IsJustRead = true;
                                            SelectedDevice.Module.PVSIMDeviceModel.AvailableCurveList.Clear();
                                            foreach (string s in serialist)
                                            {
                                                // The placeholder check here compares each piece
                                                // untrimmed and in upper case, but the kept entries
                                                // are still stored trimmed.
                                                if (!string.IsNullOrEmpty(s) && s.ToUpperInvariant() != "NO SNL CURVES FOUND".ToUpperInvariant())
                                                {
                                                    SelectedDevice.Module.PVSIMDeviceModel.AvailableCurveList.Add(s.Trim());
                                                }
                                            }
                                            SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.IsJustRead = false;
                                            SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedCurveType.IsJustRead = false;
                                        }
                                    }
                                }));

                                curveLoaded = ReadValue.ReadString(SelectedDevice, CommandNames.PvsimCurveLoad);
                                // "File Not Selected" means there is no curve file, so
                                // SourceCurveSelected is cleared and the curve selection is not
                                // read.
                                if (curveLoaded.ToLowerInvariant() != "File Not Selected".ToLowerInvariant())
                                {
                                    var res1 = ReadValue.ReadString(SelectedDevice, CommandNames.PvsimCurveSelection);
                                    // A reply containing "SNL Curve Not Selected" leaves
                                    // SourceCurveSelected false and the selected name untouched.
                                    if (res1.ToLowerInvariant().Contains("SNL Curve Not Selected".ToLowerInvariant()))
                                    {
                                        SelectedDevice.Module.PVSIMDeviceModel.SourceCurveSelected = false;
                                    }
                                    else
                                    {
                                        SelectedDevice.Module.PVSIMDeviceModel.SourceCurveSelected = true;
                                    }
                                    if (SelectedDevice.Module.PVSIMDeviceModel.SourceCurveSelected)
                                    {
                                        // The first available curve that contains the reply is
                                        // used. If none contains it, the first curve in the list
                                        // is used instead, or null when the list is empty.
                                        var list = SelectedDevice.Module.PVSIMDeviceModel.AvailableCurveList.FirstOrDefault(x => x.ToLowerInvariant().Contains(res1.ToLowerInvariant()));
                                        if (list != null)
                                        {
                                            SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedCurveType.IsJustRead = true;
                                            SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedCurveType.Name = list;
                                            SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedCurveType.IsJustRead = false;
                                        }
                                        else
                                        {
                                            SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedCurveType.IsJustRead = true;
                                            SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedCurveType.Name = SelectedDevice.Module.PVSIMDeviceModel.AvailableCurveList.FirstOrDefault();
                                            SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedCurveType.IsJustRead = false;
                                        }
                                    }

                                }
                                else
                                {
                                    SelectedDevice.Module.PVSIMDeviceModel.SourceCurveSelected = false;
                                }
                            }
                            else if (SelectedDevice.Module.PVSIMDeviceModel.PvSimSelectedCurveType.ModeEnum.ToString().ToLowerInvariant() == "Userdefined".ToLowerInvariant())
                            {
                                // The user-defined path reads the same catalogue command as the
                                // SNL path. Every non-empty piece is kept, and only the
                                // whole-reply placeholder text differs.
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    var userDefined = ReadValue.ReadString(SelectedDevice, CommandNames.PvsimSLNCurvecatalogue);
                                    if (userDefined.ToLowerInvariant().Contains("NO USER DEFINED CURVES FOUND".ToLowerInvariant()))
                                    {
                                        SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.IsJustRead = true;
                                        SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedCurveType.IsJustRead = true;
                                        SelectedDevice.Module.PVSIMDeviceModel.AvailableCurveList.Clear();
                                        SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.IsJustRead = false;
                                        SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedCurveType.IsJustRead = false;
                                    }
                                    else
                                    {
                                        string[] serialist;

                                        serialist = userDefined.Split(',');
                                        if (serialist.Length > 0)
                                        {
                                            SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.IsJustRead = true;
                                            SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedCurveType.IsJustRead = true;
                                            SelectedDevice.Module.PVSIMDeviceModel.AvailableCurveList.Clear();
                                            foreach (string s in serialist)
                                            {
                                                if (!string.IsNullOrEmpty(s))
                                                {
                                                    SelectedDevice.Module.PVSIMDeviceModel.AvailableCurveList.Add(s.Trim());
                                                }
                                            }
                                            SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.IsJustRead = false;
                                            SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedCurveType.IsJustRead = false;
                                        }
                                    }
                                }));

                                curveLoaded = ReadValue.ReadString(SelectedDevice, CommandNames.PvsimCurveLoad);
                                if (curveLoaded.ToLowerInvariant() != "File Not Selected".ToLowerInvariant())
                                {
                                    var userDefined = ReadValue.ReadString(SelectedDevice, CommandNames.PvsimCurveSelection);
                                    // The substring "Curve Not Selected" also covers the longer
                                    // SNL wording, so either reply leaves SourceCurveSelected
                                    // false.
                                    if (userDefined.ToLowerInvariant().Contains("Curve Not Selected".ToLowerInvariant()))
                                    {
                                        SelectedDevice.Module.PVSIMDeviceModel.SourceCurveSelected = false;
                                    }
                                    else
                                    {
                                        SelectedDevice.Module.PVSIMDeviceModel.SourceCurveSelected = true;
                                    }
                                    if (SelectedDevice.Module.PVSIMDeviceModel.SourceCurveSelected)
                                    {
                                        // The curve is matched by substring with a first-entry
                                        // fallback, in the same way as on the SNL path.
                                        var list = SelectedDevice.Module.PVSIMDeviceModel.AvailableCurveList.FirstOrDefault(x => x.ToLowerInvariant().Contains(userDefined.ToLowerInvariant()));
                                        if (list != null)
                                        {
                                            SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedCurveType.IsJustRead = true;
                                            SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedCurveType.Name = list;
                                            SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedCurveType.IsJustRead = false;
                                        }
                                        else
                                        {
                                            SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedCurveType.IsJustRead = true;

                                            SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedCurveType.Name = SelectedDevice.Module.PVSIMDeviceModel.AvailableCurveList.FirstOrDefault();
                                            SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedCurveType.IsJustRead = false;
                                        }




                                    }

                                }
                                else
                                {
                                    SelectedDevice.Module.PVSIMDeviceModel.SourceCurveSelected = false;
                                }

                                // A status reply containing "clipped", ignoring case, sets Status
                                // to "CLIPPED". Any other reply sets Status to an empty string.
                                if (ReadValue.ReadString(SelectedDevice, CommandNames.PvsimStatus).ToLower().Contains("Clipped".ToLower()))
                                {
                                    SelectedDevice.Module.PVSIMDeviceModel.Status = "CLIPPED";
                                }
                                else
                                {
                                    SelectedDevice.Module.PVSIMDeviceModel.Status = "";
                                }
                                if (curveLoaded.ToLowerInvariant() != "File Not Selected".ToLowerInvariant())
                                {
                                    // Only a reply equal to "loaded", ignoring case, sets
                                    // CurveState to true. "File Not Selected" and every other
                                    // reply give false.
                                    CurveState = curveLoaded.ToLowerInvariant() == "loaded".ToLowerInvariant() ? true : false;
                                }
                                else
                                {
                                    CurveState = false;
                                }
                                SelectedDevice.Module.PVSIMDeviceModel.IsCurveLoaded = CurveState;

                                if (CurveState)
                                {
                                    // Curve data points are requested only when the user-defined
                                    // curve is loaded.
                                    getUserdefinedCurveDataPoints();

                                }
                            }
                            else if (SelectedDevice.Module.PVSIMDeviceModel.PvSimSelectedCurveType.ModeEnum.ToString().ToLowerInvariant() == "en50530".ToLowerInvariant())
                            {
                                // The EN50530 path marks a curve as selected without reading any
                                // curve selection. Instead it reads the technology type and the
                                // test type.
                                SelectedDevice.Module.PVSIMDeviceModel.SourceCurveSelected = true;
                                #region Technology Type
                                var technologyReply = ReadValue.ReadString(SelectedDevice, CommandNames.PvsimENCurveTechnologyType);
                                string technologyName = "";
                                // The technology reply may be numeric or textual: "0" or the cSi
                                // name gives cSi, and "1" or the ThinFilm name gives ThinFilm.
                                if (technologyReply == "0" || technologyReply.ToLowerInvariant() == PvSimTechnologyTypeEnum.cSi.ToString().ToLowerInvariant())
                                {
                                    technologyName = PvSimTechnologyTypeEnum.cSi.ToString();
                                }
                                else if (technologyReply == "1" || technologyReply.ToLowerInvariant() == PvSimTechnologyTypeEnum.ThinFilm.ToString().ToLowerInvariant())
                                {
                                    technologyName = PvSimTechnologyTypeEnum.ThinFilm.ToString();
                                }
                                // If the reply matches neither type, technologyName stays empty. Every
                                // name contains the empty string, so the first technology type is
                                // chosen.
                                SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedTechnologyType.Name = SelectedDevice.Module.PVSIMDeviceModel.TechnologyType.FirstOrDefault(x => x.ToUpperInvariant().Contains(technologyName.ToUpperInvariant()));


                                #endregion

                                #region Test Type
                                var ENTest = ReadValue.ReadString(SelectedDevice, CommandNames.PvSimSourceENCurveTestType);
                                string testlist = "";
                                // The test type is decoded like the technology: "0" or STATIC, "1"
                                // or DYNAMIC. An unmatched reply leaves testlist empty, and that
                                // matches the first test type.
                                if (ENTest == "0" || ENTest.ToLowerInvariant() == PvSimTestTypeEnum.STATIC.ToString().ToLowerInvariant())
                                {
                                    testlist = PvSimTestTypeEnum.STATIC.ToString();
                                }
                                else if (ENTest == "1" || ENTest.ToLowerInvariant() == PvSimTestTypeEnum.DYNAMIC.ToString().ToLowerInvariant())
                                {
                                    testlist = PvSimTestTypeEnum.DYNAMIC.ToString();
                                }
                                SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedTestType.IsJustRead = true;
                                SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedTestType.Name = SelectedDevice.Module.PVSIMDeviceModel.TestType.FirstOrDefault(x => x.ToUpperInvariant().Contains(testlist.ToUpperInvariant()));
                                SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedTestType.IsJustRead = false;
                                #endregion
                            }
                            // The load state is read again after every standard curve type, so
                            // IsCurveLoaded always reflects this final read. On the user-defined
                            // path this repeats the earlier read.
                            curveLoaded = ReadValue.ReadString(SelectedDevice, CommandNames.PvsimCurveLoad);
                            if (curveLoaded.ToLowerInvariant() != "File Not Selected".ToLowerInvariant())
                            {
                                CurveState = curveLoaded.ToLowerInvariant() == "loaded".ToLowerInvariant() ? true : false;
                            }
                            else
                            {
                                CurveState = false;
                            }
                            SelectedDevice.Module.PVSIMDeviceModel.IsCurveLoaded = CurveState;
                        }
                        else
                        {
                            // Array mode reads the curve type first, because it has to be SNL
                            // before the array data is handled.
                            var selectedCurveTYpe = ReadValue.ReadString(SelectedDevice, CommandNames.PvsimSelectedCurveType);
                            SelectedDevice.Module.PVSIMDeviceModel.PvSimSelectedCurveType.IsJustRead = true;
                            SelectedDevice.Module.PVSIMDeviceModel.PvSimCurveTypes.ForEach(x => x.IsJustRead = true);
                            SelectedDevice.Module.PVSIMDeviceModel.PvSimSelectedCurveType = SelectedDevice.Module.PVSIMDeviceModel.PvSimCurveTypes.FirstOrDefault(x => x.Name.ToString().ToLowerInvariant().Contains(selectedCurveTYpe.ToLowerInvariant()));

                            // A curve type other than SNL is switched to SNL. A demo device is
                            // sent the enum name, while a real device is sent 0. The type is then
                            // read back and matched again.
                            if (SelectedDevice.Module.PVSIMDeviceModel.PvSimSelectedCurveType.ModeEnum != PvSimCurveTypeEnum.SNL)
                            {
                                if (SelectedDevice.IsDemoDevice)
                                {
                                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimSelectedCurveType, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + PvSimCurveTypeEnum.SNL);
                                }
                                else
                                {
                                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimSelectedCurveType, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + 0);
                                }
                            }

                            selectedCurveTYpe = ReadValue.ReadString(SelectedDevice, CommandNames.PvsimSelectedCurveType);
                            SelectedDevice.Module.PVSIMDeviceModel.PvSimSelectedCurveType.IsJustRead = true;
                            SelectedDevice.Module.PVSIMDeviceModel.PvSimCurveTypes.ForEach(x => x.IsJustRead = true);
                            SelectedDevice.Module.PVSIMDeviceModel.PvSimSelectedCurveType = SelectedDevice.Module.PVSIMDeviceModel.PvSimCurveTypes.FirstOrDefault(x => x.Name.ToString().ToLowerInvariant().Contains(selectedCurveTYpe.ToLowerInvariant()));

                            // AvailableArrayList is checked right after getArrayDirectoryData. An
                            // empty list takes the no-array branch below.
                            getArrayDirectoryData();
                            if (SelectedDevice.Module.PVSIMDeviceModel.AvailableArrayList.Count() > 0)
                            {
                                // The remembered array name is fetched from the device only when
                                // it is null or empty, so a name kept from an earlier call takes
                                // precedence.
                                if (string.IsNullOrEmpty(SelectedDevice.Module.PVSIMDeviceModel.PreviousSlectedArrayName))
                                    SelectedDevice.Module.PVSIMDeviceModel.PreviousSlectedArrayName = getSelectedArrayName();

                                // A demo device matches the remembered name as a substring of the
                                // available arrays, and ArraySelected becomes true even when no
                                // array matches.
                                if (SelectedDevice.IsDemoDevice)
                                {
                                    var arraySe = SelectedDevice.Module.PVSIMDeviceModel.PreviousSlectedArrayName;
                                    SelectedDevice.Module.PVSIMDeviceModel.SourceArrayType.IsJustRead = true;
                                    SelectedDevice.Module.PVSIMDeviceModel.SourceArrayType.Name = SelectedDevice.Module.PVSIMDeviceModel.AvailableArrayList.FirstOrDefault(x => x.ToLowerInvariant().Contains(arraySe.ToLowerInvariant()));
                                    SelectedDevice.Module.PVSIMDeviceModel.SourceArrayType.IsJustRead = false;
                                    SelectedDevice.Module.PVSIMDeviceModel.ArraySelected = true;
                                }
                                else
                                {
                                    // For a real device, a remembered name that is found selects
                                    // that array. If it is not found and the output is on, nothing
                                    // is selected. If it is not found and the output is off, the
                                    // first array is used.
                                    if (SelectedDevice.Module.PVSIMDeviceModel.PreviousSlectedArrayName != null)
                                    {
                                        SelectedDevice.Module.PVSIMDeviceModel.SourceArrayType.IsJustRead = true;
                                        SelectedDevice.Module.PVSIMDeviceModel.SourceArrayType.Name = SelectedDevice.Module.PVSIMDeviceModel.AvailableArrayList.FirstOrDefault(x => x.ToLowerInvariant().Contains(SelectedDevice.Module.PVSIMDeviceModel.PreviousSlectedArrayName.ToLowerInvariant()));
                                        SelectedDevice.Module.PVSIMDeviceModel.SourceArrayType.IsJustRead = false;

                                        if (!string.IsNullOrEmpty(SelectedDevice.Module.PVSIMDeviceModel.SourceArrayType.Name))
                                        {
                                            SelectedDevice.Module.PVSIMDeviceModel.ArraySelected = true;
                                            SelectedDevice.Module.PVSIMDeviceModel.IsSelectedArrayAvailable = true;
                                        }
                                        else
                                        {
                                            if (SelectedDevice.Module.OutputState.Value)
                                            {
                                                SelectedDevice.Module.PVSIMDeviceModel.ArraySelected = false;
                                                SelectedDevice.Module.PVSIMDeviceModel.IsSelectedArrayAvailable = false;
                                            }
                                            else
                                            {
                                                SelectedDevice.Module.PVSIMDeviceModel.SourceArrayType.IsJustRead = true;
                                                SelectedDevice.Module.PVSIMDeviceModel.SourceArrayType.Name = SelectedDevice.Module.PVSIMDeviceModel.AvailableArrayList.FirstOrDefault();
                                                SelectedDevice.Module.PVSIMDeviceModel.ArraySelected = true;
                                                SelectedDevice.Module.PVSIMDeviceModel.IsSelectedArrayAvailable = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // With no remembered name the same output-state rule
                                        // applies. Output on leaves nothing selected, and output
                                        // off selects the first array.
                                        if (SelectedDevice.Module.OutputState.Value)
                                        {
                                            SelectedDevice.Module.PVSIMDeviceModel.ArraySelected = false;
                                            SelectedDevice.Module.PVSIMDeviceModel.IsSelectedArrayAvailable = false;
                                        }
                                        else
                                        {
                                            SelectedDevice.Module.PVSIMDeviceModel.SourceArrayType.IsJustRead = true;
                                            SelectedDevice.Module.PVSIMDeviceModel.SourceArrayType.Name = SelectedDevice.Module.PVSIMDeviceModel.AvailableArrayList.FirstOrDefault();
                                            SelectedDevice.Module.PVSIMDeviceModel.ArraySelected = true;
                                            SelectedDevice.Module.PVSIMDeviceModel.IsSelectedArrayAvailable = true;
                                        }
                                    }


                                }
                            }
                            else
                            {
                                // With no arrays, ArraySelected is false, and
                                // IsSelectedArrayAvailable is the inverse of the output state.
                                SelectedDevice.Module.PVSIMDeviceModel.ArraySelected = false;
                                if (SelectedDevice.Module.OutputState.Value)
                                {
                                    SelectedDevice.Module.PVSIMDeviceModel.IsSelectedArrayAvailable = false;
                                }
                                else
                                {
                                    SelectedDevice.Module.PVSIMDeviceModel.IsSelectedArrayAvailable = true;
                                }
                            }





                            var res1 = "";

                            // The load state is decoded as in the standard path. Only "loaded",
                            // ignoring case, gives true.
                            res1 = ReadValue.ReadString(SelectedDevice, CommandNames.PvsimCurveLoad);
                            if (res1.ToLowerInvariant() != "File Not Selected".ToLowerInvariant())
                            {
                                CurveState = res1.ToLowerInvariant() == "loaded".ToLowerInvariant() ? true : false;
                            }
                            else
                            {
                                CurveState = false;
                            }
                            SelectedDevice.Module.PVSIMDeviceModel.IsCurveLoaded = CurveState;

                            // With the output off, the selected array's data is loaded, and curve
                            // points are fetched only when a curve is loaded. With the output on,
                            // the running array's data is loaded and curve points are always
                            // fetched. Both cases run on the UI thread.
                            if (!SelectedDevice.Module.OutputState.Value)
                            {
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    GetDataFromFileCommand(SelectedDevice.Module.PVSIMDeviceModel.SourceArrayType.Name);
                                    if (SelectedDevice.Module.PVSIMDeviceModel.IsCurveLoaded)
                                    {
                                        getUserdefinedCurveDataPoints();
                                    }
                                });
                            }
                            else
                            {
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    GetRunningArrayDataFromFileCommand(SelectedDevice.Module.PVSIMDeviceModel.SourceArrayType.Name);
                                    getUserdefinedCurveDataPoints();
                                });
                            }
                        }


                    }
                    catch (Exception ex)
                    {
                        // Only the exception message is logged, so the stack trace is lost.
                        // Initialize returns normally after this.
                        Logger.Log(Logger.LogSeverity.Error, ex.Message);
                    }
                }

            }
            else
            {
                // Modes that are not applicable read all six limits, including the minimum
                // voltage, through the live-update reads with no cancellation. Rating is not
                // updated here, unlike in the per-mode branches.
                SelectedDevice.Module.Volt.MinValue = ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.VoltageHardLimitMin, CancellationToken.None);
                SelectedDevice.Module.Volt.MaxValue = ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.VoltageHardLimitMax, CancellationToken.None);
                SelectedDevice.Module.Curr.MinValue = ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.CurrentHardLimitMin, CancellationToken.None);
                SelectedDevice.Module.Curr.MaxValue = ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.CurrentHardLimitMax, CancellationToken.None);
                SelectedDevice.Module.Power.MinValue = ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.PowerHardLimitMin, CancellationToken.None);
                SelectedDevice.Module.Power.MaxValue = ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.PowerHardLimitMax, CancellationToken.None);
            }
        }


    }
}
