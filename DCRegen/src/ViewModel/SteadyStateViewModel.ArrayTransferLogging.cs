/*
 * Applies, saves, sends and loads the PV simulator's array configuration, reads saved arrays back,
 * and runs timed data logging to CSV or text files. OnApplyPvSimArrayListChanges runs on a
 * background task. It builds one IV curve per configuration-table row into CurveData and
 * ArrayDataVar, then calls CalculateCurve, saves the array, sends the result to the device and
 * loads it there. The .arrSS array file written by WriteModifiedArrayDataToTextFile is parsed by
 * GetRunningArrayDataFromFileCommand, so the two must keep the same field order. For logging,
 * OnStartDataLogging picks or creates the log file, writes the CSV header and starts dataLogTimer,
 * whose tick calls LogDataToFile.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DCRegen.Models;
using DCRegen.Utility;
using DeviceCommunication.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using DCRegen.Controls;
using Timer = System.Timers.Timer;

namespace DCRegen.ViewModel
{
    public partial class SteadyStateViewModel : ViewModelBase
    {
        #region Commands
        #region ApplyPVSimArrayListChangesCommand
        /// <summary>
        /// The whole sequence runs on a thread-pool task, so the caller returns at once and device
        /// waits do not block the UI. Graph and file updates are marshalled back with
        /// Dispatcher.Invoke. Failures are only logged, and the finally block always restores live
        /// updates and the loading state.
        /// </summary>
        private void OnApplyPvSimArrayListChanges()
        {
            _ = Task.Run(() =>
            {
                try
                {

                    // Live updates are cancelled before the device is queried. The finally block
                    // replaces this CancellationTokenSource with a new one, because a cancelled
                    // source cannot be reset.
                    CancelLiveUpdate.Cancel();
                    // This IsLoading true message is paired with the IsLoading false message in
                    // the finally block, so the pair stays balanced even when a step throws.
                    WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem { IsLoading = true, CanDemoDeviceLoad = false });
                    Thread.Sleep(300); //   Wait for PVSim status to be refreshed.
                    StopTaskLoopAsync();
                    // The working collections are emptied so that curves from an earlier apply are
                    // not mixed into this one.
                    SelectedDevice.Module.PVSIMDeviceModel.PvSimSourArrayIVDataCollection.Clear();

                    CurveData.Clear();
                    ArrayDataVar.Clear();
                    finalIVCurveData.Clear();
                    eachStringData.Clear();
                    CurveData.Clear();
                    ArrayDataVar.Clear();

                    var lstArray = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceArrayConfigurationTable;
                    SelectedDevice.Module.PVSIMDeviceModel.IsDataReadError = false;

                    // Convert.ToInt32 rounds the double setting values to the nearest integer, so
                    // a value like 3.6 gives 4.
                    stringCount = Convert.ToInt32(SelectedDevice.Module.PVSIMDeviceModel.NumPerString.Value);
                    moduleCount = Convert.ToInt32(SelectedDevice.Module.PVSIMDeviceModel.ModPerString.Value);
                    List<string> curvesname = new();
                    foreach (var item in lstArray)
                    {
                        curvesname.Add(item.SelectedCurve);
                    }

                    // Distinct makes each curve be selected and read from the device only once.
                    // For example, rows using curves A, A and B give two reads. Distinct compares
                    // with case, while the DefectiveCurve checks below ignore case.
                    List<string> listCurvesToLoad = curvesname.Distinct().ToList();

                    var IsStarted = false;
                    // IsStarted is true when the status reply contains RUNNING in any letter case.
                    // Only when the simulator is not running are the curve parameters cleared and
                    // read again; otherwise the existing parameter collection is kept.
                    IsStarted = ReadValue.ReadString(SelectedDevice, CommandNames.PvsimStatus).ToUpperInvariant().Contains("RUNNING");
                    if (!IsStarted)
                    {
                        SelectedDevice.Module.PVSIMDeviceModel.PvSimSourArrayIVParamsCollection.Clear();
                        foreach (var item in listCurvesToLoad)
                        {
                            // The trimmed name is compared with DefectiveCurve ignoring case. That
                            // curve is never selected on the device; its data comes from
                            // GetDefectiveCurveCorrectedDataofArray in the next loop.
                            if (item.Trim().ToLower() != "DefectiveCurve".ToLower())
                            {
                                // The curve name is written in double quotes after the select
                                // command. The select has to come before
                                // GetSelectedSNLCurevDataofArray, so the read that follows applies
                                // to this curve.
                                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvSimSLNCurveSelect, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " \"" + item.Trim() + "\"");
                                GetSelectedSNLCurevDataofArray(IsStarted, item.Trim().ToLower());
                            }
                        }
                    }

                    // This loop visits the rows in table order and adds one entry per row to
                    // PvSimSourArrayIVDataCollection. Each entry's IVParams is built from
                    // PvSimSourArrayCurveIVCollection as it stands right after that row's
                    // correction call for its irradiance and temperature.
                    foreach (var item in lstArray)
                    {
                        if (item.SelectedCurve.Trim().ToLower() != "DefectiveCurve".ToLower())
                        {
                            GetCorrectedSelectedCurevDataofArray(item.Irradiance, item.Temperature, IsStarted, item.SelectedCurve);
                        }
                        else
                        {
                            GetDefectiveCurveCorrectedDataofArray(item.Irradiance, item.Temperature, item.SelectedCurve);
                        }
                        SelectedDevice.Module.PVSIMDeviceModel.PvSimSourArrayIVDataCollection.Add(new PvsimArrayIVData
                        {
                            SelectedCurve = item.SelectedCurve,
                            Module = item.Module,
                            StringValue = item.StringValue,
                            IVParams = new ObservableCollectionEx<IVData>(PvSimSourArrayCurveIVCollection),
                        });
                    }

                    var iVDataCollection = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourArrayIVDataCollection;

                    // For each table row, the currents and voltages of every IV entry with the
                    // same string and module number are gathered. Two rows with the same string
                    // and module would each get both entries' points. CurveData ends up with one
                    // entry per row, in table order.
                    foreach (var item in lstArray)
                    {
                        var ivdatacurrent = new ObservableCollection<double>();
                        var ivdatavoltage = new ObservableCollection<double>();
                        foreach (var item1 in iVDataCollection)
                        {
                            if (item1.StringValue == item.StringValue && item1.Module == item.Module)
                            {
                                foreach (var item2 in item1.IVParams)
                                {
                                    ivdatacurrent.Add(item2.Current);
                                    ivdatavoltage.Add(item2.Voltage);
                                }
                            }
                        }
                        CurveData.Add(new PvCurveData() { Idata = ivdatacurrent, Vdata = ivdatavoltage });
                    }

                    // Index i pairs CurveData[i] with lstArray[i]. This holds only because
                    // CurveData was filled in the same row order just above.
                    for (int i = 0; i < lstArray.Count(); i++)
                    {
                        ArrayDataVar.Add(new ArrayData { IVCurve = CurveData[i], StringNumber = lstArray[i].StringValue, ModuleNumber = lstArray[i].Module, Diode = lstArray[i].BypassDiode, ForwardRes = lstArray[i].ForwardRes });

                    }

                    // Only the first row's curve is copied into the source graph. The lambda
                    // captures the shared loop variable i, which is correct only because Invoke is
                    // synchronous. An empty table, or a graph collection shorter than the curve,
                    // throws here and ends in the catch below. Power is the product of voltage and
                    // current divided by ReferenceIrradiance.
                    for (int i = 0; i < CurveData[0].Vdata.Count(); i++)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[i].Voltage = CurveData[0].Vdata[i];
                            SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[i].Current = CurveData[0].Idata[i];
                            SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[i].Power = (CurveData[0].Vdata[i] * CurveData[0].Idata[i]) / ReferenceIrradiance;
                        });
                    }

                    // The order matters. sendArrayToDevice sends finalIVCurveData, which
                    // CalculateCurve fills, so swapping these calls would send an old curve.
                    // LoadArrayfromdevice must follow the send so that the device loads the new
                    // data.
                    this.CalculateCurve();
                    this.OnSaveRunningArrayCommand();
                    this.sendArrayToDevice();
                    this.LoadArrayfromdevice();
                }

                catch (Exception ex)
                {
                    Logger.Log(Logger.LogSeverity.Warning, "Error while loading and applying Array Changes");
                    Logger.Log(Logger.LogSeverity.Warning, ex.Message);
                }
                finally
                {
                    // Runs on success and on failure. It disposes the cancelled source, creates a
                    // fresh token for the live loop, restarts the loop and clears the loading
                    // indicator.
                    CancelLiveUpdate.Dispose();
                    CancelLiveUpdate = new CancellationTokenSource();
                    CancelLiveUpdateToken = CancelLiveUpdate.Token;
                    StartTaskLoop();
                    WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem { IsLoading = false, CanDemoDeviceLoad = true });
                }
            });
        }
        #endregion

        #region SaveRunningArrayCommand
        /// <summary>
        /// Saves the configuration table to ArrayDirectory/&lt;SerialNo&gt;/&lt;array
        /// name&gt;.arrSS and creates the serial-number folder when missing. It also sets
        /// arrayPath, which OnConfirmationArrayDialogResult later overwrites. Errors are logged and
        /// never rethrown.
        /// </summary>
        private void OnSaveRunningArrayCommand()
        {

            try
            {
                // Only a null array name triggers the alert; an empty name still produces a file
                // named ".arrSS".
                if (SelectedDevice.Module.PVSIMDeviceModel.SourceArrayType.Name != null)
                {
                    if (!Directory.Exists(Path.Combine(ArrayDirectory, SelectedDevice.DeviceInfo.SerialNo)))
                    {
                        //If No any such directory then creates the new one
                        Directory.CreateDirectory(Path.Combine(ArrayDirectory, SelectedDevice.DeviceInfo.SerialNo));
                    }
                    arrayPath = Path.Combine(Path.Combine(ArrayDirectory, SelectedDevice.DeviceInfo.SerialNo), SelectedDevice.Module.PVSIMDeviceModel.SourceArrayType.Name + ".arrSS");
                    if (!File.Exists(arrayPath))
                    {
                        WriteModifiedArrayDataToTextFile(arrayPath, true);


                    }
                    else
                    {
                        // The old file is deleted first, so the append-mode write below produces a
                        // file holding only the current table.
                        File.Delete(arrayPath);
                        WriteModifiedArrayDataToTextFile(arrayPath, true);


                    }
                }
                else
                {
                    RadWindow.Alert(new DialogParameters { Content = "Add array Name to save", Owner = Application.Current.MainWindow });
                }
            }
            catch (Exception exception)
            {

                // The message text and "Saving array" are joined with no separator in between.
                Logger.Log(Logger.LogSeverity.Warning, exception.Message + "Saving array");
            }
        }
        #endregion
        #region Array transfer
        /// <summary>
        /// Sends the array curve computed by CalculateCurve (finalIVCurveData) to the device as
        /// the curve it runs. A real device takes it in blocks of 25 points, in the layout the
        /// curve is read back in: the start index is written, then the voltages and the currents
        /// of the block as comma lists. The demo device takes the whole curve as the two comma
        /// lists its curve read-back (getUserdefinedCurveDataPoints) answers from.
        /// </summary>
        private void sendArrayToDevice()
        {
            // Only the first entry of finalIVCurveData is sent.
            var voltages = finalIVCurveData[0].IVCurve.Vdata;
            var currents = finalIVCurveData[0].IVCurve.Idata;
            if (SelectedDevice.IsDemoDevice)
            {
                // Values use the invariant culture, so the decimal separator is always '.' and
                // commas only separate values.
                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvSimUserdefinedCurveVoltageData, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + string.Join(",", voltages.Select(x => x.ToString(CultureInfo.InvariantCulture))));
                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvSimUserdefinedCurveCurrentData, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + string.Join(",", currents.Select(x => x.ToString(CultureInfo.InvariantCulture))));
            }
            else
            {
                // A real device receives the curve in blocks of up to 25 points. For 60 points, i
                // takes the values 0, 25 and 50, and the last block has 10 points from
                // Skip(50).Take(25). The start index is written before each block's voltages and
                // currents, with short pauses between the writes.
                for (int i = 0; i < voltages.Count; i += 25)
                {
                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimCurveDataIndex, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + i.ToString());
                    Thread.Sleep(3);
                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvSimCurveVoltageData, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + string.Join(",", voltages.Skip(i).Take(25).Select(x => x.ToString(CultureInfo.InvariantCulture))));
                    Thread.Sleep(5);
                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvSimCurveCurrentData, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + string.Join(",", currents.Skip(i).Take(25).Select(x => x.ToString(CultureInfo.InvariantCulture))));
                    Thread.Sleep(5);
                }
            }
        }

        /// <summary>
        /// Loads the curve sent by sendArrayToDevice on the device (load command 1), reads the
        /// load state back and, while the curve is loaded, reads the curve the device now runs into
        /// the source graph. A demo device answers the written "1", a real device "loaded".
        /// </summary>
        private void LoadArrayfromdevice()
        {
            // After the load command is written, the code waits 300 ms before reading the load
            // state back.
            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimCurveLoad, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + 1.ToString());
            Thread.Sleep(300);
            string res = ReadValue.ReadString(SelectedDevice, CommandNames.PvsimCurveLoad);
            // The reply is lower-cased before it is compared. Any other reply sets CurveState and
            // IsCurveLoaded to false, and the curve is not read back.
            CurveState = res.ToLowerInvariant() == (SelectedDevice.IsDemoDevice ? "1" : "loaded");
            SelectedDevice.Module.PVSIMDeviceModel.IsCurveLoaded = CurveState;
            if (CurveState)
            {
                getUserdefinedCurveDataPoints();
            }
        }
        #endregion
        #region Save result dialog
        /// <summary>
        /// Only an OK result (DialogResult true) rewrites the file at arrayPath. Cancel or closing
        /// the dialog leaves the existing file as it is.
        /// </summary>
        private void OnConfirmationArrayDialogResult(object sender, WindowClosedEventArgs e)
        {
            if (e.DialogResult == true)
            {
                File.Delete(arrayPath);
                WriteModifiedArrayDataToTextFile(arrayPath, true);
            }
        }
        #endregion
        /// <summary>
        /// The first line holds NumPerString and ModPerString separated by a space. Each table row
        /// then gives one line of 13 space-separated fields: string, module, curve, bypass diode,
        /// forward resistance, irradiance, temperature, Voc, Isc, Vmp, Imp, βv, βp.
        /// GetRunningArrayDataFromFileCommand reads fields back by these positions. The writing
        /// runs on the UI thread through Dispatcher.Invoke.
        /// </summary>
        public void WriteModifiedArrayDataToTextFile(string FileName, bool bAppend)
        {
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    //Open the File
                    using StreamWriter sw = new StreamWriter(FileName, bAppend);
                    //Add some text to the file
                    StringBuilder sb = new StringBuilder();
                    sb.Append(SelectedDevice.Module.PVSIMDeviceModel.NumPerString.Value);
                    sb.Append(" ");
                    sb.Append(SelectedDevice.Module.PVSIMDeviceModel.ModPerString.Value);
                    sw.WriteLine(sb.ToString());
                    sb.Clear();

                    foreach (var PvsimArrayCurveIVData in SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceArrayConfigurationTable)
                    {
                        sb.Append(PvsimArrayCurveIVData.StringValue);
                        sb.Append(" ");
                        sb.Append(PvsimArrayCurveIVData.Module);
                        sb.Append(" ");
                        sb.Append(PvsimArrayCurveIVData.SelectedCurve);
                        sb.Append(" ");
                        sb.Append(PvsimArrayCurveIVData.BypassDiode);
                        sb.Append(" ");
                        sb.Append(PvsimArrayCurveIVData.ForwardRes);
                        sb.Append(" ");
                        sb.Append(PvsimArrayCurveIVData.Irradiance);
                        sb.Append(" ");
                        sb.Append(PvsimArrayCurveIVData.Temperature);
                        sb.Append(" ");
                        // Each parameter is looked up by the row's curve name, ignoring case, and
                        // the first match is used. When no parameters exist for that curve,
                        // FirstOrDefault gives null and the access throws. The exception is logged
                        // by the catch, and the file is left holding only the lines written so
                        // far.
                        sb.Append(SelectedDevice.Module.PVSIMDeviceModel.PvSimSourArrayIVParamsCollection.Where(x => x.SelectedCurve.ToLower() == PvsimArrayCurveIVData.SelectedCurve.ToLower()).FirstOrDefault().Voc);
                        sb.Append(" ");
                        sb.Append(SelectedDevice.Module.PVSIMDeviceModel.PvSimSourArrayIVParamsCollection.Where(x => x.SelectedCurve.ToLower() == PvsimArrayCurveIVData.SelectedCurve.ToLower()).FirstOrDefault().Isc);
                        sb.Append(" ");
                        sb.Append(SelectedDevice.Module.PVSIMDeviceModel.PvSimSourArrayIVParamsCollection.Where(x => x.SelectedCurve.ToLower() == PvsimArrayCurveIVData.SelectedCurve.ToLower()).FirstOrDefault().Vmp);
                        sb.Append(" ");
                        sb.Append(SelectedDevice.Module.PVSIMDeviceModel.PvSimSourArrayIVParamsCollection.Where(x => x.SelectedCurve.ToLower() == PvsimArrayCurveIVData.SelectedCurve.ToLower()).FirstOrDefault().Imp);
                        sb.Append(" ");
                        sb.Append(SelectedDevice.Module.PVSIMDeviceModel.PvSimSourArrayIVParamsCollection.Where(x => x.SelectedCurve.ToLower() == PvsimArrayCurveIVData.SelectedCurve.ToLower()).FirstOrDefault().βv);
                        sb.Append(" ");
                        sb.Append(SelectedDevice.Module.PVSIMDeviceModel.PvSimSourArrayIVParamsCollection.Where(x => x.SelectedCurve.ToLower() == PvsimArrayCurveIVData.SelectedCurve.ToLower()).FirstOrDefault().βp);
                        sw.WriteLine(sb.ToString());
                        sb.Clear();
                    }
                    sw.Close();
                });
            }
            catch (Exception Ex)
            {
                Logger.Log(Logger.LogSeverity.Error, Ex.Message);

            }
        }
        #region GetArrayDataFromFileCommand
        /// <summary>
        /// Parses a .arrSS file written by WriteModifiedArrayDataToTextFile. It replaces the
        /// configuration table and adds one IVParameters entry per row. Missing files and
        /// unparsable fields throw to the caller, since this method has no catch.
        /// </summary>
        private void GetRunningArrayDataFromFileCommand(string FileName)
        {
            if (!String.IsNullOrEmpty(FileName))
            {
                arrayPath = Path.Combine(Path.Combine(ArrayDirectory, SelectedDevice.DeviceInfo.SerialNo), FileName + ".arrSS");
                string[] readText = File.ReadAllLines(arrayPath);
                string[] sRecord = new string[0];
                SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceArrayConfigurationTable.Clear();
                foreach (string s in readText)
                {
                    // Fields are split on single spaces. Extra fields from a curve name containing
                    // spaces are joined back into the name.
                    sRecord = s.Split(' ');
                    // A curve name containing spaces splits into extra fields. For "My Curve", a
                    // line gives 14 fields. The name is rejoined from index 2 with 14 - 12 = 2
                    // parts, and the record is rebuilt as the first 2 fields, the name and the
                    // last 10 fields, which gives 13 again.
                    if (sRecord.Length > 13)
                    {
                        var curveName = string.Join(" ", sRecord, 2, sRecord.Length - 12);
                        sRecord = sRecord.Take(2).Concat(new[] { curveName }).Concat(sRecord.Skip(sRecord.Length - 10)).ToArray();
                    }
                    if (sRecord.Length <= 2)
                    {
                        // IsJustRead is set to true only while Value is assigned, then cleared
                        // again. The same pattern is used for ModPerString.
                        SelectedDevice.Module.PVSIMDeviceModel.NumPerString.IsJustRead = true;
                        SelectedDevice.Module.PVSIMDeviceModel.NumPerString.Value = Convert.ToDouble(sRecord[0]);
                        SelectedDevice.Module.PVSIMDeviceModel.NumPerString.IsJustRead = false;

                        SelectedDevice.Module.PVSIMDeviceModel.ModPerString.IsJustRead = true;
                        SelectedDevice.Module.PVSIMDeviceModel.ModPerString.Value = Convert.ToDouble(sRecord[1]);
                        SelectedDevice.Module.PVSIMDeviceModel.ModPerString.IsJustRead = false;
                    }
                    else
                    {
                        // The fields are read by position: 0 string, 1 module, 2 curve, 3 bypass
                        // diode, 4 forward resistance, 5 irradiance, 6 temperature. Fields 7–12 go
                        // into the IV parameters below, with 11 as βv and 12 as βp, the order the
                        // writer uses.
                        SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceArrayConfigurationTable.Add(new PvsimSourceArrayConfigurationTable()
                        {
                            StringValue = Convert.ToDouble(sRecord[0]),
                            Module = Convert.ToDouble(sRecord[1]),
                            BypassDiode = Convert.ToBoolean(sRecord[3]),
                            ForwardRes = Convert.ToDouble(sRecord[4]),
                            Irradiance = Convert.ToDouble(sRecord[5]),
                            Temperature = Convert.ToDouble(sRecord[6]),
                            SelectedCurve = sRecord[2],

                        });
                        SelectedDevice.Module.PVSIMDeviceModel.PvSimSourArrayIVParamsCollection.Add(new IVParameters()
                        {
                            Voc = Convert.ToDouble(sRecord[7]),
                            Isc = Convert.ToDouble(sRecord[8]),
                            Vmp = Convert.ToDouble(sRecord[9]),
                            Imp = Convert.ToDouble(sRecord[10]),
                            βp = Convert.ToDouble(sRecord[12]),
                            βv = Convert.ToDouble(sRecord[11]),
                            SelectedCurve = sRecord[2]

                        });


                    }
                }

            }
        }
        #endregion
        #endregion
        #region Log data

        //timer to log data from device                         
        private void timer_Tick(object sender, EventArgs e)
        {
            // A tick writes a log line only while both the view model and the device are logging
            // and CanDataLog is false. The first tick after IsDataLogging turns false stops the
            // timer.
            if (IsDataLogging)
            {
                if (SelectedDevice.IsDataLogging && !SelectedDevice.CanDataLog)
                {
                    LogDataToFile();
                }

            }
            else
            {
                dataLogTimer.Stop();
            }
        }

        /// <summary>
        /// Acts as a toggle. When not logging and logging is checked on the device, it prepares the
        /// file and starts the timer. Otherwise it stops the timer, clears the IsDatalog flags of
        /// the checked parameters and marks the device as not logging. IsDataLogging is set last,
        /// copied from the device flag.
        /// </summary>
        private void OnStartDataLogging()
        {

            if (IsDataLogging == false && SelectedDevice.IsDataLoggingChecked)
            {

                int iTimerInterval = 0;
                // InitializeLogDataToFile may call CreateDataLogFile, which sets
                // DataLogFolderSelected. Nothing starts when no log folder has been chosen.
                InitializeLogDataToFile();
                if (DataLogFolderSelected)
                {
                    // The device's logging interval is multiplied by TIMER_INTERVAL to give the
                    // System.Timers.Timer interval, which is in milliseconds.
                    iTimerInterval = SelectedDevice.DataLoggingTimeInterval * TIMER_INTERVAL;
                    if (SelectedDevice.DataLoggingFileFormat == "CSV File")
                    {
                        // WriteHeaderDataToCSVFile returns false only when its dialog was closed
                        // without a choice. In that case, the live commands checked for logging
                        // have their IsDatalog flags cleared here.
                        if (!WriteHeaderDataToCSVFile(SelectedDevice.DataLoggingFilepath))
                        {
                            SelectedDevice.CanDataLog = true;
                            dataLogTimer.Stop();
                            foreach (OptionItemDataLog DataToLog in SelectedDevice.SCPI_ToDataLog)
                            {
                                if (DataToLog.IsChecked == true && DataToLog.Text.ToLower() != "")
                                {
                                    var parameterDataLog = SelectedDevice.LiveSCPICommandsCollection.FirstOrDefault(x => x.CommandName == DataToLog.ParamName);
                                    if (parameterDataLog.CommandName == DataToLog.ParamName && parameterDataLog.IsDatalog == DataToLog.IsChecked)
                                    {
                                        parameterDataLog.IsDatalog = false;
                                    }
                                }
                            }
                        }
                    }
                    dataLogTimer.Interval = iTimerInterval;
                    dataLogTimer.Start();
                    SelectedDevice.IsDataLogging = true;
                    SelectedDevice.CanDataLog = false;

                }
            }
            else
            {
                if (IsDataLogging == false)
                {
                    RadWindow.Alert(new DialogParameters { Content = "Please ensure that DataLogging is enabled.", Owner = Application.Current.MainWindow });
                }
                SelectedDevice.CanDataLog = true;
                dataLogTimer.Stop();
                foreach (OptionItemDataLog DataToLog in SelectedDevice.SCPI_ToDataLog)
                {
                    if (DataToLog.IsChecked == true && DataToLog.Text.ToLower() != "")
                    {
                        var parameterDataLog = SelectedDevice.LiveSCPICommandsCollection.FirstOrDefault(x => x.CommandName == DataToLog.ParamName);
                        if (parameterDataLog.CommandName == DataToLog.ParamName && parameterDataLog.IsDatalog == DataToLog.IsChecked)
                        {
                            parameterDataLog.IsDatalog = false;
                        }
                    }
                }
                SelectedDevice.IsDataLogging = false;

            }
            IsDataLogging = SelectedDevice.IsDataLogging;
        }

        /// <summary>
        /// In "Create New File" mode, a new file is always created. Otherwise the newest existing
        /// log for this serial number and format is picked from &lt;log folder&gt;/&lt;operating
        /// mode&gt; and stored in DataLoggingFilepath. A new file is created when the folder is
        /// empty or missing.
        /// </summary>
        private void InitializeLogDataToFile()
        {

            Application.Current.Dispatcher.Invoke(() =>
            {
                if (SelectedDevice.IsDataLoggingChecked)
                {
                    if (SelectedDevice.DataLoggingFileWritingMode == "Create New File")
                    {
                        CreateDataLogFile();
                    }
                    else
                    {
                        string DatalogFoldername = Path.Combine(SelectedDevice.DataLoggingFolderpath, SelectedDevice.Module.OperatingMode.Name);
                        string[] fileList = Directory.Exists(DatalogFoldername) ? Directory.GetFiles(DatalogFoldername) : new string[0];
                        if (fileList.Length == 0)
                        {
                            CreateDataLogFile();
                        }
                        DateTime MinDate = default;
                        foreach (string file in fileList)
                        {
                            // Relies on names created by CreateDataLogFile,
                            // "Log_<serial>-CH<n>-yyyyMMdd-HHmmss.ext". Files whose names do not
                            // start with "Log" are skipped.
                            var datalog = Path.GetFileName(file);
                            if (!datalog.StartsWith("Log"))
                            {
                                continue;
                            }
                            // A CreateDataLogFile name splits on '-' into exactly four parts:
                            // "Log_<serial>", "CH<n>", the date and "HHmmss.ext". A name with any
                            // other number of parts, such as one from a serial containing '-', is
                            // ignored.
                            string[] sNameString = datalog.Split('-');
                            if (sNameString.Length == 4)
                            {
                                // Remove keeps the first six characters of the last part, dropping
                                // the extension. For example, "HHmmss.csv" has 10 characters, so
                                // Remove(6, 4) leaves "HHmmss", which is then parsed together with
                                // the date part.
                                DateTime Createdtime = DateTime.ParseExact(string.Format(sNameString[2] + "-" + (sNameString[3]).Remove(6, sNameString[3].Length - 6)), "yyyyMMdd-HHmmss", CultureInfo.InvariantCulture);
                                if (SelectedDevice.DataLoggingFileFormat == "CSV File")
                                {
                                    if (file.ToLower().Contains(".csv") == true)
                                    {
                                        // MinDate starts at DateTime.MinValue, so the first
                                        // matching file is taken and later ones replace it only
                                        // when newer. A match needs the serial number inside the
                                        // first name part.
                                        if (Createdtime > MinDate && sNameString[0].Contains(SelectedDevice.DeviceInfo.SerialNo))
                                        {
                                            MinDate = Createdtime;
                                            SelectedDevice.DataLoggingFilepath = file;
                                        }
                                        else if (SelectedDevice.DataLoggingFilepath == string.Empty)
                                        {
                                            CreateDataLogFile();
                                        }

                                    }
                                }
                                if (SelectedDevice.DataLoggingFileFormat == "Text File")
                                {
                                    if (file.ToLower().Contains(".txt") == true)
                                    {
                                        if (Createdtime > MinDate && sNameString[0].Contains(SelectedDevice.DeviceInfo.SerialNo))
                                        {
                                            MinDate = Createdtime;
                                            SelectedDevice.DataLoggingFilepath = file;
                                        }
                                        else if (SelectedDevice.DataLoggingFilepath == string.Empty)
                                        {
                                            CreateDataLogFile();
                                        }
                                    }
                                }
                            }
                        }
                    }


                }
            });
        }

        /// <summary>
        /// fuunction to create a new directory for datalogging    
        /// </summary>
        public void CreateDataLogFile()
        {
            // The timestamp has one-second resolution. A second call within the same second builds
            // the same name, and File.Create then empties that file.
            var dataTime = DateTime.Now;
            String time = dataTime.ToString("yyyyMMdd-HHmmss");
            string sDataLogFileExtn = "";
            if (SelectedDevice.DataLoggingFileFormat == "CSV File")
            {
                sDataLogFileExtn = ".csv";
            }
            else
            {
                sDataLogFileExtn = ".txt";
            }

            // The folder path still holds its placeholder text, so no folder was chosen.
            // DataLogFolderSelected is set to false, which keeps OnStartDataLogging from starting
            // the timer.
            if (SelectedDevice.DataLoggingFolderpath.Contains("Select a folder to log the file"))
            {
                RadWindow.Alert(new DialogParameters { Content = "Select a folder to log file from the setting Tab", Owner = Application.Current.MainWindow });
                DataLogFolderSelected = false;
                return;
            }

            //This is modified to create the Datalog names based on Operating Mode only.

            String DatalogFoldername = Path.Combine(SelectedDevice.DataLoggingFolderpath, SelectedDevice.Module.OperatingMode.Name);
            if (!(Directory.Exists(DatalogFoldername)))
            {
                Directory.CreateDirectory(DatalogFoldername);
            }

            // The "Log_" prefix and the '-' separators form the layout that
            // InitializeLogDataToFile splits and parses when it appends to the last file.
            SelectedDevice.DataLoggingFilepath = DatalogFoldername + "\\Log_" + SelectedDevice.DeviceInfo.SerialNo + "-CH" + (SelectedDevice.DeviceInfo.ChassisAddress).ToString() + "-" + time + sDataLogFileExtn;
            // The handle returned by File.Create is disposed at once, so that later writes can
            // open the file.
            File.Create(SelectedDevice.DataLoggingFilepath).Dispose();

            DataLogFolderSelected = true;
        }



        /// <summary>
        /// fuunction to log data into file     
        /// </summary>
        private void LogDataToFile()                                 
        {
            // Runs on the UI thread through Dispatcher.Invoke. It writes one sample to the current
            // CSV or text log file.
            Application.Current.Dispatcher.Invoke(() =>
            {

                if (SelectedDevice.IsDataLoggingChecked)
                {
                    if (SelectedDevice.DataLoggingFileFormat == "CSV File")
                    {
                        // When reached from timer_Tick, IsDataLogging is true, so
                        // OnStartDataLogging takes its stop branch. The timer stops and the
                        // logging flags are cleared before this one last write.
                        if (!File.Exists(SelectedDevice.DataLoggingFilepath) || SelectedDevice.DataLoggingFilepath == null)
                        {
                            OnStartDataLogging();
                            WriteDataToCSVFile(SelectedDevice.DataLoggingFilepath);
                        }
                        else
                        {

                            WriteDataToCSVFile(SelectedDevice.DataLoggingFilepath);

                        }
                    }
                    else
                    {
                        // A missing text log is recreated empty and logging goes on.
                        if (!File.Exists(SelectedDevice.DataLoggingFilepath))
                        {
                            File.Create(SelectedDevice.DataLoggingFilepath).Dispose();

                            WriteDataToTextFile(SelectedDevice.DataLoggingFilepath, true);
                        }
                        else
                        {
                            WriteDataToTextFile(SelectedDevice.DataLoggingFilepath, true);
                        }

                    }
                }

            });
        }
        //reset the datalogging file with the new header in .csv format for every new reconnection.
        public bool WriteHeaderDataToCSVFile(string FileName)
        {
            List<string> lstmesdata = new List<string>();
            StringBuilder sb = new StringBuilder();

            StartDataLogging = true;
            if (SelectedDevice.SCPI_ToDataLog.Count == 0 && SelectedDevice.SCPI_ToDataLog.Count == 0)
            {
                DefaultDataTolog();
            }
            Application.Current.Dispatcher.Invoke(() =>
            {
                lstmesdata.Add(string.Format("\"{0}\"", "TimeStamp"));
                int icount = 0;
                foreach (OptionItemDataLog DataToLog in SelectedDevice.SCPI_ToDataLog)
                {
                    if (DataToLog.IsChecked == true && DataToLog.Text.ToLower() != "")
                    {
                        icount = icount + 1;
                        lstmesdata.Add(DataToLog.ParamName);
                        var parameterDataLog = SelectedDevice.LiveSCPICommandsCollection.FirstOrDefault(x => x.CommandName == DataToLog.ParamName);
                        if (parameterDataLog.CommandName == DataToLog.ParamName && parameterDataLog.IsDatalog != DataToLog.IsChecked)
                        {
                            parameterDataLog.IsDatalog = true;
                        }
                    }

                }
                string[] lines = File.ReadAllLines(FileName).ToArray();
                lines.LastOrDefault(x => x.Contains("TimeStamp"));
                // Only when appending to a non-empty file is the last header line checked. With 3
                // checked parameters, 4 fields are expected, so a previous header with 5 fields
                // counts as a mismatch.
                if (lines.Length != 0 && SelectedDevice.DataLoggingFileWritingMode == "Append To Last File")
                {
                    var result = lines.LastOrDefault(x => x.Contains("TimeStamp"));
                    var headerDatas = lines[Array.FindIndex(lines, w => w.Contains(result))].Split(',');

                    if (icount + 1 != headerDatas.Length)
                    {
                        // lstmesdata[0] is the quoted "TimeStamp", and headers written by this
                        // method start with that same field. So for such headers, this check is
                        // true and the dialog is shown whenever the field counts differ.
                        var NotMatching = headerDatas.Any(item => lstmesdata.Contains(item));
                        if (NotMatching == true)
                        {
                            string message = "Selected datalogging parameters doesn't match with the previous\nselection, do you still want to continue appending in the same file\nor proceed with new file.";

                            var rWindow = new DialogParameters
                            {
                                Content = message,
                                OkButtonContent = "New File",
                                CancelButtonContent = "Existing file",
                                Closed = new EventHandler<WindowClosedEventArgs>(OnConfirmationFileWindowClosed),
                                Owner = Application.Current.MainWindow,
                            };

                            // Confirm is modal and returns once the user has chosen, so
                            // OnConfirmationFileWindowClosed sets AppendDataToFile before the
                            // header decision below uses it.
                            RadWindow.Confirm(rWindow);
                        }
                    }
                }
                else
                {
                    // A new or empty file, or "Create New File" mode, always gets the header.
                    AppendDataToFile = true;
                }


                // When the counts match in append mode, AppendDataToFile is not assigned here, so
                // the value left from an earlier call decides whether the header is written again.
                if (AppendDataToFile && StartDataLogging)
                {
                    sb.Clear();
                    for (int x = 0; x < lstmesdata.Count; x++)

                    {
                        sb.Append(lstmesdata[x]);
                        if (x < lstmesdata.Count - 1)
                        {
                            sb.Append(",");
                        }
                    }
                    File.AppendAllText(FileName, sb.ToString() + Environment.NewLine);

                }
            });
            return StartDataLogging;
        }

        /// <summary>
        /// Both flags are shared between WriteHeaderDataToCSVFile and
        /// OnConfirmationFileWindowClosed. The dialog handler sets them, and the header step reads
        /// them.
        /// </summary>
        public bool AppendDataToFile { get; set; }
        public bool StartDataLogging { get; set; }
        /// <summary>
        /// OK ("New File") sets AppendDataToFile to false, so no header is appended. Cancel
        /// ("Existing file") sets it to true, so the header is appended to the same file. Closing
        /// without a choice sets StartDataLogging to false, which makes WriteHeaderDataToCSVFile
        /// return false.
        /// </summary>
        private void OnConfirmationFileWindowClosed(object sender, WindowClosedEventArgs e)
        {
            if (e.DialogResult == true)
            {
                AppendDataToFile = false;
            }
            else if (e.DialogResult == false)
            {
                AppendDataToFile = true;
            }
            else
            {
                StartDataLogging = false;
            }
        }
        #endregion
    }
}
