/*
 * Pushes battery simulator and battery test settings from the view model to the selected device as
 * command strings, then reads each setting back and stores the device's reply in the model. Each
 * model item carries an IsJustRead flag. The flag is set before a read-back value is written into
 * the model, so the change handlers that call these methods do not send it again, and it is
 * cleared afterwards. Profile tables of SOC, OCV and series resistance arrive as comma-separated
 * lists and are parsed into the SOCValue, OCVValue and SeriesResValue arrays, which
 * getProfileGraphDataPoints turns into graph points on the application dispatcher. A battery test
 * mode change is split in two: BatteryTestMode_PropertyChanged writes the mode and records a
 * pending update, and UpdateBatteryTestModeListBox later reads that mode back.
 */
using System;
using System.ComponentModel;
using System.Net.Sockets;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using DCRegen.Models;
using DeviceCommunication;
using Telerik.Windows.Controls;
using DCRegen.Utility;
using System.Linq;
using DeviceCommunication.Logging;
using Telerik.Windows.Diagrams.Core;
using System.Globalization;

namespace DCRegen.ViewModel
{
    public partial class SteadyStateViewModel : ViewModelBase
    {
        /// <summary>
        /// Sends the newly selected simulator profile to the device unless the selection came from
        /// a read-back. It first asks the device for the current profile type. BatteryTwoPoint
        /// profiles are matched against BatteryModelCatalogue; every other reply is matched against
        /// TableModelCatalogue. Each branch ends by writing the profile type back.
        /// </summary>
        public void OnListSelectionChanged()
        {
            // When IsJustRead is already true, the device exchange is skipped and only the final
            // reset runs.
            if (!this.SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.IsJustRead)
            {
                // Both sides are upper-cased, so the type comparison ignores case; any other
                // reply, including an empty one, takes the table branch.
                if (ReadValue.ReadString(SelectedDevice, CommandNames.BatSimProfileType).ToUpper() == BatteryModelEnum.BatteryTwoPoint.ToString().ToUpper())
                {
                    // Set before Name is reassigned below, so the property change raised by that
                    // assignment does not re-enter this method and resend the selection.
                    this.SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.IsJustRead = true;

                    // An empty name or the literal "NONE" counts as no selection. The code then
                    // restores the last confirmed two-point name, or clears the selection if there
                    // is none.
                    if (!string.IsNullOrEmpty(this.SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.Name) && this.SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.Name != "NONE")
                    {
                        // In this branch the profile name is sent inside double quotes; the table
                        // branch sends it bare.
                        this.SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimProfileSelect, this.SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " \"" + this.SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.Name + "\"");
                        String res = ReadValue.ReadString(SelectedDevice, CommandNames.BatSimProfileSelect);
                        // The device reply is matched by a case-insensitive substring test, and
                        // the first catalogue entry containing it wins, e.g. a reply "li-ion"
                        // matches "Li-Ion 18650". With no match, Name becomes null and
                        // batteryProfileSelected keeps its earlier value. An empty reply is
                        // contained in every string, so it selects the first catalogue entry.
                        this.SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.Name = this.SelectedDevice.Module.BatterySimDeviceModel.BatteryModelCatalogue .FirstOrDefault(x => x.ToLowerInvariant().Contains(res.ToLowerInvariant()));
                        if (this.SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.Name != null)
                        {
                            // Remembers the last confirmed two-point profile so it can be restored
                            // when the list later reports no name.
                            batteryProfileSelected = this.SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.Name;
                        }
                        // Runs after the confirmed name has been stored. The order is: select,
                        // read back, store the name, refresh, read settings, then mark a profile
                        // as selected.
                        this.UpdateIsJustRead();
                        this.BatterySimModeReadSettings();
                        this.SelectedDevice.Module.BatterySimDeviceModel.IsProfileSelected = true;
                    }
                    else if (batteryProfileSelected != null)
                    {
                        this.SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.Name = batteryProfileSelected;
                        this.SelectedDevice.Module.BatterySimDeviceModel.IsProfileSelected = true;
                    }
                    else
                    {
                        // An empty name together with IsProfileSelected false is the model's state
                        // for no profile chosen.
                        this.SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.Name = "";
                        this.SelectedDevice.Module.BatterySimDeviceModel.IsProfileSelected = false;
                    }
                    // The type is written on every path through this branch, including when no
                    // profile name was sent.
                    this.SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimProfileType, this.SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " BatteryModel");

                }
                else
                {
                    // Same re-entry guard as the two-point branch, applied before Name changes.
                    this.SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.IsJustRead = true;

                    if (!string.IsNullOrEmpty(this.SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.Name) && this.SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.Name != "NONE")
                    {
                        // Table profile names are sent without quotes.
                        this.SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimProfileSelect, this.SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + this.SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.Name);
                        String res = ReadValue.ReadString(SelectedDevice, CommandNames.BatSimProfileSelect);
                        this.SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.Name = this.SelectedDevice.Module.BatterySimDeviceModel.TableModelCatalogue.FirstOrDefault(x => x.ToLowerInvariant().Contains(res.ToLowerInvariant()));
                        if (this.SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.Name != null)
                        {
                            // Kept separately from batteryProfileSelected, so each profile kind
                            // restores its own last name.
                            tableProfileSelected = this.SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.Name;
                        }
                        UpdateIsJustRead();
                        BatterySimModeReadSettings();
                        this.SelectedDevice.Module.BatterySimDeviceModel.IsProfileSelected = true;
                    }
                    else if (tableProfileSelected != null)
                    {
                        this.SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.Name = tableProfileSelected;
                        this.SelectedDevice.Module.BatterySimDeviceModel.IsProfileSelected = true;
                    }
                    else
                    {
                        this.SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.Name = "";
                        this.SelectedDevice.Module.BatterySimDeviceModel.IsProfileSelected = false;
                    }

                    // Written after the selection on every path through the table branch.
                    this.SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimProfileType, this.SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " TableModel");
                }
            }

            // Cleared after every completed call, whether or not the device was contacted, so the
            // next user selection is sent.
            this.SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.IsJustRead = false;
        }
        void onTimer(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Reads the profile status and the running flag and discards both values. Any exception
        /// raised while reading them is swallowed.
        /// </summary>
        void onBatSimTimer()
        {
            try
            {
                _ = this.SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileStatus;
                _ = this.SelectedDevice.Module.BatterySimDeviceModel.IsProfileRunning;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Takes three live readings with CancelLiveUpdateToken and rounds them: SOC to 2 decimals
        /// (45.6789 becomes 45.68), capacity and energy to 3. SOC goes into Value, the other two
        /// into Measurement. There is no try block here, so a failed read propagates to the caller.
        /// </summary>
        private void getBatSimPackedData()
        {
            this.SelectedDevice.Module.BatterySimDeviceModel.SOC.Value = Math.Round(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.MeasSOC, CancelLiveUpdateToken), 2);

            this.SelectedDevice.Module.BatterySimDeviceModel.Capacity.Measurement = Math.Round(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.MeasCapacity, CancelLiveUpdateToken), 3);

            this.SelectedDevice.Module.BatterySimDeviceModel.Energy.Measurement = Math.Round(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.MeasEnergy, CancelLiveUpdateToken), 3);
        }
        private void FillData()
        {

        }
        #region SteadyState Graph
        public void onTabChanged(BatterySimTabChangedBoxMessageItem item)
        {
        }
        /// <summary>
        /// Builds a two-point straight-line profile: SOC 0 at EmptyVoltage and SOC 100 at
        /// FullVoltage, both points with the same series resistance. The clear and both adds run
        /// inside one synchronous dispatcher call.
        /// </summary>
        private void getProfileMeasurementDataPoints()
        {
            try
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Clear();
                    SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Add(new BatSimGraphParams { OCV = this.SelectedDevice.Module.BatterySimDeviceModel.EmptyVoltage.Value, SOC = 0, SeriesResistance = this.SelectedDevice.Module.BatterySimDeviceModel.SeriesResistence.Value });
                    SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Add(new BatSimGraphParams { OCV = this.SelectedDevice.Module.BatterySimDeviceModel.FullVoltage.Value, SOC = 100, SeriesResistance = this.SelectedDevice.Module.BatterySimDeviceModel.SeriesResistence.Value });
                }));
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, ex.Message);
            }
        }
        /// <summary>
        /// Reloads the three table arrays from the device, then rebuilds the graph collection with
        /// one point per SOC entry and a 1-based Index. Points are paired by position across the
        /// arrays. If the OCV or resistance array is shorter than the SOC array, the resulting
        /// exception is logged and the collection keeps the points added so far.
        /// </summary>
        private void getProfileGraphDataPoints()
        {
            try
            {
                // An array whose list came back empty is not reassigned, so its earlier contents
                // are used for the points.
                this.LoadProfileGraphDataPoints();
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Clear();
                }));
                for (int i = 0; i < SOCValue.Length; i++)
                {
                    // The lambda reads the loop variable i. Invoke runs synchronously, so the
                    // delegate completes before the loop advances and sees the current index.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Add(new BatSimGraphParams { OCV = OCVValue[i], SOC = SOCValue[i], SeriesResistance = SeriesResValue[i], Index = i + 1 });
                    }));
                }

            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, ex.Message);
                return;
            }
        }
        /// <summary>
        /// Queries the SOC, OCV and resistance lists in that order. Each reply is split on commas,
        /// outer double quotes are stripped from every part, and the text is parsed, e.g.
        /// "\"0\",\"50\",\"100\"" becomes [0, 50, 100]. An empty or null reply leaves that array
        /// unchanged. If a parse fails, the partly filled array stays assigned, the remaining lists
        /// are not read, and the error is only logged.
        /// </summary>
        public void LoadProfileGraphDataPoints()
        {
            try
            {

                string Value = string.Empty;

                Value = ReadValue.ReadString(SelectedDevice, CommandNames.BatSimTableSOCPoints);
                if (!string.IsNullOrEmpty(Value))
                {
                    // The array length equals the number of comma-separated parts, so an empty
                    // part, such as one left by a trailing comma, reaches double.Parse and throws.
                    SOCValue = new double[Value.Split(',').Length];
                    string[] resultValue = Value.Split(',');
                    for (int i = 0; i < Value.Split(',').Length; i++)
                    {
                        // Trim removes quote characters only at the ends of each part. Surrounding
                        // whitespace is accepted by double.Parse, but a space before a quote
                        // leaves that quote in place and the parse fails.
                        resultValue[i] = resultValue[i].Trim('\"');
                        // double.Parse uses the invariant culture. Under a culture that uses a
                        // decimal comma, the text "3.7" still parses as 3.7.
                        SOCValue[i] = double.Parse(resultValue[i], CultureInfo.InvariantCulture);
                    }
                }

                // The OCV list uses the same format, and its entries are paired with SOC entries
                // by position.
                Value = ReadValue.ReadString(SelectedDevice, CommandNames.BatSimTableOCVPoints);
                if (!string.IsNullOrEmpty(Value))
                {
                    OCVValue = new double[Value.Split(',').Length];
                    string[] resultValue = Value.Split(',');
                    for (int i = 0; i < Value.Split(',').Length; i++)
                    {
                        resultValue[i] = resultValue[i].Trim('\"');
                        OCVValue[i] = double.Parse(resultValue[i], CultureInfo.InvariantCulture);
                    }
                }
                // Series resistance values, also paired with SOC entries by position.
                Value = ReadValue.ReadString(SelectedDevice, CommandNames.BatSimTableResistancePoints);
                if (!string.IsNullOrEmpty(Value))
                {
                    SeriesResValue = new double[Value.Split(',').Length];
                    string[] resultValue = Value.Split(',');
                    for (int i = 0; i < Value.Split(',').Length; i++)
                    {
                        resultValue[i] = resultValue[i].Trim('\"');
                        SeriesResValue[i] = double.Parse(resultValue[i], CultureInfo.InvariantCulture);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, ex.Message);
                return;
            }
        }
        /// <summary>
        /// Fills the same three arrays as LoadProfileGraphDataPoints, but takes the voltage and
        /// resistance lists from the pack-level commands. For a demo device in table mode with a
        /// profile loaded, it first computes those pack lists from the current graph points and
        /// stores them in the device's simulation parameters.
        /// </summary>
        public void LoadPackedProfileGraphDataPoints()
        {
            try
            {
                // Only when every condition holds are the pack lists rebuilt and written into the
                // SimulationParameter entries named after BatSimPackFullVolt and BatSimPackESR,
                // before those same commands are read below.
                if (SelectedDevice.IsDemoDevice && SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileLoaded && SelectedDevice.IsDemoDevice && SelectedDevice.Module.BatterySimDeviceModel.BatterySimModel.ModeEnum == BatteryModelEnum.BatteryTable)
                {
                    // Builds comma-separated pack voltage and pack ESR lists, one entry per graph
                    // point, in collection order.
                    var fulvoltagelst = new StringBuilder();
                    var ESRlst = new StringBuilder();

                    foreach (BatSimGraphParams graphParam in SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection)
                    {
                        // Pack voltage is cell OCV times batteries in series, rounded to 2
                        // decimals, e.g. 3.7 × 4 = 14.8.
                        string fulvolatgeInString = Math.Round(graphParam.OCV * SelectedDevice.Module.BatterySimDeviceModel.BatteriesInSeries.Value, 2).ToString();
                        // Pack ESR is cell resistance times series count divided by parallel
                        // count, rounded to 3 decimals, e.g. 0.05 × 4 / 2 = 0.1.
                        string ESRInString = Math.Round((graphParam.SeriesResistance * SelectedDevice.Module.BatterySimDeviceModel.BatteriesInSeries.Value) / SelectedDevice.Module.BatterySimDeviceModel.BatteriesInParallel.Value, 3).ToString();
                        // A comma is added only before entries after the first, so the list has no
                        // leading separator. An empty collection leaves both strings empty.
                        if (fulvoltagelst.Length >= 1)
                            fulvoltagelst.Append("," + fulvolatgeInString);
                        else
                            fulvoltagelst.Append(fulvolatgeInString);
                        if (ESRlst.Length >= 1)
                            ESRlst.Append("," + ESRInString);
                        else
                            ESRlst.Append(ESRInString);
                    }
                    (SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.BatSimPackFullVolt.ToString()).ToArray())[0].Value = fulvoltagelst.ToString();
                    (SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.BatSimPackESR.ToString()).ToArray())[0].Value = ESRlst.ToString();

                }
                // This read-back runs for every device, whether or not the pack lists were rebuilt
                // above.
                string Value = string.Empty;

                Value = ReadValue.ReadString(SelectedDevice, CommandNames.BatSimTableSOCPoints);
                if (!string.IsNullOrEmpty(Value))
                {
                    SOCValue = new double[Value.Split(',').Length];
                    string[] resultValue = Value.Split(',');
                    for (int i = 0; i < Value.Split(',').Length; i++)
                    {
                        resultValue[i] = resultValue[i].Trim('\"');
                        SOCValue[i] = double.Parse(resultValue[i], CultureInfo.InvariantCulture);
                    }
                }

                // After this method, OCVValue and SeriesResValue hold pack-level figures rather
                // than per-cell ones.
                Value = ReadValue.ReadString(SelectedDevice, CommandNames.BatSimPackFullVolt); //Packed voltage and ESR
                if (!string.IsNullOrEmpty(Value))
                {
                    OCVValue = new double[Value.Split(',').Length];
                    string[] resultValue = Value.Split(',');
                    for (int i = 0; i < Value.Split(',').Length; i++)
                    {
                        resultValue[i] = resultValue[i].Trim('\"');
                        OCVValue[i] = double.Parse(resultValue[i], CultureInfo.InvariantCulture);
                    }
                }
                Value = ReadValue.ReadString(SelectedDevice, CommandNames.BatSimPackESR);
                if (!string.IsNullOrEmpty(Value))
                {
                    SeriesResValue = new double[Value.Split(',').Length];
                    string[] resultValue = Value.Split(',');
                    for (int i = 0; i < Value.Split(',').Length; i++)
                    {
                        resultValue[i] = resultValue[i].Trim('\"');
                        SeriesResValue[i] = double.Parse(resultValue[i], CultureInfo.InvariantCulture);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, ex.Message);
                return;
            }
        }

        #endregion
        #region Battery Test
        /// <summary>
        /// Sends the chosen charge type and replaces the model's selection with the mode matching
        /// the device's reply. A demo device is sent the enum name; a real device is sent the
        /// integer value of the matching BatteryTestChargeTypeEnum member.
        /// </summary>
        public void onBatteryChargeTypeChanged()
        {
            if (!this.SelectedDevice.Module.BatteryTestDeviceModel.BatteryChargeType.IsJustRead)
            {
                try
                {
                    if (this.SelectedDevice.IsDemoDevice)
                    {
                        this.SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryTestChargeType, this.SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + this.SelectedDevice.Module.BatteryTestDeviceModel.BatteryChargeType.ModeEnum.ToString());
                    }
                    else
                    {
                        // Enum.Parse resolves ModeEnum's name in BatteryTestChargeTypeEnum; a name
                        // missing there throws, and the catch below logs it as a warning.
                        this.SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryTestChargeType, this.SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + ((int)System.Enum.Parse(typeof(BatteryTestChargeTypeEnum), this.SelectedDevice.Module.BatteryTestDeviceModel.BatteryChargeType.ModeEnum.ToString())).ToString());
                    }
                    // Set before the read-back so that replacing BatteryChargeType does not resend
                    // the value.
                    SelectedDevice.Module.BatteryTestDeviceModel.BatteryChargeType.IsJustRead = true;

                    // Any reply matching neither known form leaves the charge type at CC.
                    BatteryTestChargeTypeEnum chargeType = BatteryTestChargeTypeEnum.CC;
                    var resValue = ReadValue.ReadString(SelectedDevice, CommandNames.BatteryTestChargeType);
                    string result = "";
                    if (SelectedDevice.IsDemoDevice)
                    {
                        // The demo device's "CCCV" reply is rewritten as "CC/CV" so it meets the
                        // same text test as a real device's reply.
                        if (resValue.ToUpper() == "CCCV")
                            result = "CC/CV";
                        else
                            result = resValue;
                    }
                    else
                    {
                        // Keeps only the text before the first '-', trimmed, e.g. "1 - CC/CV"
                        // becomes "1".
                        result = resValue.Split("-")[0].Trim();
                    }                    
                                      
                    // Accepts either the numeric code or the text: "0" or "CC" gives CC, and "1"
                    // or "CC/CV" gives CCCV. The text test ignores case.
                    if (result == "0" || result.ToUpper().Trim() == "CC")
                    {
                        chargeType = BatteryTestChargeTypeEnum.CC;
                    }
                    else if (result == "1" || result.ToUpper().Trim() == "CC/CV")
                    {
                        chargeType = BatteryTestChargeTypeEnum.CCCV;
                    }

                    // Every mode item is flagged while BatteryChargeType is swapped for the
                    // matching item, and all flags are cleared right after.
                    this.SelectedDevice.Module.BatteryTestDeviceModel.BattTestChargeTypeModes.ForEach(x => x.IsJustRead = true);
                    this.SelectedDevice.Module.BatteryTestDeviceModel.BatteryChargeType = this.SelectedDevice.Module.BatteryTestDeviceModel.BattTestChargeTypeModes.FirstOrDefault(x => x.ModeEnum == chargeType);
                    this.SelectedDevice.Module.BatteryTestDeviceModel.BattTestChargeTypeModes.ForEach(x => x.IsJustRead = false);
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.LogSeverity.Warning, ex.Message);
                }
            }
            // Clears the flag on whichever item is now selected, so the next user change is sent.
            SelectedDevice.Module.BatteryTestDeviceModel.BatteryChargeType.IsJustRead = false;

        }

        /// <summary>
        /// Reacts to any property change on BatteryTypeSelected, without filtering on the property
        /// name. It sends the configuration name (bare for a demo device, quoted otherwise), reads
        /// the selection back, and resolves it against BatteryTestTypes. It then marks a profile as
        /// selected and reads the test configuration.
        /// </summary>
        private void BatteryTypeSelected_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!this.SelectedDevice.Module.BatteryTestDeviceModel.BatteryTypeSelected.IsJustRead)
            {
                try
                {
                    if (this.SelectedDevice.IsDemoDevice)
                    {
                        this.SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryTestConfigSelect, this.SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + this.SelectedDevice.Module.BatteryTestDeviceModel.BatteryTypeSelected.Name);
                    }
                    else
                    {
                        this.SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryTestConfigSelect, this.SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " \"" + this.SelectedDevice.Module.BatteryTestDeviceModel.BatteryTypeSelected.Name + "\"");
                    }
                    String res = ReadValue.ReadString(SelectedDevice, CommandNames.BatteryTestConfigSelect);

                    // Set before Name is replaced, because that assignment raises PropertyChanged
                    // on the same object and re-enters this handler.
                    SelectedDevice.Module.BatteryTestDeviceModel.BatteryTypeSelected.IsJustRead = true;
                    // Uses the same case-insensitive substring match as the simulator profiles:
                    // the first type containing the reply wins, and Name becomes null when none
                    // does.
                    SelectedDevice.Module.BatteryTestDeviceModel.BatteryTypeSelected.Name = SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestTypes.FirstOrDefault(x => x.ToLowerInvariant().Contains(res.ToLowerInvariant()));
                    SelectedDevice.Module.BatteryTestDeviceModel.IsProfileSelected = true;
                    ReadBatTestConfig();
                    if (this.SelectedDevice.IsDemoDevice)
                    {
                        // Only a demo device is sent the load command with argument 0, and only
                        // after the configuration has been read.
                        this.SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryTestConfigLoad, this.SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " 0");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.LogSeverity.Warning, "Error While Battery Type Property Changed - " + ex.Message);

                }
            }
            SelectedDevice.Module.BatteryTestDeviceModel.BatteryTypeSelected.IsJustRead = false;

        }

        /// <summary>
        /// Sends the test mode as the integer value of the BatteryTestOperatingModeEnum member
        /// named by BatteryMode.Name. There is no read-back and no try block here; the mode is only
        /// marked for UpdateBatteryTestModeListBox to confirm later.
        /// </summary>
        public void BatteryTestMode_PropertyChanged()
        {
            if (this.SelectedDevice != null)
            {
                if (!this.SelectedDevice.Module.BatteryTestDeviceModel.BatteryMode.IsJustRead)
                {
                    this.SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryTestOperationType, this.SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + ((int)System.Enum.Parse(typeof(BatteryTestOperatingModeEnum), this.SelectedDevice.Module.BatteryTestDeviceModel.BatteryMode.Name)).ToString());

                    // UpdateState records the mode that was requested.
                    UpdateBatteryTestMode.Update = true;
                    UpdateBatteryTestMode.UpdateState = SelectedDevice.Module.BatteryTestDeviceModel.BatteryMode.ModeEnum;
                }

            }
        }

        /// <summary>
        /// Does work only while a mode write is pending. It reads the mode back, selects the
        /// matching item from BatteryTestmodes, and copies the charge or discharge current into the
        /// "Current" simulation parameter.
        /// </summary>
        public void UpdateBatteryTestModeListBox()
        {
            if (UpdateBatteryTestMode.Update)
            {
                BatteryTestOperatingModeEnum TestMode = BatteryTestOperatingModeEnum.Charge;
                try
                {
                    // Cleared before the read, so a failed read is logged once and not retried on
                    // the next call.
                    UpdateBatteryTestMode.Update = false;
                    var result = ReadValue.ReadString(SelectedDevice, CommandNames.BatteryTestOperationType);
                    // "0" or "CHARGE" gives Charge and "1" or "DISCHARGE" gives Discharge. Any
                    // other reply keeps the Charge default.
                    if (result == "0" || result.ToUpper().Trim() == "CHARGE")
                    {
                        TestMode = BatteryTestOperatingModeEnum.Charge;
                    }
                    else if (result == "1" || result.ToUpper().Trim() == "DISCHARGE")
                    {
                        TestMode = BatteryTestOperatingModeEnum.Discharge;
                    }

                    // The current item and every list item are flagged while BatteryMode is
                    // replaced, then cleared in the reverse order.
                    SelectedDevice.Module.BatteryTestDeviceModel.BatteryMode.IsJustRead = true;
                    SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestmodes.ForEach(x => x.IsJustRead = true);
                    SelectedDevice.Module.BatteryTestDeviceModel.BatteryMode = SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestmodes.FirstOrDefault(x => x.ModeEnum == TestMode);
                    SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestmodes.ForEach(x => x.IsJustRead = false);
                    SelectedDevice.Module.BatteryTestDeviceModel.BatteryMode.IsJustRead = false;

                    // The current written matches the direction now selected: ChargeCurrent for
                    // Charge, DischargeCurrent otherwise.
                    if (SelectedDevice.Module.BatteryTestDeviceModel.BatteryMode.ModeEnum == BatteryTestOperatingModeEnum.Charge)
                    {
                        (SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.Current.ToString()).ToArray())[0].Value = SelectedDevice.Module.BatteryTestDeviceModel.ChargeCurrent.Value.ToString();
                    }
                    else
                    {
                        (SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.Current.ToString()).ToArray())[0].Value = SelectedDevice.Module.BatteryTestDeviceModel.DischargeCurrent.Value.ToString();

                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.LogSeverity.Warning, "Error While Battery Test Mode Property Changed - " + ex.Message);
                }
            }

        }

        /// <summary>
        /// Acts only on changes to Value. It writes the charge voltage with invariant formatting,
        /// so 4.2 is always sent as "4.2". It then stores the device's reported value with the flag
        /// set, so that assignment does not send it again.
        /// </summary>
        private void BatteryTestChargeVolt_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!this.SelectedDevice.Module.BatteryTestDeviceModel.ChargeVoltage.IsJustRead)
                {
                    try
                    {
                        this.SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames
                            .BatteryChargeVolt, this.SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatteryTestDeviceModel.ChargeVoltage.Value.ToString(CultureInfo.InvariantCulture));
                        SelectedDevice.Module.BatteryTestDeviceModel.ChargeVoltage.IsJustRead = true;
                        SelectedDevice.Module.BatteryTestDeviceModel.ChargeVoltage.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryChargeVolt);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(Logger.LogSeverity.Warning, "Error While Battery Charge Voltage Property Changed - " + ex.Message);

                    }
                }
                // Reset even when the write was skipped, so the next edit is sent.
                this.SelectedDevice.Module.BatteryTestDeviceModel.ChargeVoltage.IsJustRead = false;
            }

        }

        /// <summary>
        /// Same write, read-back and flag sequence as the charge voltage handler, applied to the
        /// discharge voltage command.
        /// </summary>
        private void BatteryTestDischargeVolt_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!this.SelectedDevice.Module.BatteryTestDeviceModel.DischargeVoltage.IsJustRead)
                {
                    try
                    {
                        this.SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames
                            .BatteryDischarVolt, this.SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatteryTestDeviceModel.DischargeVoltage.Value.ToString(CultureInfo.InvariantCulture));
                        SelectedDevice.Module.BatteryTestDeviceModel.DischargeVoltage.IsJustRead = true;
                        SelectedDevice.Module.BatteryTestDeviceModel.DischargeVoltage.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryDischarVolt);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(Logger.LogSeverity.Warning, "Error While Battery Discharge Voltage Property Changed - " + ex.Message);

                    }
                }
                this.SelectedDevice.Module.BatteryTestDeviceModel.DischargeVoltage.IsJustRead = false;
            }

        }

        /// <summary>
        /// Same sequence for the charge current. The read-back value replaces the entered one, and
        /// UpdateBatteryTestModeListBox later copies ChargeCurrent into the simulation parameters.
        /// </summary>
        private void BatteryTestChargeCurr_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!this.SelectedDevice.Module.BatteryTestDeviceModel.ChargeCurrent.IsJustRead)
                {
                    try
                    {
                        this.SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames
                            .BatteryChargeCurr, this.SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.BatteryTestDeviceModel.ChargeCurrent.Value.ToString(CultureInfo.InvariantCulture));
                        SelectedDevice.Module.BatteryTestDeviceModel.ChargeCurrent.IsJustRead = true;
                        SelectedDevice.Module.BatteryTestDeviceModel.ChargeCurrent.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatteryChargeCurr);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(Logger.LogSeverity.Warning, "Error While Battery Charge Current Property Changed - " + ex.Message);

                    }
                }
                this.SelectedDevice.Module.BatteryTestDeviceModel.ChargeCurrent.IsJustRead = false;
            }

        }
        #endregion

    }

}
