/*
 * Keeps the EN 50530 curve settings of a PV simulator device in step between this view model and
 * the instrument. Reading queries the technology type, rated voltage and power with their limits
 * and eight curve coefficients through ReadValue, then fetches the curve points for the chart. The
 * property-changed handlers send a user-edited value as a SCPI command, read back what the device
 * holds and store that instead. Each setting's IsJustRead flag marks assignments that come from
 * the device, so the handlers don't write them back; code assigning device values sets the flag
 * first and clears it afterwards. Restoring defaults uses fixed local values on a demo device and
 * a device command otherwise.
 */
using CommunityToolkit.Mvvm.Input;
using DCRegen.Models;
using DCRegen.Utility;
using DeviceCommunication.Logging;
using System;
using System.Globalization;
using System.Linq;
using Telerik.Windows.Controls;

namespace DCRegen.ViewModel
{
    public partial class PVSIMConfigViewModel : ViewModelBase
    {
        #region Private Methods
        /// <summary>
        /// Reads every EN curve setting from the device into PVSIMDeviceModel, one query per value.
        /// There is no try/catch here, so a failing read throws out of the method, leaves the later
        /// settings at their old values and skips the curve fetch.
        /// </summary>
        private void ReadENCurveSettings()
        {
            UpdateIsJustRead();

            // The instrument reports the technology type as a code: "0" maps to cSi and "1" maps
            // to ThinFilm. Any other reply leaves technologyName empty.
            var techtype = ReadValue.ReadString(SelectedDevice, CommandNames.PvsimENCurveTechnologyType);

            string technologyName = "";
            if (techtype == "0")
            {
                technologyName = PvSimTechnologyTypeEnum.cSi.ToString();
            }
            else if (techtype == "1")
            {
                technologyName = PvSimTechnologyTypeEnum.ThinFilm.ToString();
            }

            // Matching is by case-insensitive substring against the TechnologyType list entries.
            // With an empty technologyName this picks the first entry, and with an empty list it gives
            // null.
            SelectedDevice.Module.PVSIMDeviceModel.SelectedTechnologyType.Name = SelectedDevice.Module.PVSIMDeviceModel.TechnologyType.FirstOrDefault(x => x.ToUpperInvariant().Contains(technologyName.ToUpperInvariant()));
            // Rated voltage and rated power each take a value plus a minimum and maximum, read as
            // three separate queries.
            SelectedDevice.Module.PVSIMDeviceModel.RatedVoltage.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimENCurveRatedVolt);
            SelectedDevice.Module.PVSIMDeviceModel.RatedVoltage.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimENCurveRatedVoltMin);
            SelectedDevice.Module.PVSIMDeviceModel.RatedVoltage.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimENCurveRatedVoltMax);
            SelectedDevice.Module.PVSIMDeviceModel.RatedPower.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimENCurveRatedPower);
            SelectedDevice.Module.PVSIMDeviceModel.RatedPower.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimENCurveRatedPowerMin);
            SelectedDevice.Module.PVSIMDeviceModel.RatedPower.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimENCurveRatedPowerMax);

            // Each of the eight coefficients gets its value and limits here;
            // getStandardCoefficients later rereads only the values, not the limits.
            SelectedDevice.Module.PVSIMDeviceModel.FFU.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimENCurveFFU);
            SelectedDevice.Module.PVSIMDeviceModel.FFU.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimENCurveFFUMin);
            SelectedDevice.Module.PVSIMDeviceModel.FFU.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimENCurveFFUMax);
            SelectedDevice.Module.PVSIMDeviceModel.FFI.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimENCurveFFI);
            SelectedDevice.Module.PVSIMDeviceModel.FFI.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimENCurveFFIMin);
            SelectedDevice.Module.PVSIMDeviceModel.FFI.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimENCurveFFIMax);
            SelectedDevice.Module.PVSIMDeviceModel.CG.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimENCurveCg);
            SelectedDevice.Module.PVSIMDeviceModel.CG.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimENCurveCgMin);
            SelectedDevice.Module.PVSIMDeviceModel.CG.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimENCurveCgMax);
            SelectedDevice.Module.PVSIMDeviceModel.CV.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimENCurveCV);
            SelectedDevice.Module.PVSIMDeviceModel.CV.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimENCurveCVMin);
            SelectedDevice.Module.PVSIMDeviceModel.CV.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimENCurveCVMax);
            SelectedDevice.Module.PVSIMDeviceModel.CR.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimENCurveCR);
            SelectedDevice.Module.PVSIMDeviceModel.CR.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimENCurveCRMin);
            SelectedDevice.Module.PVSIMDeviceModel.CR.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimENCurveCRMax);
            SelectedDevice.Module.PVSIMDeviceModel.VL2H.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimENCurveVL2H);
            SelectedDevice.Module.PVSIMDeviceModel.VL2H.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimENCurveVL2HMin);
            SelectedDevice.Module.PVSIMDeviceModel.VL2H.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimENCurveVL2HMax);
            SelectedDevice.Module.PVSIMDeviceModel.Alpha.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimENCurveAlpha);
            SelectedDevice.Module.PVSIMDeviceModel.Alpha.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimENCurveAlphaMin);
            SelectedDevice.Module.PVSIMDeviceModel.Alpha.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimENCurveAlphaMax);
            SelectedDevice.Module.PVSIMDeviceModel.Beta.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimENCurveBeta);
            SelectedDevice.Module.PVSIMDeviceModel.Beta.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimENCurveBetaMin);
            SelectedDevice.Module.PVSIMDeviceModel.Beta.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimENCurveBetaMax);

            // The curve the device built from these settings is read back for the chart.
            getEN50530CurveDataPoints();
        }

        /// <summary>
        /// Handles every property change of SelectedTechnologyType, with no PropertyName filter,
        /// unlike the value handlers below. Enum.Parse needs Name to match a
        /// PvSimTechnologyTypeEnum member exactly, case included, and a mismatch throws because
        /// there is no try/catch here.
        /// </summary>
        private void SelectedTechnologyType_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (!SelectedDevice.Module.PVSIMDeviceModel.SelectedTechnologyType.IsJustRead && SelectedDevice.Module.PVSIMDeviceModel.SelectedTechnologyType.Name != null)
            {
                // The command is the set-command string, a space, then the integer value of the
                // enum member named by Name.
                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimENCurveTechnologyType, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + ((int)Enum.Parse(typeof(PvSimTechnologyTypeEnum), SelectedDevice.Module.PVSIMDeviceModel.SelectedTechnologyType.Name)));
                // The device's reply, not the local selection, decides the name stored below, so
                // the list shows what the instrument accepted.
                var techtype = ReadValue.ReadString(SelectedDevice, CommandNames.PvsimENCurveTechnologyType);
                string technologyName = "";
                if (techtype == "0")
                {
                    technologyName = PvSimTechnologyTypeEnum.cSi.ToString();
                }
                else if (techtype == "1")
                {
                    technologyName = PvSimTechnologyTypeEnum.ThinFilm.ToString();
                }

                // Set before Name is assigned. If that assignment raises this handler again, the
                // nested call skips the write and only clears the flag.
                SelectedDevice.Module.PVSIMDeviceModel.SelectedTechnologyType.IsJustRead = true;
                // If the reply is neither "0" nor "1", technologyName stays empty. Contains("") is true
                // for every entry, so the first TechnologyType entry is selected rather than null.
                SelectedDevice.Module.PVSIMDeviceModel.SelectedTechnologyType.Name = SelectedDevice.Module.PVSIMDeviceModel.TechnologyType.FirstOrDefault(x => x.ToUpperInvariant().Contains(technologyName.ToUpperInvariant()));

                // A change of technology type changes the instrument's coefficient set, so all
                // coefficients are read back. That method clears their IsJustRead flags when done.
                getStandardCoefficients();
            }
            // Cleared on every path, so a flag set by a read is consumed by one change
            // notification and the next user change is written.
            SelectedDevice.Module.PVSIMDeviceModel.SelectedTechnologyType.IsJustRead = false;
        }
        /// <summary>
        /// Entry point for a selection made in the view. techname is used only for the null check;
        /// the value written is taken from SelectedTechnologyType.Name, so Name must already hold
        /// the new selection when this is called.
        /// </summary>
        public void OnTechnologySelectionChanged(string techname)
        {
            if (!SelectedDevice.Module.PVSIMDeviceModel.SelectedTechnologyType.IsJustRead && techname != null)
            {
                // The same write as in SelectedTechnologyType_PropertyChanged: the set-command, a
                // space, and the integer value of the enum member parsed from Name.
                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimENCurveTechnologyType, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + ((int)Enum.Parse(typeof(PvSimTechnologyTypeEnum), SelectedDevice.Module.PVSIMDeviceModel.SelectedTechnologyType.Name)));
                var techtype = ReadValue.ReadString(SelectedDevice, CommandNames.PvsimENCurveTechnologyType);
                string technologyName = "";
                if (techtype == "0")
                {
                    technologyName = PvSimTechnologyTypeEnum.cSi.ToString();
                }
                else if (techtype == "1")
                {
                    technologyName = PvSimTechnologyTypeEnum.ThinFilm.ToString();
                }

                // Marks the assignment below as device-sourced so the Name change handler does not
                // send it again.
                SelectedDevice.Module.PVSIMDeviceModel.SelectedTechnologyType.IsJustRead = true;
                SelectedDevice.Module.PVSIMDeviceModel.SelectedTechnologyType.Name = SelectedDevice.Module.PVSIMDeviceModel.TechnologyType.FirstOrDefault(x => x.ToUpperInvariant().Contains(technologyName.ToUpperInvariant()));

                // The coefficient set follows the technology type, so the coefficients are reread.
                // That method also clears their flags.
                getStandardCoefficients();
            }
            // Cleared whether or not a write happened, so the following selection is handled
            // again.
            SelectedDevice.Module.PVSIMDeviceModel.SelectedTechnologyType.IsJustRead = false;
        }
        /// <summary>
        /// Sends testName unchanged after the set-command and a space. The selected entry is then
        /// the first TestType entry containing testName, compared in lower case, so testName must
        /// not be null. An empty testName selects the first entry, and no match gives null.
        /// </summary>
        public void OnTestSelectionChanged(string testName)
        {
            if (!SelectedDevice.Module.PVSIMDeviceModel.SelectedTestType.IsJustRead)
            {
                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvSimENCurveTestType, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + testName);
                var techtype = ReadValue.ReadString(SelectedDevice, CommandNames.PvSimENCurveTestType);
                // Set before Name is assigned so the resulting change is treated as
                // device-sourced.
                SelectedDevice.Module.PVSIMDeviceModel.SelectedTestType.IsJustRead = true;
                SelectedDevice.Module.PVSIMDeviceModel.SelectedTestType.Name = SelectedDevice.Module.PVSIMDeviceModel.TestType.FirstOrDefault(x => x.ToLowerInvariant().Contains(testName.ToLowerInvariant()));
            }
            // Cleared on both paths so the next selection from the view is written.
            SelectedDevice.Module.PVSIMDeviceModel.SelectedTestType.IsJustRead = false;

        }
        /// <summary>
        /// Reacts only to changes of CG.Value. A user edit is written, the device's value is read
        /// back and stored, so a value the device adjusts is shown as the device holds it.
        /// </summary>
        private void CG_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.PVSIMDeviceModel.CG.IsJustRead)
                {
                    try
                    {
                        // The invariant culture keeps a dot as the decimal separator, so 2.514 is
                        // sent as "2.514" even when the UI culture would format it as "2,514".
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimENCurveCg, SelectedDevice.DeviceParam,
                                                  SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.PVSIMDeviceModel.CG.Value.ToString(CultureInfo.InvariantCulture));
                        // Set before the read-back assignment, so the change notification it
                        // raises does not send the same value again.
                        SelectedDevice.Module.PVSIMDeviceModel.CG.IsJustRead = true;
                        var updatedvalue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimENCurveCg);
                        SelectedDevice.Module.PVSIMDeviceModel.CG.Value = updatedvalue;
                    }
                    catch (Exception ex)
                    {
                        // A failed write or read is only logged. CG.Value keeps the user's entry,
                        // which may differ from the device.
                        Logger.Log(Logger.LogSeverity.Error, "Error While cSI CG Property Changed - " + ex.Message);
                    }
                }
                // Outside the try, so the flag is cleared even after a failure and the next edit
                // is written.
                SelectedDevice.Module.PVSIMDeviceModel.CG.IsJustRead = false;
            }
        }

        /// <summary>
        /// Same write, read back and store sequence as CG_PropertyChanged, applied to FFU.Value.
        /// </summary>
        private void FFU_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.PVSIMDeviceModel.FFU.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimENCurveFFU, SelectedDevice.DeviceParam,
                                                  SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.PVSIMDeviceModel.FFU.Value.ToString(CultureInfo.InvariantCulture));
                        // Marks the read-back assignment as device-sourced so it isn't written
                        // again.
                        SelectedDevice.Module.PVSIMDeviceModel.FFU.IsJustRead = true;
                        var updatedvalue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimENCurveFFU);
                        SelectedDevice.Module.PVSIMDeviceModel.FFU.Value = updatedvalue;
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(Logger.LogSeverity.Error, "Error While cSI FFU Property Changed - " + ex.Message);
                    }
                }
                // Reset after both success and a logged failure.
                SelectedDevice.Module.PVSIMDeviceModel.FFU.IsJustRead = false;
            }
        }

        /// <summary>
        /// Same write, read back and store sequence as CG_PropertyChanged, applied to FFI.Value.
        /// </summary>
        private void FFI_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.PVSIMDeviceModel.FFI.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimENCurveFFI, SelectedDevice.DeviceParam,
                                                  SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.PVSIMDeviceModel.FFI.Value.ToString(CultureInfo.InvariantCulture));
                        // Marks the read-back assignment as device-sourced so it isn't written
                        // again.
                        SelectedDevice.Module.PVSIMDeviceModel.FFI.IsJustRead = true;
                        var updatedvalue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimENCurveFFI);
                        SelectedDevice.Module.PVSIMDeviceModel.FFI.Value = updatedvalue;
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(Logger.LogSeverity.Error, "Error While cSi FFI Property Changed - " + ex.Message);
                    }
                }
                SelectedDevice.Module.PVSIMDeviceModel.FFI.IsJustRead = false;
            }
        }

        /// <summary>
        /// Same write, read back and store sequence as CG_PropertyChanged, applied to CR.Value.
        /// </summary>
        private void CR_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.PVSIMDeviceModel.CR.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimENCurveCR, SelectedDevice.DeviceParam,
                                                  SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.PVSIMDeviceModel.CR.Value.ToString(CultureInfo.InvariantCulture));
                        // Marks the read-back assignment as device-sourced so it isn't written
                        // again.
                        SelectedDevice.Module.PVSIMDeviceModel.CR.IsJustRead = true;
                        var updatedvalue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimENCurveCR);
                        SelectedDevice.Module.PVSIMDeviceModel.CR.Value = updatedvalue;
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(Logger.LogSeverity.Error, "Error While cSI CR Property Changed - " + ex.Message);
                    }
                }
                SelectedDevice.Module.PVSIMDeviceModel.CR.IsJustRead = false;
            }
        }

        /// <summary>
        /// Same write, read back and store sequence as CG_PropertyChanged, applied to CV.Value.
        /// </summary>
        private void CV_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.PVSIMDeviceModel.CV.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimENCurveCV, SelectedDevice.DeviceParam,
                                                  SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.PVSIMDeviceModel.CV.Value.ToString(CultureInfo.InvariantCulture));
                        // Marks the read-back assignment as device-sourced so it isn't written
                        // again.
                        SelectedDevice.Module.PVSIMDeviceModel.CV.IsJustRead = true;
                        var updatedvalue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimENCurveCV);
                        SelectedDevice.Module.PVSIMDeviceModel.CV.Value = updatedvalue;
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(Logger.LogSeverity.Error, "Error While csi CV Property Changed - " + ex.Message);
                    }
                }
                SelectedDevice.Module.PVSIMDeviceModel.CV.IsJustRead = false;
            }
        }

        /// <summary>
        /// Same write, read back and store sequence as CG_PropertyChanged, applied to VL2H.Value.
        /// </summary>
        private void VL2H_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.PVSIMDeviceModel.VL2H.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimENCurveVL2H, SelectedDevice.DeviceParam,
                                                  SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.PVSIMDeviceModel.VL2H.Value.ToString(CultureInfo.InvariantCulture));
                        // Marks the read-back assignment as device-sourced so it isn't written
                        // again.
                        SelectedDevice.Module.PVSIMDeviceModel.VL2H.IsJustRead = true;
                        var updatedvalue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimENCurveVL2H);
                        SelectedDevice.Module.PVSIMDeviceModel.VL2H.Value = updatedvalue;
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(Logger.LogSeverity.Error, "Error While cSI VL2H Property Changed - " + ex.Message);
                    }
                }
                SelectedDevice.Module.PVSIMDeviceModel.VL2H.IsJustRead = false;
            }
        }

        /// <summary>
        /// Same write, read back and store sequence as CG_PropertyChanged, applied to Alpha.Value.
        /// </summary>
        private void Alpha_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.PVSIMDeviceModel.Alpha.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimENCurveAlpha, SelectedDevice.DeviceParam,
                                                  SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.PVSIMDeviceModel.Alpha.Value.ToString(CultureInfo.InvariantCulture));
                        // Marks the read-back assignment as device-sourced so it isn't written
                        // again.
                        SelectedDevice.Module.PVSIMDeviceModel.Alpha.IsJustRead = true;
                        var updatedvalue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimENCurveAlpha);
                        SelectedDevice.Module.PVSIMDeviceModel.Alpha.Value = updatedvalue;
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(Logger.LogSeverity.Error, "Error While cSI Alpha Property Changed - " + ex.Message);
                    }
                }
                SelectedDevice.Module.PVSIMDeviceModel.Alpha.IsJustRead = false;
            }
        }

        /// <summary>
        /// Same write, read back and store sequence as CG_PropertyChanged, applied to Beta.Value.
        /// </summary>
        private void Beta_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.PVSIMDeviceModel.Beta.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimENCurveBeta, SelectedDevice.DeviceParam,
                                                  SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.PVSIMDeviceModel.Beta.Value.ToString(CultureInfo.InvariantCulture));
                        // Marks the read-back assignment as device-sourced so it isn't written
                        // again.
                        SelectedDevice.Module.PVSIMDeviceModel.Beta.IsJustRead = true;
                        var updatedvalue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimENCurveBeta);
                        SelectedDevice.Module.PVSIMDeviceModel.Beta.Value = updatedvalue;
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(Logger.LogSeverity.Error, "Error While cSI Beta Property Changed - " + ex.Message);
                    }

                }
                SelectedDevice.Module.PVSIMDeviceModel.Beta.IsJustRead = false;
            }
        }
        #endregion

        #region Public Method
        /// <summary>
        /// Instance wrapper that passes this view model's SelectedDevice and ReadValue to the
        /// static overload.
        /// </summary>
        public void getStandardCoefficients()
        {
            getStandardCoefficients(SelectedDevice, ReadValue);
        }

        /// <summary>
        /// The same read for any device; SteadyStateViewModel uses it too.
        /// </summary>
        internal static void getStandardCoefficients(DeviceModel SelectedDevice, ReadValue ReadValue)
        {
            // Rereads the current value of each of the eight coefficients from the given device,
            // without their limits.
            try
            {
                // All eight flags are raised before any assignment, so the value handlers do not
                // send the values just read back to the device.
                SelectedDevice.Module.PVSIMDeviceModel.FFU.IsJustRead = true;
                SelectedDevice.Module.PVSIMDeviceModel.FFI.IsJustRead = true;
                SelectedDevice.Module.PVSIMDeviceModel.CG.IsJustRead = true;
                SelectedDevice.Module.PVSIMDeviceModel.CV.IsJustRead = true;
                SelectedDevice.Module.PVSIMDeviceModel.CR.IsJustRead = true;
                SelectedDevice.Module.PVSIMDeviceModel.VL2H.IsJustRead = true;
                SelectedDevice.Module.PVSIMDeviceModel.Alpha.IsJustRead = true;
                SelectedDevice.Module.PVSIMDeviceModel.Beta.IsJustRead = true;

                // Each read is a separate query. If one fails, the coefficients already assigned
                // keep their new values and the rest keep their old ones.
                SelectedDevice.Module.PVSIMDeviceModel.CG.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimENCurveCg);
                SelectedDevice.Module.PVSIMDeviceModel.FFU.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimENCurveFFU);
                SelectedDevice.Module.PVSIMDeviceModel.FFI.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimENCurveFFI);
                SelectedDevice.Module.PVSIMDeviceModel.CR.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimENCurveCR);
                SelectedDevice.Module.PVSIMDeviceModel.CV.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimENCurveCV);
                SelectedDevice.Module.PVSIMDeviceModel.VL2H.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimENCurveVL2H);
                SelectedDevice.Module.PVSIMDeviceModel.Alpha.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimENCurveAlpha);
                SelectedDevice.Module.PVSIMDeviceModel.Beta.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimENCurveBeta);

            }
            catch (Exception exception)
            {
                // Failures are logged and not rethrown, so callers such as the technology-change
                // handlers carry on.
                Logger.Log(Logger.LogSeverity.Error, exception.Message);
            }
            finally
            {
                // Runs after success and failure alike, so user edits made afterwards are written
                // to the device again.
                SelectedDevice.Module.PVSIMDeviceModel.FFU.IsJustRead = false;
                SelectedDevice.Module.PVSIMDeviceModel.FFI.IsJustRead = false;
                SelectedDevice.Module.PVSIMDeviceModel.CG.IsJustRead = false;
                SelectedDevice.Module.PVSIMDeviceModel.CV.IsJustRead = false;
                SelectedDevice.Module.PVSIMDeviceModel.CR.IsJustRead = false;
                SelectedDevice.Module.PVSIMDeviceModel.VL2H.IsJustRead = false;
                SelectedDevice.Module.PVSIMDeviceModel.Alpha.IsJustRead = false;
                SelectedDevice.Module.PVSIMDeviceModel.Beta.IsJustRead = false;
            }


        }

        /// <summary>
        /// Fills the per-technology default fields, one set for cSi and one for thin film, that
        /// OnRestoreDefaultsCommand assigns on a demo device. The values are fixed in code.
        /// </summary>
        private void getDefaultCoefficients()
        {
            cSi_CG = 2.514;
            cSi_FFU = 0.8;
            cSi_FFi = 0.905;
            cSi_CR = 1.088;
            cSi_CV = 8.593;
            cSi_VL2H = 0.95;
            cSi_Alpha = 0.04;
            cSi_Beta = -0.4;

            TF_CG = 1.252;
            TF_FFU = 0.715;
            TF_FFi = 0.808;
            TF_CR = 1.476;
            TF_CV = 8.419;
            TF_VL2H = 0.98;
            TF_Alpha = 0.02;
            TF_Beta = -0.2;

        }

        /// <summary>
        /// A demo device gets the stored defaults locally, with no device traffic. Any other device
        /// is told to restore its own defaults and is then reread.
        /// </summary>
        private void OnRestoreDefaultsCommand()
        {
            if (SelectedDevice.IsDemoDevice)
            {
                // Flags are raised first so the assignments below are not sent to a device.
                SelectedDevice.Module.PVSIMDeviceModel.FFU.IsJustRead = true;
                SelectedDevice.Module.PVSIMDeviceModel.FFI.IsJustRead = true;
                SelectedDevice.Module.PVSIMDeviceModel.CG.IsJustRead = true;
                SelectedDevice.Module.PVSIMDeviceModel.CV.IsJustRead = true;
                SelectedDevice.Module.PVSIMDeviceModel.CR.IsJustRead = true;
                SelectedDevice.Module.PVSIMDeviceModel.VL2H.IsJustRead = true;
                SelectedDevice.Module.PVSIMDeviceModel.Alpha.IsJustRead = true;
                SelectedDevice.Module.PVSIMDeviceModel.Beta.IsJustRead = true;
                // The name is lowercased and compared with constant patterns, so "cSi" and "CSI"
                // both match "csi". Name must not be null here, and a name matching neither branch
                // leaves the coefficients unchanged.
                if (SelectedDevice.Module.PVSIMDeviceModel.SelectedTechnologyType.Name.ToLowerInvariant() is "csi")
                {
                    try
                    {
                        // The cSi_ fields hold whatever getDefaultCoefficients last stored in
                        // them.
                        SelectedDevice.Module.PVSIMDeviceModel.CG.Value = cSi_CG;
                        SelectedDevice.Module.PVSIMDeviceModel.FFU.Value = cSi_FFU;
                        SelectedDevice.Module.PVSIMDeviceModel.FFI.Value = cSi_FFi;
                        SelectedDevice.Module.PVSIMDeviceModel.CR.Value = cSi_CR;
                        SelectedDevice.Module.PVSIMDeviceModel.CV.Value = cSi_CV;
                        SelectedDevice.Module.PVSIMDeviceModel.VL2H.Value = cSi_VL2H;
                        SelectedDevice.Module.PVSIMDeviceModel.Alpha.Value = cSi_Alpha;
                        SelectedDevice.Module.PVSIMDeviceModel.Beta.Value = cSi_Beta;
                    }
                    catch (Exception exception)
                    {
                        Logger.Log(Logger.LogSeverity.Error, exception.Message);
                    }
                }
                else if (SelectedDevice.Module.PVSIMDeviceModel.SelectedTechnologyType.Name.ToLowerInvariant() is "thinfilm")
                {
                    try
                    {
                        // Thin-film defaults come from the TF_ fields filled by
                        // getDefaultCoefficients.
                        SelectedDevice.Module.PVSIMDeviceModel.CG.Value = TF_CG;
                        SelectedDevice.Module.PVSIMDeviceModel.FFU.Value = TF_FFU;
                        SelectedDevice.Module.PVSIMDeviceModel.FFI.Value = TF_FFi;
                        SelectedDevice.Module.PVSIMDeviceModel.CR.Value = TF_CR;
                        SelectedDevice.Module.PVSIMDeviceModel.CV.Value = TF_CV;
                        SelectedDevice.Module.PVSIMDeviceModel.VL2H.Value = TF_VL2H;
                        SelectedDevice.Module.PVSIMDeviceModel.Alpha.Value = TF_Alpha;
                        SelectedDevice.Module.PVSIMDeviceModel.Beta.Value = TF_Beta;
                    }
                    catch (Exception exception)
                    {
                        Logger.Log(Logger.LogSeverity.Error, exception.Message);
                    }
                }
            }
            else
            {
                // The default command is sent with no argument; the device sets its own values,
                // which the reread below brings into the model.
                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimENCurvCoefficientDefault, SelectedDevice.DeviceParam,
                SelectedDevice.DeviceInfo.ChassisAddress));
                getStandardCoefficients();
            }
        }
        /// <summary>
        /// Same write, read back and store sequence as CG_PropertyChanged, applied to
        /// RatedVoltage.Value. The value is sent in invariant culture.
        /// </summary>
        private void RatedVoltage_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.PVSIMDeviceModel.RatedVoltage.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimENCurveRatedVolt, SelectedDevice.DeviceParam,
                                                  SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.PVSIMDeviceModel.RatedVoltage.Value.ToString(CultureInfo.InvariantCulture));
                        // Marks the read-back assignment as device-sourced so it isn't written
                        // again.
                        SelectedDevice.Module.PVSIMDeviceModel.RatedVoltage.IsJustRead = true;
                        var updatedvalue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimENCurveRatedVolt);
                        SelectedDevice.Module.PVSIMDeviceModel.RatedVoltage.Value = updatedvalue;
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(Logger.LogSeverity.Error, "Error While Rated Voltage Property Changed - " + ex.Message);
                    }
                }
                SelectedDevice.Module.PVSIMDeviceModel.RatedVoltage.IsJustRead = false;
            }
        }

        /// <summary>
        /// Same write, read back and store sequence as CG_PropertyChanged, applied to
        /// RatedPower.Value.
        /// </summary>
        private void RatedPower_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.PVSIMDeviceModel.RatedPower.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimENCurveRatedPower, SelectedDevice.DeviceParam,
                                                  SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.PVSIMDeviceModel.RatedPower.Value.ToString(CultureInfo.InvariantCulture));
                        // Marks the read-back assignment as device-sourced so it isn't written
                        // again.
                        SelectedDevice.Module.PVSIMDeviceModel.RatedPower.IsJustRead = true;
                        var updatedvalue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimENCurveRatedPower);
                        SelectedDevice.Module.PVSIMDeviceModel.RatedPower.Value = updatedvalue;
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(Logger.LogSeverity.Error, "Error While Rated Power Property Changed - " + ex.Message);
                    }
                }
                // Reset after both success and a logged failure, so the next edit of the rated
                // power is written.
                SelectedDevice.Module.PVSIMDeviceModel.RatedPower.IsJustRead = false;
            }
        }


        #endregion
    }
}
