/*
 * Drives the battery-simulator part of the steady-state view: it reads a loaded pack from the
 * device and turns it into chart and table collections, and it starts, resumes, pauses and stops a
 * profile run. Run, pause and stop each send a state word to the device. On demo devices they also
 * patch the matching simulation parameters. Each then reads the status back and keeps its first
 * comma-separated field as BatterySimProfileStatus. RunText links these steps: pause sets it to
 * Resume and stop sets it back to Run, and the run path uses it to choose a new or appended log
 * file and, with logging off, whether to ask before starting. A device view can also be shown in
 * one separate window, tracked by DeviceViewdialog and the device's DevicePopUp flag.
 */
using CommunityToolkit.Mvvm.Messaging;
using DeviceCommunication;
using DeviceCommunication.Logging;
using DCRegen.Models;
using System;
using System.IO;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using DCRegen.Utility;
using DCRegen.Controls;

namespace DCRegen.ViewModel
{
    public partial class SteadyStateViewModel : ViewModelBase
    {
        #region Methods
        /// <summary>
        /// Rebuilds the pack view after a load. For the two-point model it reads four pack values
        /// and draws a straight OCV line from empty to full voltage, adding a clipped overlay where
        /// that line meets the module's voltage rating. For any other model it fills the profile
        /// arrays and copies them into a fresh table collection. Any exception, including a failed
        /// read, is only logged at Info level and leaves the collections partly updated.
        /// </summary>
        private void BatSimLoadedPackData()
        {
            try
            {
                // Collection changes run through the dispatcher because these collections back UI
                // charts. Clearing first means the third two-point case, which adds no overlay,
                // ends with an empty clipped series.
                Application.Current.Dispatcher.Invoke(() => {
                    SelectedDevice.Module.BatterySimDeviceModel.BatSimClippedGraphParamsCollection.Clear();
                });

                if (SelectedDevice.Module.BatterySimDeviceModel.BatterySimModel.ModeEnum == BatteryModelEnum.BatteryTwoPoint)
                {
                    // Capacity and voltages are rounded to 2 places and ESR to 3 before they are
                    // stored and plotted.
                    SelectedDevice.Module.BatterySimDeviceModel.PackCapacity.Value = Math.Round(ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimPackCapacity), 2);
                    SelectedDevice.Module.BatterySimDeviceModel.PackEmptyVolt.Value = Math.Round(ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimPackEmptyVolt), 2);
                    SelectedDevice.Module.BatterySimDeviceModel.PackFullVolt.Value = Math.Round(ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimPackFullVolt), 2);
                    SelectedDevice.Module.BatterySimDeviceModel.PackESR.Value = Math.Round(ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimPackESR), 3);

                    //Graph Plot
                    if (SelectedDevice.Module.BatterySimDeviceModel.PackFullVolt.Value > SelectedDevice.Module.Rating.Volt && SelectedDevice.Module.BatterySimDeviceModel.PackEmptyVolt.Value < SelectedDevice.Module.Rating.Volt)
                    {
                        // Here the rating lies strictly between empty and full voltage, so
                        // increment is one percent of the span and calSOC is the SOC at which the
                        // line reaches the rating. Example: empty 40 V, full 60 V and rating 50 V
                        // give increment 0.2 and calSOC (50 - 40) / 0.2 = 50.
                        double increment = (SelectedDevice.Module.BatterySimDeviceModel.PackFullVolt.Value - SelectedDevice.Module.BatterySimDeviceModel.PackEmptyVolt.Value) / 100.0; // 1% 
                        double calSOC = (SelectedDevice.Module.Rating.Volt - SelectedDevice.Module.BatterySimDeviceModel.PackEmptyVolt.Value) / increment;

                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Clear();
                            // The main series rises from empty voltage at 0 % to the rating at
                            // calSOC, then stays flat at the rating up to 100 %, so it shows the
                            // output capped at the rating.
                            SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Add(new BatSimGraphParams { OCV = SelectedDevice.Module.BatterySimDeviceModel.PackEmptyVolt.Value, SOC = 0, SeriesResistance = SelectedDevice.Module.BatterySimDeviceModel.PackESR.Value });
                            SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Add(new BatSimGraphParams { OCV = SelectedDevice.Module.Rating.Volt, SOC = calSOC, SeriesResistance = SelectedDevice.Module.BatterySimDeviceModel.PackESR.Value });
                            SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Add(new BatSimGraphParams { OCV = SelectedDevice.Module.Rating.Volt, SOC = 100, SeriesResistance = SelectedDevice.Module.BatterySimDeviceModel.PackESR.Value });
                        });

                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            SelectedDevice.Module.BatterySimDeviceModel.BatSimClippedGraphParamsCollection.Clear();
                            // The clipped overlay holds the part of the line above the rating,
                            // from the rating at calSOC to full voltage at 100 %.
                            SelectedDevice.Module.BatterySimDeviceModel.BatSimClippedGraphParamsCollection.Add(new BatSimGraphParams { OCV = SelectedDevice.Module.Rating.Volt, SOC = calSOC });
                            SelectedDevice.Module.BatterySimDeviceModel.BatSimClippedGraphParamsCollection.Add(new BatSimGraphParams { OCV = SelectedDevice.Module.BatterySimDeviceModel.PackFullVolt.Value, SOC = 100 });
                        });
                    }
                    else if (SelectedDevice.Module.BatterySimDeviceModel.PackFullVolt.Value > SelectedDevice.Module.Rating.Volt && SelectedDevice.Module.BatterySimDeviceModel.PackEmptyVolt.Value > SelectedDevice.Module.Rating.Volt)
                    {
                        // Both pack voltages are above the rating here, so the whole line lies
                        // above it and the overlay is a flat line at the rating from 0 to 100 %.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Clear(); 
                            SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Add(new BatSimGraphParams { OCV = SelectedDevice.Module.BatterySimDeviceModel.PackEmptyVolt.Value, SOC = 0, SeriesResistance = SelectedDevice.Module.BatterySimDeviceModel.PackESR.Value });
                            SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Add(new BatSimGraphParams { OCV = SelectedDevice.Module.BatterySimDeviceModel.PackFullVolt.Value, SOC = 100, SeriesResistance = SelectedDevice.Module.BatterySimDeviceModel.PackESR.Value });
                        });

                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            SelectedDevice.Module.BatterySimDeviceModel.BatSimClippedGraphParamsCollection.Clear();
                            SelectedDevice.Module.BatterySimDeviceModel.BatSimClippedGraphParamsCollection.Add(new BatSimGraphParams { OCV = SelectedDevice.Module.Rating.Volt, SOC = 0 });
                            SelectedDevice.Module.BatterySimDeviceModel.BatSimClippedGraphParamsCollection.Add(new BatSimGraphParams { OCV = SelectedDevice.Module.Rating.Volt, SOC = 100 });
                        });
                    }
                    else
                    {
                        // Reached when full voltage is at or below the rating, or empty voltage
                        // equals it. The line is drawn unchanged and the clipped series stays
                        // empty from the clear at the top.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Clear();
                            SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Add(new BatSimGraphParams { OCV = SelectedDevice.Module.BatterySimDeviceModel.PackEmptyVolt.Value, SOC = 0, SeriesResistance = SelectedDevice.Module.BatterySimDeviceModel.PackESR.Value });
                            SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Add(new BatSimGraphParams { OCV = SelectedDevice.Module.BatterySimDeviceModel.PackFullVolt.Value, SOC = 100, SeriesResistance = SelectedDevice.Module.BatterySimDeviceModel.PackESR.Value });
                        });
                    }
                    //SR Graph
                    if (SelectedDevice.Module.BatterySimDeviceModel.PackESR.Value > 1)
                    {
                        // An ESR above 1 gets a flat reference line at 1 across the whole SOC
                        // range; at 1 or below, the SR overlay is emptied.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            SelectedDevice.Module.BatterySimDeviceModel.BatSimClippedSRGraphParamsCollection.Clear();
                            SelectedDevice.Module.BatterySimDeviceModel.BatSimClippedSRGraphParamsCollection.Add(new BatSimGraphParams { SeriesResistance = 1, SOC = 0 });
                            SelectedDevice.Module.BatterySimDeviceModel.BatSimClippedSRGraphParamsCollection.Add(new BatSimGraphParams { SeriesResistance = 1, SOC = 100 });
                        });
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            SelectedDevice.Module.BatterySimDeviceModel.BatSimClippedSRGraphParamsCollection.Clear();
                        });
                    }
                }
                else
                {
                    // Demo devices skip LoadPackedProfileGraphDataPoints. The loop below reads
                    // SOCValue, OCVValue and SeriesResValue by the same index, so OCVValue and
                    // SeriesResValue must be at least as long as SOCValue.
                    getProfileGraphDataPoints();
                    SelectedDevice.Module.BatterySimDeviceModel.PackCapacity.Value = Math.Round(ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimPackCapacity), 2);

                    if (SelectedDevice.IsDemoDevice == false)
                    {
                        LoadPackedProfileGraphDataPoints();
                    }

                    ObservableCollectionEx<BatSimGraphParams> packedTableData = new ObservableCollectionEx<BatSimGraphParams>();
                    for (int i = 0; i < SOCValue.Length; i++)
                    {
                        // Dispatcher.Invoke waits for the lambda to finish, so each call reads i
                        // before the loop advances it.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            packedTableData.Add(new BatSimGraphParams { OCV = OCVValue[i], SOC = SOCValue[i], SeriesResistance = SeriesResValue[i] });
                        });
                    }

                    // The filled collection is assigned in one step, so the bound table is
                    // replaced rather than edited row by row.
                    Application.Current.Dispatcher.Invoke(() => {
                        SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection = packedTableData;
                    });
                }
            }
            catch (Exception e)
            {

                Logger.Log(Logger.LogSeverity.Info, e.Message);
            }
        }

        /// <summary>
        /// Starts or resumes the loaded profile. Nothing is sent unless a profile is both selected
        /// and loaded, and each missing step shows its own alert. With logging enabled, the run
        /// starts only if InitializeLogDataToFile leaves DataLogFolderSelected true; otherwise the
        /// command does nothing more. With logging disabled, a fresh run asks the user first, and a
        /// run labelled otherwise goes ahead without logging.
        /// </summary>
        private void OnRunProfileCommand()
        {
            try
            {
                if (SelectedDevice.Module.BatterySimDeviceModel.IsProfileSelected)
                {
                    if (SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileLoaded)
                    {
                        // Pause sets RunText to Resume and stop sets it to Run, so a resumed run
                        // appends to the current log file and a fresh run creates a new one.
                        if (RunText == "Run")
                            SelectedDevice.DataLoggingFileWritingMode = "Create New File";

                        else
                            SelectedDevice.DataLoggingFileWritingMode = "AppendText";

                        if (SelectedDevice.IsDataLoggingChecked)
                        {
                            int timerTimeCheck = 0;

                            InitializeLogDataToFile();

                            if (DataLogFolderSelected)
                            {
                                // The product is assigned to the System.Timers.Timer Interval,
                                // which is in milliseconds, so the user's interval is scaled by
                                // TIMER_INTERVAL.
                                timerTimeCheck = SelectedDevice.DataLoggingTimeInterval * TIMER_INTERVAL;

                                // Only a new CSV file gets a header row, so an appended log
                                // continues the rows already written.
                                if (SelectedDevice.DataLoggingFileFormat == "CSV File" && SelectedDevice.DataLoggingFileWritingMode == "Create New File")
                                {
                                    WriteHeaderDataToCSVFile(SelectedDevice.DataLoggingFilepath);
                                }

                                dataLogTimer.Interval = timerTimeCheck;

                                dataLogTimer.Start();

                                // Before the device is told to run, logging is marked active,
                                // further logging changes are blocked and the stop button is
                                // enabled.
                                SelectedDevice.IsDataLogging = true;
                                SelectedDevice.CanDataLog = false;
                                SelectedDevice.Module.BatterySimDeviceModel.IsProfileRunning = true;
                                SelectedDevice.Module.BatterySimDeviceModel.CanStopProfile = true;

                                // A paused profile is resumed rather than restarted. The
                                // comparison uses the status text read back after the last
                                // command.
                                if (SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileStatus.ToUpper() == "PAUSED")
                                {
                                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimState, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " RESUME");
                                }
                                else
                                {
                                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimState, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " RUN");
                                    // Demo devices also switch the output on, and stop switches it
                                    // off again.
                                    if (SelectedDevice.IsDemoDevice)
                                    {
                                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.OutputState, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " ON");
                                    }
                                }

                                if (SelectedDevice.IsDemoDevice)
                                {
                                    // Demo runs restart the simulated elapsed time from 0 and seed
                                    // the simulated status, SOC and elapsed time. Each value goes
                                    // into the first parameter matching its name.
                                    DemoElapsedTime = 0;

                                    SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.BatSimStatus.ToString()).ToArray()[0].Value = "RUNNING,Not Clipped";
                                    SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.MeasSOC.ToString()).ToArray()[0].Value = SelectedDevice.Module.BatterySimDeviceModel.InitialSOC.Value.ToString();
                                    SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.BatSimTimeElapsed.ToString()).ToArray()[0].Value = DemoElapsedTime.ToString();

                                    // The starting charge is InitialSOC percent of Capacity; for
                                    // example, 20 at 75 % gives DemoCapacity 15.
                                    DemoCapacity = SelectedDevice.Module.BatterySimDeviceModel.Capacity.Value * (SelectedDevice.Module.BatterySimDeviceModel.InitialSOC.Value / 100.0);

                                    if (SelectedDevice.Module.BatterySimDeviceModel.BatterySimModel.ModeEnum == BatteryModelEnum.BatteryTwoPoint)
                                    {
                                        // The two-point model uses the full-to-empty voltage span.
                                        // The table model uses 0.
                                        deltaVoltage = SelectedDevice.Module.BatterySimDeviceModel.PackFullVolt.Value - SelectedDevice.Module.BatterySimDeviceModel.PackEmptyVolt.Value;
                                    }
                                    else
                                    {
                                        deltaVoltage = 0;
                                    }
                                }
                                // Only the first comma-separated field of the status is kept, so
                                // RUNNING,Not Clipped is stored as RUNNING. A later run compares
                                // this value against PAUSED.
                                var responseString = ReadValue.ReadString(SelectedDevice, CommandNames.BatSimStatus);
                                SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileStatus = responseString.Split(',')[0];
                            }
                        }
                        else
                        {
                            // With logging off, the running flags are cleared first so no run is
                            // shown while the prompt is pending. The Closed handler sets them
                            // again if the run goes ahead.
                            SelectedDevice.Module.BatterySimDeviceModel.IsProfileRunning = false;
                            SelectedDevice.Module.BatterySimDeviceModel.CanStopProfile = false;
                            if (RunText == "Run")
                            {
                                DialogParameters param = new DialogParameters
                                {
                                    Content = "DataLogging is disabled. Do you want to enable?",
                                    OkButtonContent = "Enable Data Logging" + Environment.NewLine + "     And Continue",
                                    CancelButtonContent = "Continue Without Logging",
                                    Closed = OnConfirmationRunProfileWindowClosed,
                                    Owner = Application.Current.MainWindow
                                };
                                // The user's choice is handled in
                                // OnConfirmationRunProfileWindowClosed, which starts the run with
                                // or without logging.
                                RadWindow.Confirm(param);
                            }
                            else
                            {
                                // A run that is not labelled Run goes ahead at once, without
                                // logging and without a prompt, resuming when the stored status is
                                // PAUSED.
                                SelectedDevice.Module.BatterySimDeviceModel.IsProfileRunning = true;
                                SelectedDevice.Module.BatterySimDeviceModel.CanStopProfile = true;

                                if (SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileStatus.ToUpper() == "PAUSED")
                                {
                                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimState, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " RESUME");
                                }
                                else
                                {
                                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimState, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " RUN");
                                    if (SelectedDevice.IsDemoDevice)
                                    {
                                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.OutputState, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " ON");
                                    }
                                }

                                if (SelectedDevice.IsDemoDevice)
                                {
                                    SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.BatSimStatus.ToString()).ToArray()[0].Value = "RUNNING,Not Clipped";
                                }

                                var responseString = ReadValue.ReadString(SelectedDevice, CommandNames.BatSimStatus);
                                SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileStatus = responseString.Split(',')[0];
                            }
                        }

                        // These two lines run on every loaded-profile path, including when only
                        // the prompt was shown or no log folder was chosen. _lastDate takes the
                        // current time.
                        IsDataLogging = SelectedDevice.IsDataLogging;
                        _lastDate = DateTime.Now;
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            RadWindow.Alert(new DialogParameters
                            {
                                Content = "Battery profile not Loaded.!" + Environment.NewLine + "Load the Battery and Run the Profile",
                                Owner = Application.Current.MainWindow
                            });
                        });
                    }
                }
                else
                {
                    RadWindow.Alert(new DialogParameters
                    {
                        Content = "Select a profile to Run the Simulation?",
                        Owner = Application.Current.MainWindow
                    });
                }
            }
            catch (Exception e)
            {
                // Any failure, such as a write, a read, or a demo parameter name with no match
                // (indexing an empty array throws), is logged at Info level. The remaining steps
                // are skipped, so flags already set in this attempt stay as they are.
                Logger.Log(Logger.LogSeverity.Info, e.Message);

            }
        }

        /// <summary>
        /// Finishes a fresh run after the logging prompt. Yes enables logging and follows the same
        /// logging start as OnRunProfileCommand, but only when a log folder is chosen. No stops the
        /// log timer and starts without logging. Any other result, such as a null DialogResult,
        /// leaves the run flags cleared and sends nothing. The Yes branch sends RUN without
        /// checking for a paused status and sets no demo time or capacity values.
        /// </summary>
        private void OnConfirmationRunProfileWindowClosed(object sender, WindowClosedEventArgs e)
        {
            if (e.DialogResult == true)
            {
                // Setting the logging option here means later runs take the logging path without
                // asking.
                SelectedDevice.IsDataLoggingChecked = true;

                int timerTimeCheck = 0;

                InitializeLogDataToFile();

                if (DataLogFolderSelected)
                {
                    timerTimeCheck = SelectedDevice.DataLoggingTimeInterval * TIMER_INTERVAL;

                    // OnRunProfileCommand set the writing mode before the prompt, and the prompt
                    // only appears when RunText is Run, so the mode here is Create New File.
                    if (SelectedDevice.DataLoggingFileFormat == "CSV File" && SelectedDevice.DataLoggingFileWritingMode == "Create New File")
                    {
                        WriteHeaderDataToCSVFile(SelectedDevice.DataLoggingFilepath);
                    }

                    dataLogTimer.Interval = timerTimeCheck;

                    dataLogTimer.Start();

                    SelectedDevice.IsDataLogging = true;
                    SelectedDevice.CanDataLog = false;
                    SelectedDevice.Module.BatterySimDeviceModel.IsProfileRunning = true;
                    SelectedDevice.Module.BatterySimDeviceModel.CanStopProfile = true;

                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimState, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " RUN");
                    if (SelectedDevice.IsDemoDevice)
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.OutputState, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " ON");
                    }

                    if (SelectedDevice.IsDemoDevice)
                    {
                        SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.BatSimStatus.ToString()).ToArray()[0].Value = "RUNNING,Not Clipped";
                    }

                    var responseString = ReadValue.ReadString(SelectedDevice, CommandNames.BatSimStatus);
                    SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileStatus = responseString.Split(',')[0];
                }
            }
            else if (e.DialogResult == false)
            {
                // Declining logging re-enables the logging controls and stops the log timer before
                // the run starts.
                SelectedDevice.CanDataLog = true;
                dataLogTimer.Stop();

                SelectedDevice.IsDataLogging = false;
                SelectedDevice.Module.BatterySimDeviceModel.IsProfileRunning = true;
                SelectedDevice.Module.BatterySimDeviceModel.CanStopProfile = true;

                // As on the direct path, a PAUSED status sends RESUME and anything else sends RUN.
                if (SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileStatus.ToUpper() == "PAUSED")
                {
                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimState, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " RESUME");
                }
                else
                {
                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimState, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " RUN");
                    if (SelectedDevice.IsDemoDevice)
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.OutputState, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " ON");
                    }
                }

                if (SelectedDevice.IsDemoDevice)
                {

                    SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.BatSimStatus.ToString()).ToArray()[0].Value = "RUNNING,Not Clipped";
                }

                var responseString = ReadValue.ReadString(SelectedDevice, CommandNames.BatSimStatus);
                SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileStatus = responseString.Split(',')[0];
            }
        }

        /// <summary>
        /// Stops the run in this order: clear the flags, send STOP, read the status back, reset
        /// RunText to Run so the next start creates a new log file, then stop logging. Unlike
        /// pause, this also clears CanStopProfile.
        /// </summary>
        private void OnStopProfileCommand()
        {
            SelectedDevice.Module.BatterySimDeviceModel.IsProfileRunning = false;
            SelectedDevice.Module.BatterySimDeviceModel.CanStopProfile = false;

            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimState, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " STOP");
            if (SelectedDevice.IsDemoDevice)
            {
                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.OutputState, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " OFF");
            }

            if (SelectedDevice.IsDemoDevice)
            {
                // Demo devices report ABORTED, and their simulated energy is reset to 0.
                SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.BatSimStatus.ToString()).ToArray()[0].Value = "ABORTED";
                DemoEnergy = 0;
            }

            var responseString = ReadValue.ReadString(SelectedDevice, CommandNames.BatSimStatus);
            SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileStatus = responseString.Split(',')[0];

            RunText = "Run";
            SelectedDevice.CanDataLog = true;
            dataLogTimer.Stop();

            SelectedDevice.IsDataLogging = false;
            IsDataLogging = SelectedDevice.IsDataLogging;
        }

        /// <summary>
        /// Pauses without ending the run. IsProfileRunning is cleared, but CanStopProfile stays
        /// true so a paused profile can still be stopped. The log timer is not stopped here.
        /// </summary>
        private void OnPauseProfileCommand()
        {
            SelectedDevice.Module.BatterySimDeviceModel.IsProfileRunning = false;
            SelectedDevice.Module.BatterySimDeviceModel.CanStopProfile = true;

            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimState, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " PAUSE");

            if (SelectedDevice.IsDemoDevice)
            {
                SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.BatSimStatus.ToString()).ToArray()[0].Value = "PAUSED";
            }

            var responseString = ReadValue.ReadString(SelectedDevice, CommandNames.BatSimStatus);
            SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileStatus = responseString.Split(',')[0];

            // With RunText at Resume, the next run command sends RESUME when the stored status is
            // PAUSED, and the log is appended to.
            RunText = "Resume";
        }

        #endregion

        #region device pop-up
        private Views.ContentControl Dialog { get; set; }

        /// <summary>
        /// Opens the device view in its own window once; while DeviceViewdialog is set, repeated
        /// commands do nothing.
        /// </summary>
        private void OnSelectedDeviceCommand()
        {
            if (DeviceViewdialog == null)
            {
                //for Device pop status in mainview page
                // Set first: the main window lets go of the view before this window takes it.
                SelectedDevice.DevicePopUp = true;
                DeviceViewdialog = new Views.ContentControl(userControl);
                // Closed is hooked so Dialog_Closed can clear the reference and the pop-up flag.
                DeviceViewdialog.Closed += Dialog_Closed;
                DeviceViewdialog.MaxWidth = 1350;
                DeviceViewdialog.MaxHeight = 900;
                DeviceViewdialog.MinHeight = 600;
                DeviceViewdialog.MinWidth = 1080;

                // For example, device 3 in an operating mode named X gives the title Device 3 :: X
                // Settings.
                DeviceViewdialog.Title = "Device " + SelectedDevice.DeviceNo.ToString() + " :: " + SelectedDevice.Module.OperatingMode.Name + " Settings";
                DeviceViewdialog.Show();
            }
        }

        private void Dialog_Closed(object sender, EventArgs e)
        {
            // Cleared on every close, whether the user closed the window or ClearOpenedWindows
            // did, so the next command creates a new window and the main window hosts the
            // device view again.
            DeviceViewdialog = null;
            SelectedDevice.DevicePopUp = false;
        }
        /// <summary>
        /// Closing an open window raises Closed, so Dialog_Closed clears DeviceViewdialog and
        /// DevicePopUp. The flag is also cleared here, so it ends false even when no window was
        /// open.
        /// </summary>
        private void ClearOpenedWindows(CloseAllDialogs item)
        {
            if (DeviceViewdialog != null)
                DeviceViewdialog.Close();

            //for Device pop status in mainview page
            SelectedDevice.DevicePopUp = false;

        }
        #endregion
    }
}
