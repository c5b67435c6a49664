/*
 * Runs the steady-state live-update loop and writes logged values to files. StartTaskLoop starts a
 * background task that calls UpdateStatus and then waits the device's status interval, until
 * StopTaskLoopAsync cancels it and blocks until it ends. Each UpdateStatus pass reads the LED
 * status, output state and measurements from the selected device, reloads settings when the
 * operating mode changes, and then reads the commands flagged for data logging, tables or graphs.
 * SetCommandsForLiveUpdate sets those flags for each operating mode. The two file writers fill
 * SCPI_ToDataLog through DefaultDataTolog when it is empty, then write values taken from
 * LiveSCPICommandsCollection.
 */
namespace DCRegen.ViewModel;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using CommunityToolkit.Mvvm.Messaging;
using DeviceCommunication.Logging;
using System.IO;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using DCRegen.Models;
using DCRegen.Utility;
using DCRegen.Views.SubViews.SteadyState;
using DeviceCommunication;
using Telerik.Windows.Controls;
using Telerik.Windows.Diagrams.Core;
using static DCRegen.Models.CommandNames;
using System.Linq;


public partial class SteadyStateViewModel : Telerik.Windows.Controls.ViewModelBase
{
    /// <summary>
    /// Appends a default set of checked log entries to SCPI_ToDataLog, one for each measurement
    /// that is both marked loggable and in the set for the current mode. It never clears the list,
    /// so callers only run it when the list is empty.
    /// </summary>
    public void DefaultDataTolog()
    {
        // Both maps are keyed by ParameterName, so two simulation parameters with the same name
        // make ToDictionary throw.
        Dictionary<string, bool> DictPara = SelectedDevice.DeviceParam.SimulationParameter.ToDictionary(i => i.ParameterName, i => i.CanbeLogged);
        Dictionary<string, string> DictPara2 = SelectedDevice.DeviceParam.SimulationParameter.ToDictionary(i => i.ParameterName, i => i.GetSCPICommand);
      


        // BATSIM and BATTEST log voltage, current, power, SOC, capacity and energy. PVSIM logs
        // voltage, current, power and MPPT. Every other mode logs only voltage, current and power.
        if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.BATSIM || SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.BATTEST)
        {
            foreach (var item1 in DictPara)
            {
                if (item1.Value)
                {
                    foreach (var item2 in DictPara2)
                    {
                        // Both keys must equal the same listed name, so the inner loop picks the
                        // one DictPara2 entry for item1. The entry gets ParamName set to that name
                        // and Text set to the upper-cased SCPI command.
                        if ((item2.Key == MeasVoltage.ToString() && item1.Key == MeasVoltage.ToString()) || (item2.Key == MeasCurrent.ToString() && item1.Key == MeasCurrent.ToString()) || (item2.Key == MeasPower.ToString() && item1.Key == MeasPower.ToString()) || (item2.Key == MeasSOC.ToString() && item1.Key == MeasSOC.ToString()) || (item2.Key == MeasCapacity.ToString() && item1.Key == MeasCapacity.ToString()) || (item2.Key == MeasEnergy.ToString() && item1.Key == MeasEnergy.ToString()))
                        {
                            SelectedDevice.SCPI_ToDataLog.Add(new OptionItemDataLog() { ParamName = item2.Key.ToString(), Text = item2.Value.ToUpper(), IsChecked = true });
                        }
                    }
                }
            }
        }
        else if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.PVSIM)
        {
            foreach (var item1 in DictPara)
            {
                if (item1.Value)
                {
                    foreach (var item2 in DictPara2)
                    {
                        if ((item2.Key == MeasVoltage.ToString() && item1.Key == MeasVoltage.ToString()) || (item2.Key == MeasCurrent.ToString() && item1.Key == MeasCurrent.ToString()) || (item2.Key == MeasPower.ToString() && item1.Key == MeasPower.ToString()) || (item2.Key == PvSimMeasMppt.ToString() && item1.Key == PvSimMeasMppt.ToString()))
                        {
                            SelectedDevice.SCPI_ToDataLog.Add(new OptionItemDataLog() { ParamName = item2.Key.ToString(), Text = item2.Value.ToUpper(), IsChecked = true });
                        }
                    }
                }
            }
        }
        else
        {
            foreach (var item1 in DictPara)
            {
                if (item1.Value)
                {
                    foreach (var item2 in DictPara2)
                    {
                        if ((item2.Key == MeasVoltage.ToString() && item1.Key == MeasVoltage.ToString()) || (item2.Key == MeasCurrent.ToString() && item1.Key == MeasCurrent.ToString()) || (item2.Key == MeasPower.ToString() && item1.Key == MeasPower.ToString()))
                        {
                            SelectedDevice.SCPI_ToDataLog.Add(new OptionItemDataLog() { ParamName = item2.Key.ToString(), Text = item2.Value.ToUpper(), IsChecked = true });
                        }
                    }
                }
            }
        }
    }


    /// <summary>
    /// Appends one CSV row to FileName: a quoted invariant-culture timestamp, then one cell for
    /// each checked log entry that has non-empty Text, in list order.
    /// </summary>
    public void WriteDataToCSVFile(string FileName)
    {
        List<string> data = new List<string>();
        StringBuilder sb = new StringBuilder();

        // The default entries are added before the dispatcher call, so the row below always sees a
        // filled list when defaults apply.
        if (SelectedDevice.SCPI_ToDataLog.Count == 0)
        {
            DefaultDataTolog();
        }

        // All reads and the file append run synchronously on the UI thread, so the calling thread
        // waits until the row is written.
        Application.Current.Dispatcher.Invoke(() =>
        {
            data.Add($"\"{DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture)}\"");

            foreach (var DataToLog in SelectedDevice.SCPI_ToDataLog)
            {
                if (DataToLog.IsChecked && DataToLog.Text.ToLower() != "")
                {
                    // Filtering by name first means any key that reaches ToDictionary repeats the
                    // same name, so two live commands sharing a CommandName make this call throw.
                    // Otherwise results has zero or one entry.
                    var results = SelectedDevice.LiveSCPICommandsCollection.Where(x => x.CommandName== DataToLog.ParamName).ToDictionary(x => x.CommandName, x => x.Value);

                    // A found command writes its Value. A missing command falls through to an
                    // empty cell, so the columns stay aligned with the entry list.
                    if (results.Count == 1)
                    {
                        foreach (var item in results)
                        {
                            if (item.Key == DataToLog.ParamName)
                            {
                                data.Add(item.Value);
                            }
                        }

                        continue;
                    }


                    data.Add("");
                }
            }


            sb.Clear();
            // Joins the cells with commas and no separator after the last one. For example, a
            // timestamp, 12.5 and a missing value become "ts",12.5, followed by a newline. Values
            // other than the timestamp are written unquoted.
            for (var i = 0; i < data.Count; i++)
            {
                sb.Append(data[i]);

                if (i < data.Count - 1)
                    sb.Append(",");
            }


            File.AppendAllText(FileName, sb + Environment.NewLine);
        });
    }

    /// <summary>
    /// Writes a tab-aligned block to FileName: a blank line, a header with the time and regulation
    /// mode name, column titles, a dashed rule, then one row for each checked log entry. bAppend
    /// chooses between adding to the file and overwriting it.
    /// </summary>
    public void WriteDataToTextFile(string FileName, bool bAppend)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            System.IO.StreamWriter sw = new System.IO.StreamWriter(FileName, bAppend);

            sw.WriteLine();
            sw.WriteLine("Date : " + System.DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture) + " , Regulation Mode : " + SelectedDevice.Module.RegMode.Name);

            StringBuilder stringBuilder = new StringBuilder();
            // stringBuilder is never filled, so this call and the matching one after the rows each
            // write an empty line.
            sw.WriteLine(stringBuilder.ToString());
            StringBuilder sb = new StringBuilder();

            // The AppendLine and trailing tab make WriteLine emit the title line, then a line
            // holding only a tab.
            sb.Append("\t" + "Parameter Name" + "\t" + "Value");
            sb.AppendLine();
            sb.Append("\t");
            sw.WriteLine(sb.ToString());
            sb.Clear();

            sb.Append("\t" + "-----------------" + "\t" + "--------" + "\t");
            sb.AppendLine();
            sw.WriteLine(sb.ToString());
            sb.Clear();


            // Defaults are filled inside the dispatcher call here, after the header is written,
            // whereas the CSV writer fills them first.
            if (SelectedDevice.SCPI_ToDataLog.Count == 0)
            {
                DefaultDataTolog();
            }

            foreach (var DataToLog in SelectedDevice.SCPI_ToDataLog)
            {
                if (DataToLog.IsChecked && DataToLog.Text.ToLower() != "")
                {
                    var item = SelectedDevice.LiveSCPICommandsCollection.FirstOrDefault(x => x.CommandName == DataToLog.ParamName);

                    // Writing an entry to the text log also flags the matching live command with
                    // IsDatalog. UpdateStatus then polls that command whenever data logging is on.
                    if (item.CommandName == DataToLog.ParamName && item.IsDatalog != DataToLog.IsChecked) item.IsDatalog = true;

                    if (item.CommandName == DataToLog.ParamName)
                    {
                        // Each row is a tab, the name, two tabs and the value, followed by a line
                        // holding only a tab.
                        sb.Append("\t");
                        sb.Append(item.CommandName);
                        sb.Append("\t");
                        sb.Append("\t");
                        sb.Append(item.Value);
                        sb.AppendLine();
                        sb.Append("\t");

                        sw.WriteLine(sb.ToString());
                        sb.Clear();
                    }
                }
            }

            sw.WriteLine(stringBuilder.ToString());

            sb.Clear();
            sw.WriteLine(sb.ToString());
            sw.Close();

        });
    }






    /// <summary>
    /// The pause between two passes of the status poll: the device's status update interval, in
    /// seconds. It is read on every pass, so a changed interval applies from the next pass.
    /// </summary>
    private TimeSpan IncrementDelay => TimeSpan.FromSeconds(SelectedDevice.StatusUpdateTimeInterval);

    /// <summary>
    /// Starts the polling loop on the thread pool with a new token source. Each pass checks the
    /// token, runs UpdateStatus, then waits IncrementDelay.
    /// </summary>
    public void StartTaskLoop()
    {
        _cts = new CancellationTokenSource();
        CancellationToken token = _cts.Token;

        _loopTask = Task.Run(async () =>
        {
            while (!token.IsCancellationRequested)
            {
                UpdateStatus();

                // A cancel during the wait makes Task.Delay throw, which ends the task as canceled
                // without another pass.
                await Task.Delay(IncrementDelay, token);
            }
        }, token);
    }

    /// <summary>
    /// Despite its name this runs synchronously. It cancels the loop, then blocks the caller in 100
    /// ms steps until the task is completed, whether canceled, faulted or finished. It returns at
    /// once when no loop was started.
    /// </summary>
    public void StopTaskLoopAsync()
    {
        if (_cts == null)
            return;

        _cts.Cancel();
        try
        {
            // wait until the loops ends
            if (_loopTask != null)
            {
                do
                {
                    Thread.Sleep(100);
                } while (!_loopTask.IsCompleted);
                
            }

        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            // you need to call Dispose after Task.Run ended
            _cts.Dispose();
            // Clearing both fields lets a later StartTaskLoop begin fresh and makes a second stop
            // return early.
            _cts = null;
            _loopTask = null;
        }
    }


    /// <summary>
    /// One poll pass. Any exception is caught below, so a failed read ends only this pass and the
    /// loop carries on with the next one.
    /// </summary>
    private void UpdateStatus()
    {


        try
        {
            // A connection reported as LIVE while the communication service runs in simulation
            // mode is treated as disconnected, so the device is not read.
            if (SelectedDevice.Module.ConnectionStatusMode == ConnectionStatusEnum.LIVE && SelectedDevice.CommunicationService.IsSimulationMode)
            {
                SelectedDevice.Module.ConnectionStatusMode = ConnectionStatusEnum.DISCONNECTED;
            }

            if (SelectedDevice.Module.ConnectionStatusMode != ConnectionStatusEnum.DISCONNECTED)
            {

                string DispLedResponse = ReadValue.ReadStringLiveUpdate(SelectedDevice, CommandNames.DispLed, CancelLiveUpdateToken);
                // The mode name is captured before any reload below, and the mode branches later
                // in this pass use this captured value.
                string opMode = SelectedDevice.Module.OperatingMode.Name;


                // Case-insensitive containment test against previousMode. An empty previousMode,
                // as set in the disconnected branch, is contained in every name, so it triggers no
                // reload.
                if (!SelectedDevice.Module.OperatingMode.Name.ToLower().Contains(this.previousMode.ToLower()))
                {
                    // A real device always reloads on a mode change. A demo device reloads only
                    // when its connection is LIVE.
                    if (SelectedDevice.Module.ConnectionStatusMode == ConnectionStatusEnum.LIVE ||
                        !SelectedDevice.IsDemoDevice)
                    {
                        SetselectedOperatingModes(this.SelectedDevice);

                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            // Tabs are removed and settings re-read on the UI thread, and the poll
                            // thread waits for both to finish.
                            WeakReferenceMessenger.Default.Send(new RemoveAllTabItemMessageItem() { DeviceNo = SelectedDevice.DeviceNo });
                            ReadSettings();
                        });
                    }
                }

                SelectedDevice.Module.DeviceFault.UpdateDeviceStatus(DispLedResponse);

                if (!SelectedDevice.IsDemoDevice)
                {
                    // A fault clears the recent-output-change flag, so Module.UpdateStatus below
                    // may update the output state from the LED response at once.
                    if (SelectedDevice.Module.DeviceFault.HasFault)
                        OutputStateChanged = false;

                    SelectedDevice.Module.UpdateStatus(DispLedResponse, !OutputStateChanged);

                    // After OutputStateChanged is set, the counter goes 0 to 1 to 2 to 3 over
                    // three passes, and the fourth pass resets it. So about four passes keep the
                    // LED response from overriding a user's output change.
                    if (OutputStateChanged && OutputStateChangedResetCounter >= 3)
                    {
                        OutputStateChanged = false;
                        OutputStateChangedResetCounter = 0;
                    }
                    else if (OutputStateChanged)
                        OutputStateChangedResetCounter++;

                    if (SelectedDevice.Module.ChassisCount > 1)
                    {
                        SelectedDevice.Module.IsParallelUnit = true;

                        if (SelectedDevice.Module.ChassisTypeStatus.ToLowerInvariant() == "parallel")
                        {
                            // IsJustRead is set on every option around the assignment and cleared
                            // afterwards, marking the selection as coming from a device read.
                            SelectedDevice.Module.ParOperModes.ForEach(x => x.IsJustRead = true);
                            var parOperatingModeResp = ReadValue.ReadStringLiveUpdate(SelectedDevice, SystemParallelMode, CancelLiveUpdateToken);

                            if (parOperatingModeResp != null)
                            {
                                // Picks the first option whose lower-cased name contains the
                                // lower-cased response. If none matches, this is null.
                                SelectedDevice.Module.ParallelOperatingMode =
                                    SelectedDevice.Module.ParOperModes.FirstOrDefault(x =>
                                        x.Name.ToString().ToLowerInvariant().Contains(parOperatingModeResp
                                            .ToLowerInvariant()));
                            }

                            SelectedDevice.Module.ParOperModes.ForEach(x => x.IsJustRead = false);

                        }
                    }
                    else //single unit
                    {
                        SelectedDevice.Module.IsParallelUnit = false;
                    }


                }
                else // demo device
                {

                    // Demo devices decide the parallel flag from the chassis count alone, with no
                    // parallel-mode read.
                    if (SelectedDevice.Module.ChassisCount>1)
                    { 
                            SelectedDevice.Module.IsParallelUnit = true;
                    } else SelectedDevice.Module.IsParallelUnit = false;


                    var progType = ReadValue.ReadStringLiveUpdate(SelectedDevice, OutputProgType, CancelLiveUpdateToken);

                    // The programming type is re-selected only when it is unset or its name does
                    // not contain the reported type, ignoring case. IsJustRead marks the change as
                    // read from the device.
                    if (SelectedDevice.Module.ProgrammingType.Name == null || !SelectedDevice.Module.ProgrammingType.Name.ToUpper().Contains(progType.ToUpper()))
                    {
                        SelectedDevice.Module.ProgrammingTypes.ForEach(x => x.IsJustRead = true);
                        SelectedDevice.Module.ProgrammingType =
                            SelectedDevice.Module.ProgrammingTypes.FirstOrDefault(x =>
                                x.Name.ToString().ToLowerInvariant().Contains(progType.ToLowerInvariant()));
                        SelectedDevice.Module.ProgrammingTypes.ForEach(x =>x.IsJustRead = false);
                    }

                    var responseStr = ReadValue.ReadStringLiveUpdate(SelectedDevice, OutputState, CancelLiveUpdateToken);
                    UpdateValue(responseStr, CommandNames.OutputState);

                    CheckForFaultinDemoDevice();
                }

                if (SelectedDevice.Module.LeaderUnit && SelectedDevice.Module.IsSeriesSplitPhaseMode )
                {

                    SelectedDevice.Module.Volt1.Measurement = Math.Round(Convert.ToDouble(SelectedDevice.CommunicationService.ReadWithoutUpdatingBusMonitor("meas1:volt?").DeviceValue), 3, MidpointRounding.ToNegativeInfinity);
                    SelectedDevice.Module.Volt2.Measurement = Math.Round(Convert.ToDouble(SelectedDevice.CommunicationService.ReadWithoutUpdatingBusMonitor("meas2:volt?").DeviceValue), 3, MidpointRounding.ToNegativeInfinity);
                    SelectedDevice.Module.Curr1.Measurement = Math.Round(Convert.ToDouble(SelectedDevice.CommunicationService.ReadWithoutUpdatingBusMonitor("meas1:curr?").DeviceValue ), 3, MidpointRounding.ToNegativeInfinity);
                    SelectedDevice.Module.Curr2.Measurement = Math.Round(Convert.ToDouble(SelectedDevice.CommunicationService.ReadWithoutUpdatingBusMonitor("meas2:curr?").DeviceValue), 3, MidpointRounding.ToNegativeInfinity);
                    SelectedDevice.Module.Power1.Measurement = Math.Round(Convert.ToDouble(SelectedDevice.CommunicationService.ReadWithoutUpdatingBusMonitor("meas1:pow?").DeviceValue), 3, MidpointRounding.ToNegativeInfinity);
                    SelectedDevice.Module.Power2.Measurement = Math.Round(Convert.ToDouble(SelectedDevice.CommunicationService.ReadWithoutUpdatingBusMonitor("meas2:pow?").DeviceValue), 3, MidpointRounding.ToNegativeInfinity);

                }
                else {
                    // Measurements are rounded down to three decimals, because ToNegativeInfinity
                    // is a directed rounding. For example, 12.3456 becomes 12.345 and -1.2341
                    // becomes -1.235.
                    SelectedDevice.Module.Volt.Measurement = Math.Round(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, MeasVoltage, CancelLiveUpdateToken), 3, MidpointRounding.ToNegativeInfinity);
                    SelectedDevice.Module.Curr.Measurement = Math.Round(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, MeasCurrent, CancelLiveUpdateToken), 3, MidpointRounding.ToNegativeInfinity);
                    SelectedDevice.Module.Power.Measurement = Math.Round(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, MeasPower, CancelLiveUpdateToken), 3, MidpointRounding.ToNegativeInfinity);


                }



                if (SelectedDevice.Module.OperatingMode.IsApplicable)
                {
                    // Each test asks whether the enum name contains the mode name, ignoring case,
                    // and the first match wins. Remove(2, 1) drops the underscore, so bi_DIR
                    // becomes "biDIR" and matches a mode named BIDIR.
                    if (OperatingModeEnum.SOURCE.ToString().ToLowerInvariant().Contains(opMode.ToLowerInvariant()) ||
                        OperatingModeEnum.bi_DIR.ToString().Remove(2, 1).ToLowerInvariant().Contains(opMode.ToLowerInvariant()))
                    {
                        // SetSourceModes(true) runs only on an exact name match, while the status
                        // and visibility updates run for any containment match.
                        if (opMode.ToLowerInvariant() == OperatingModeEnum.SOURCE.ToString().ToLowerInvariant() ||
                            opMode.ToLowerInvariant() == OperatingModeEnum.bi_DIR.ToString().Remove(2, 1).ToLowerInvariant())
                            SetSourceModes(true);

                        SourceModeUpdateStatus();
                        UpdateControlVisiblity();
                    }
                    else if (OperatingModeEnum.ELOAD.ToString().ToLowerInvariant().Contains(opMode.ToLowerInvariant()))
                    {
                        SourceModeUpdateStatus();
                        UpdateControlVisiblity();
                    }
                    else if (OperatingModeEnum.BATSIM.ToString().ToLowerInvariant().Contains(opMode.ToLowerInvariant()))
                    {
                        onBatSimTimer();


                        if (SelectedDevice.IsDemoDevice)
                        {
                            // For demo devices the simulated programming type and protection mode
                            // are forced to match BATSIM, and the voltage high limit is set to the
                            // voltage rating. SimulationParameter must contain entries with these
                            // names, or indexing [0] throws.
                            SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == OutputProgType.ToString()).ToArray()[0].Value = ProgrammingTypeEnum.VOLTAGE.ToString();
                            SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == OutputProtectionMode.ToString()).ToArray()[0].Value = "CV-SER-RES";
                            SelectedDevice.Module.VoltHighLim.BackgroundUpdateValue(SelectedDevice.Module.Rating.Volt);
                        }

                        BatSimUpdateStatus();

                    }
                    else if (OperatingModeEnum.BATTEST.ToString().ToLowerInvariant().Contains(opMode.ToLowerInvariant()))
                    {
                        if (SelectedDevice.IsDemoDevice)
                        {
                            // BATTEST on a demo device forces current programming and CC
                            // protection in the simulated parameters.
                            SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == OutputProgType.ToString()).ToArray()[0].Value = ProgrammingTypeEnum.CURRENT.ToString();
                            SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == OutputProtectionMode.ToString()).ToArray()[0].Value = "CC";
                        }

                        BatTestUpdateStatus();

                    }
                    else if (OperatingModeEnum.PVSIM.ToString().ToLowerInvariant().Contains(opMode.ToLowerInvariant()))
                    {
                        if (SelectedDevice.IsDemoDevice)
                        {

                            // PVSIM on a demo device forces current programming and CC/CV
                            // protection, and sets the voltage high limit to the voltage rating.
                            SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == OutputProgType.ToString()).ToArray()[0].Value = ProgrammingTypeEnum.CURRENT.ToString();
                            SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == OutputProtectionMode.ToString()).ToArray()[0].Value = "CC/CV";
                            SelectedDevice.Module.VoltHighLim.BackgroundUpdateValue(SelectedDevice.Module.Rating.Volt);
                        }

                        PvSimUpdateStatus();
                    }
                

                    // Polls commands that are logged while logging is on, and table or graph
                    // commands not already covered by live update. Enum.Parse throws for a
                    // CommandName that is not a CommandNames member, which ends the pass.
                    foreach (SCPIValueParams item in SelectedDevice.LiveSCPICommandsCollection)
                    {
                        if ((item.IsDatalog && SelectedDevice.IsDataLogging) || ((item.IsTableUpdate || item.IsGraphUpdate) && !item.IsLiveUpdate))
                        {
                            ReadValue.ReadStringLiveUpdate(SelectedDevice, Enum.Parse<CommandNames>(item.CommandName), CancelLiveUpdateToken);
                        }
                    }

                }
                else
                {

                    var aa = Convert.ToDouble(SelectedDevice.DeviceInfo.CommunicationController);


                }

                // Counts passes that reached the device. Disconnected passes and passes that throw
                // earlier do not count.
                IncrementCheck += 1;


            }
            else
            {
                // While disconnected, the stored mode is cleared and an open fault window is
                // closed on the UI thread.
                this.previousMode = "";
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (faultWindow != null && faultWindow.IsEnabled)
                        faultWindow.Close();


                });
            }

        }
        catch (Exception ex)
        {
            // A failed pass drops any pending output-change suppression, so the next pass takes
            // the output state from the device again.
            OutputStateChanged = false;
            OutputStateChangedResetCounter = 0;

            if (ex.Message == "Value cannot be null. (Parameter 's')")
            {
                Logger.Log(Logger.LogSeverity.Error, ex.Message);
            }
            else
            {
                Logger.Log(Logger.LogSeverity.Error, ex.Message);
            }
        }

    }
    /// <summary>
    /// Sets the IsLiveUpdate and IsDatalog flags on the live commands for the current operating
    /// mode. Flags are only ever set to true here and never cleared, so flags set under an earlier
    /// mode remain. Commands with an empty name are skipped.
    /// </summary>
    public void SetCommandsForLiveUpdate()
    {

        foreach (var cmd in SelectedDevice.LiveSCPICommandsCollection)
        {
            if (cmd.CommandName != "")
            {
                // Voltage, current, power and system mode are live-updated and logged in every
                // mode.
                if (cmd.CommandName == CommandNames.MeasVoltage.ToString() || cmd.CommandName == CommandNames.MeasCurrent.ToString() || cmd.CommandName == CommandNames.MeasPower.ToString() || cmd.CommandName == CommandNames.SystemMode.ToString())
                {
                    cmd.IsLiveUpdate = true;
                    cmd.IsDatalog = true;
                }

 

                if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.bi_DIR)
                {
                    // bi_DIR updates every command except those whose lower-cased name contains
                    // batt, pvsim or batsim.
                    if (!cmd.CommandName.ToLower().Contains("batt") && !cmd.CommandName.ToLower().Contains("pvsim") && !cmd.CommandName.ToLower().Contains("batsim") && cmd.CommandName != CommandNames.BatSimMeasureSOC.ToString() && cmd.CommandName != CommandNames.BatSimMeasCapacity.ToString() && cmd.CommandName != CommandNames.BatSimMeasureEnergy.ToString())
                    {
                        cmd.IsLiveUpdate = true;
                    }
                }

                else if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.SOURCE)
                {
                    // SOURCE also excludes commands whose SCPI text contains neg or pos, and ELOAD
                    // below excludes only neg.
                    if (!cmd.CommandName.ToLower().Contains("batt") && !cmd.CommandName.ToLower().Contains("pvsim") && !cmd.CommandName.ToLower().Contains("batsim") && !cmd.Command.ToLower().Contains("neg") && !cmd.Command.ToLower().Contains("pos"))
                    {
                        cmd.IsLiveUpdate = true;
                    }
                }

                else if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.ELOAD)
                {
                    if (!cmd.CommandName.ToLower().Contains("batt") && !cmd.CommandName.ToLower().Contains("pvsim") && !cmd.CommandName.ToLower().Contains("batsim") && !cmd.Command.ToLower().Contains("neg"))
                    {
                        cmd.IsLiveUpdate = true;
                    }
                }

                else if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.BATSIM)
                {
                    // BATSIM always live-updates and logs the battery simulator's SOC, capacity
                    // and energy. It also updates non-source commands whose names contain neither
                    // pvsim nor batt.
                    if (cmd.CommandName == CommandNames.BatSimMeasureSOC.ToString() || cmd.CommandName == CommandNames.BatSimMeasCapacity.ToString() || cmd.CommandName == CommandNames.BatSimMeasureEnergy.ToString())
                    {
                        cmd.IsLiveUpdate = true;
                        cmd.IsDatalog = true;
                    }

                    if (!cmd.Command.ToLower().Contains("sour") && !cmd.CommandName.ToLower().Contains("pvsim") && !cmd.CommandName.ToLower().Contains("batt"))
                    {
                        cmd.IsLiveUpdate = true;
                    }
                }
                else if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.BATTEST)
                {
                    // BATTEST and PVSIM keep commands whose SCPI text lacks sour and whose names
                    // avoid the other modes' name fragments.
                    if (!cmd.Command.ToLower().Contains("sour") && !cmd.CommandName.ToLower().Contains("pvsim") && !cmd.CommandName.ToLower().Contains("batsim"))
                    {
                        cmd.IsLiveUpdate = true;
                    }
                }
                else if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.PVSIM)
                {
                    if (!cmd.Command.ToLower().Contains("sour") && !cmd.CommandName.ToLower().Contains("batt") && !cmd.CommandName.ToLower().Contains("batsim"))
                    {
                        cmd.IsLiveUpdate = true;
                    }


                }
            }
        }
    }
}
