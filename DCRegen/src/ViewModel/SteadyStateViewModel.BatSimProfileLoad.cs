/*
 * Loads the selected battery-simulator profile on the instrument and then refreshes the view
 * model's copy of it. The command handler sends a save and a load command, reads back the load
 * result and the status, and for demo devices fills the simulated parameters itself, deriving
 * voltage and resistance from InitialSOC. It then reads the cutoff limits and decides whether the
 * profile is clipped against the module's voltage rating. Finally it rebuilds the chart data: a
 * straight or rating-limited curve for the two-point model, or a packed table for other models.
 * Chart collections are cleared and filled through the application dispatcher, and any exception
 * stops the sequence and is logged.
 */
using DCRegen.Models;
using DCRegen.Utility;
using DeviceCommunication;
using DeviceCommunication.Logging;
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using Telerik.Windows.Controls;
using Microsoft.Win32;
using System.Timers;
using DCRegen.Controls;

namespace DCRegen.ViewModel
{
    public partial class SteadyStateViewModel : ViewModelBase
    {
        #region SimState-4 _________________________Profile_______________________
        /// <summary>
        /// Handles the load-profile command for SelectedDevice. Every step reads from or writes to
        /// SelectedDevice.Module.BatterySimDeviceModel and SelectedDevice.DeviceParam, so the
        /// device must be selected and its module populated before this runs. When no profile is
        /// selected, the only thing that happens is an alert.
        /// </summary>
        private void OnLoadBatSimProfileCommand()
        {
            try
            {
                // Without a selected profile nothing is sent to the device. The else branch at the
                // end shows the alert on the UI thread instead.
                if (SelectedDevice.Module.BatterySimDeviceModel.IsProfileSelected)
                {
                    // The save command is written before the load command, and the load command
                    // carries the argument " 1". The reply is read back afterwards, so this order
                    // of writes and read must stay as it is.
                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimProfileSave, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress));
                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatSimLoad, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " 1");
                    // The reply is compared to an expected token on both branches, with both sides
                    // lower-cased. A demo device answers "1" and a real device answers "loaded".
                    // Any other reply sets BatterySimProfileLoaded to false, but the rest of the
                    // method still runs.
                    string Result = ReadValue.ReadString(SelectedDevice, CommandNames.BatSimLoad);
                    if (SelectedDevice.IsDemoDevice)
                        SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileLoaded = Result.ToLowerInvariant() == "1".ToLowerInvariant() ? true : false;
                    else
                        SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileLoaded = Result.ToLowerInvariant() == "loaded".ToLowerInvariant() ? true : false;

                    #region Demo-Code
                    // Demo devices have no instrument to compute state, so the simulation
                    // parameter list is filled here in its place. Each lookup takes element 0 of
                    // the matches. If a parameter name is absent, that indexing throws and the
                    // catch block only logs the message.
                    if (SelectedDevice.IsDemoDevice)
                    {
                        // Seeds the demo status as INITIALIZED and the measured SOC as InitialSOC.
                        // The view model's SOC is also set to InitialSOC, so the display starts at
                        // the initial charge.
                        SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.BatSimStatus.ToString()).ToArray()[0].Value = "INITIALIZED";
                        SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.MeasSOC.ToString()).ToArray()[0].Value = SelectedDevice.Module.BatterySimDeviceModel.InitialSOC.Value.ToString();
                        SelectedDevice.Module.BatterySimDeviceModel.SOC.Value = SelectedDevice.Module.BatterySimDeviceModel.InitialSOC.Value;
                        if (SelectedDevice.Module.BatterySimDeviceModel.BatterySimModel.ModeEnum == BatteryModelEnum.BatteryTwoPoint)
                        {
                            // The two-point pack values are copied into the simulation parameters
                            // as text, using the default ToString formatting of each double.
                            SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.BatSimPackCapacity.ToString()).ToArray()[0].Value = SelectedDevice.Module.BatterySimDeviceModel.PackCapacity.Value.ToString();
                            SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.BatSimPackEmptyVolt.ToString()).ToArray()[0].Value = SelectedDevice.Module.BatterySimDeviceModel.PackEmptyVolt.Value.ToString();
                            SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.BatSimPackFullVolt.ToString()).ToArray()[0].Value = SelectedDevice.Module.BatterySimDeviceModel.PackFullVolt.Value.ToString();
                            SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.BatSimPackESR.ToString()).ToArray()[0].Value = SelectedDevice.Module.BatterySimDeviceModel.PackESR.Value.ToString();
                            // The two-point model has no table, so the demo voltage is a straight
                            // line from PackEmptyVolt at 0 % to PackFullVolt at 100 %. Example:
                            // empty 10, full 20, InitialSOC 25 gives 10 + 10 * 0.25 = 12.5.
                            double v = SelectedDevice.Module.BatterySimDeviceModel.PackEmptyVolt.Value + ((SelectedDevice.Module.BatterySimDeviceModel.PackFullVolt.Value - SelectedDevice.Module.BatterySimDeviceModel.PackEmptyVolt.Value) * (SelectedDevice.Module.BatterySimDeviceModel.InitialSOC.Value / 100d));
                            SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.Voltage.ToString()).ToArray()[0].Value = v.ToString();
                            // In the two-point demo, series resistance is the pack ESR at every
                            // SOC, so no interpolation is done for it.
                            SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.SeriesResistance.ToString()).ToArray()[0].Value = SelectedDevice.Module.BatterySimDeviceModel.PackESR.Value.ToString();
                        }
                        else
                        {
                            // Scans adjacent row pairs of the packed table, so a table with fewer
                            // than two rows is never entered. The table in use is the one present
                            // before this load, because the new table is only assigned near the
                            // end of the method.
                            for (int index = 0; index < SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection.Count() - 1; index++)
                            {
                                // A pair matches when the lower row's SOC is strictly below
                                // InitialSOC and the upper row's SOC is at or above it. That makes
                                // the SOC span inside the branch always positive. InitialSOC equal
                                // to or below the first row, or above the last row, matches no
                                // pair, and the Voltage and SeriesResistance parameters keep their
                                // old values.
                                if ((SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection[index + 1].SOC >= SelectedDevice.Module.BatterySimDeviceModel.InitialSOC.Value) &&
                                    (SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection[index].SOC < SelectedDevice.Module.BatterySimDeviceModel.InitialSOC.Value))
                                {
                                    // Linear interpolation of OCV between the two table rows that
                                    // bracket InitialSOC, written as slope times SOC plus
                                    // intercept. The slope here is the OCV difference divided
                                    // by the SOC span, and the intercept is fitted at the
                                    // upper row. Example: rows (SOC 20, OCV 10) and (SOC 40, OCV
                                    // 12) give SOCS = 2 / 20 = 0.1 and device = 12 - 0.1 * 40 =
                                    // 8, so InitialSOC 30 yields 0.1 * 30 + 8 = 11.
                                    double SOCS = SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection[index + 1].OCV - SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection[index].OCV;

                                    SOCS /= (SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection[index + 1].SOC - SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection[index].SOC);

                                    double device = SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection[index + 1].OCV - (SOCS * SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection[index + 1].SOC);

                                    double SS = (SOCS * SelectedDevice.Module.BatterySimDeviceModel.InitialSOC.Value) + device;
                                    // The interpolated voltage is capped at the module's rated
                                    // voltage. With rating 10 and an interpolated 11, the demo
                                    // voltage written is 10.
                                    if (SS >= SelectedDevice.Module.Rating.Volt)
                                        SS = SelectedDevice.Module.Rating.Volt;

                                    SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.Voltage.ToString()).ToArray()[0].Value = SS.ToString();

                                    // Series resistance is interpolated between the same two rows
                                    // by the same slope-and-intercept method as the voltage.
                                    double ResS = SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection[index + 1].SeriesResistance - SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection[index].SeriesResistance;

                                    ResS /= (SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection[index + 1].SOC - SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection[index].SOC);

                                    double Resdevice = SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection[index + 1].SeriesResistance - (ResS * SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection[index + 1].SOC);

                                    // The resistance is rounded to three decimals and then capped
                                    // at 1. For example, rows (SOC 20, R 0.5) and (SOC 40, R 1.5)
                                    // at InitialSOC 30 give a slope of 0.05 and an intercept of
                                    // -0.5. That yields 1.0, which stays at 1.
                                    double ResSS = Math.Round((ResS * SelectedDevice.Module.BatterySimDeviceModel.InitialSOC.Value) + Resdevice, 3);
                                    if (ResSS >= 1)
                                        ResSS = 1;

                                    SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.SeriesResistance.ToString()).ToArray()[0].Value = ResSS.ToString();
                                }
                            }
                        }
                    }
                    #endregion
                    // Blocks the calling thread for half a second before the profile status is
                    // queried.
                    Thread.Sleep(500);
                    string ProfileInit = ReadValue.ReadString(SelectedDevice, CommandNames.BatSimStatus);
                    // Only the text before the first comma of the status reply is kept as the
                    // profile status. This value is overwritten by the live-update read further
                    // down.
                    SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileStatus = ProfileInit.Split(',')[0];

                    {
                        // Each cutoff is flagged IsJustRead before its Value is assigned, so the
                        // flag is already set when the Value setter runs for a value that came
                        // from the device.
                        Thread.Sleep(100);
                        SelectedDevice.Module.BatterySimDeviceModel.CutoffSOC_High.IsJustRead = true;
                        SelectedDevice.Module.BatterySimDeviceModel.CutoffSOC_High.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimCutoffSOCHigh);

                        SelectedDevice.Module.BatterySimDeviceModel.CutoffSOC_Low.IsJustRead = true;
                        SelectedDevice.Module.BatterySimDeviceModel.CutoffSOC_Low.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimCutoffSOCLow);

                        SelectedDevice.Module.BatterySimDeviceModel.CutoffCapacity_High.IsJustRead = true;
                        SelectedDevice.Module.BatterySimDeviceModel.CutoffCapacity_High.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimCutoffCapacityHigh);

                        SelectedDevice.Module.BatterySimDeviceModel.CutoffCapacity_Low.IsJustRead = true;
                        SelectedDevice.Module.BatterySimDeviceModel.CutoffCapacity_Low.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimCutoffCapacityLow);
                    }

                    #region If-Profile-is-Clipped
                    // The status is read again through the live-update path, which takes
                    // CancelLiveUpdateToken. This full string, not split at commas, becomes the
                    // stored status and drives the clipping test.
                    string ProfileStatus = ReadValue.ReadStringLiveUpdate(SelectedDevice, CommandNames.BatSimStatus, CancelLiveUpdateToken);
                    SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileStatus = ProfileStatus;
                    // The status is upper-cased on both sides, so the match ignores case. Data
                    // also counts as clipped when PackFullVolt is above the rating even without a
                    // clipped status. PackFullVolt here still holds the value from before the
                    // read-back below.
                    if (ProfileStatus.ToUpperInvariant().Contains("CLIPPED - V".ToUpperInvariant()) || ProfileStatus.ToUpperInvariant().Contains("CLIPPED - R".ToUpperInvariant()) || 
                        ProfileStatus.ToUpperInvariant().Contains("CLIPPED - VR".ToUpperInvariant()) || ProfileStatus.ToUpperInvariant().Contains("CLIPPED - RV".ToUpperInvariant()) ||
                        SelectedDevice.Module.BatterySimDeviceModel.PackFullVolt.Value > SelectedDevice.Module.Rating.Volt)
                    {
                        IsDataClipped = true;
                    }
                    else
                        IsDataClipped = false;

                    // The clipped curve is cleared on the UI thread, because the collections are
                    // bound to charts, and then rebuilt below only for the over-rating two-point
                    // cases.
                    Application.Current.Dispatcher.Invoke(() => SelectedDevice.Module.BatterySimDeviceModel.BatSimClippedGraphParamsCollection.Clear());
                    #endregion

                    // For the two-point model the pack values are read back from the device and
                    // rounded: capacity and voltages to two decimals, ESR to three. This
                    // overwrites what the user entered with what the device holds.
                    if (SelectedDevice.Module.BatterySimDeviceModel.BatterySimModel.ModeEnum == BatteryModelEnum.BatteryTwoPoint)
                    {
                        SelectedDevice.Module.BatterySimDeviceModel.PackCapacity.Value = Math.Round(ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimPackCapacity), 2);
                        SelectedDevice.Module.BatterySimDeviceModel.PackEmptyVolt.Value = Math.Round(ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimPackEmptyVolt),2); 
                        SelectedDevice.Module.BatterySimDeviceModel.PackFullVolt.Value = Math.Round(ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimPackFullVolt), 2);
                        SelectedDevice.Module.BatterySimDeviceModel.PackESR.Value = Math.Round(ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimPackESR), 3);

                        // The first branch needs a full voltage above the rating and an empty
                        // voltage below it. An empty voltage exactly equal to the rating matches
                        // neither rated branch and falls to the plain straight line, leaving the
                        // clipped collection empty.
                        if ((SelectedDevice.Module.BatterySimDeviceModel.PackFullVolt.Value > SelectedDevice.Module.Rating.Volt) && (SelectedDevice.Module.BatterySimDeviceModel.PackEmptyVolt.Value < SelectedDevice.Module.Rating.Volt))
                        {
                            // Volts per 1 % SOC along the linear two-point curve. calSOC is the SOC
                            // at which the curve reaches the rating. Example: empty 10, full 30,
                            // rating 20 gives 0.2 V per % and calSOC 50.
                            double diffCaluSOCValue = (SelectedDevice.Module.BatterySimDeviceModel.PackFullVolt.Value - SelectedDevice.Module.BatterySimDeviceModel.PackEmptyVolt.Value) / 100;
                            double calSOC = (SelectedDevice.Module.Rating.Volt - SelectedDevice.Module.BatterySimDeviceModel.PackEmptyVolt.Value) / diffCaluSOCValue;

                            // The plotted curve rises from the empty voltage to the rating at
                            // calSOC and then stays flat at the rating. For example, empty 10,
                            // full 30 and rating 20 give points (SOC 0, 10), (50, 20) and (100,
                            // 20).
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Clear();
                                SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Add(new BatSimGraphParams() { OCV = SelectedDevice.Module.BatterySimDeviceModel.PackEmptyVolt.Value, SOC = 0, SeriesResistance = SelectedDevice.Module.BatterySimDeviceModel.PackESR.Value });
                                SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Add(new BatSimGraphParams() { OCV = SelectedDevice.Module.Rating.Volt, SOC = calSOC, SeriesResistance = SelectedDevice.Module.BatterySimDeviceModel.PackESR.Value });
                                SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Add(new BatSimGraphParams() { OCV = SelectedDevice.Module.Rating.Volt, SOC = 100, SeriesResistance = SelectedDevice.Module.BatterySimDeviceModel.PackESR.Value });
                            });
                            // The clipped overlay marks the part cut off above the rating. With
                            // the same numbers it runs from (SOC 50, 20 V) to (SOC 100, 30 V).
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                SelectedDevice.Module.BatterySimDeviceModel.BatSimClippedGraphParamsCollection.Clear();
                                SelectedDevice.Module.BatterySimDeviceModel.BatSimClippedGraphParamsCollection.Add(new BatSimGraphParams() { OCV = SelectedDevice.Module.Rating.Volt, SOC = calSOC });
                                SelectedDevice.Module.BatterySimDeviceModel.BatSimClippedGraphParamsCollection.Add(new BatSimGraphParams() { OCV = SelectedDevice.Module.BatterySimDeviceModel.PackFullVolt.Value, SOC = 100 });
                            });
                        }
                        else if ((SelectedDevice.Module.BatterySimDeviceModel.PackFullVolt.Value > SelectedDevice.Module.Rating.Volt) && (SelectedDevice.Module.BatterySimDeviceModel.PackEmptyVolt.Value > SelectedDevice.Module.Rating.Volt))
                        {
                            // The whole curve lies above the rating. The straight line from empty
                            // to full is drawn, and the clipped overlay is a flat line at the
                            // rating across 0 to 100 % SOC. For example, empty 25, full 30 and
                            // rating 20 draw (0, 25) to (100, 30), with the overlay at 20.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Clear();
                                SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Add(new BatSimGraphParams() { OCV = SelectedDevice.Module.BatterySimDeviceModel.PackEmptyVolt.Value, SOC = 0, SeriesResistance = SelectedDevice.Module.BatterySimDeviceModel.PackESR.Value });
                                SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Add(new BatSimGraphParams() { OCV = SelectedDevice.Module.BatterySimDeviceModel.PackFullVolt.Value, SOC = 100, SeriesResistance = SelectedDevice.Module.BatterySimDeviceModel.PackESR.Value });
                            });
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                SelectedDevice.Module.BatterySimDeviceModel.BatSimClippedGraphParamsCollection.Clear();
                                SelectedDevice.Module.BatterySimDeviceModel.BatSimClippedGraphParamsCollection.Add(new BatSimGraphParams() { OCV = SelectedDevice.Module.Rating.Volt, SOC = 0 });
                                SelectedDevice.Module.BatterySimDeviceModel.BatSimClippedGraphParamsCollection.Add(new BatSimGraphParams() { OCV = SelectedDevice.Module.Rating.Volt, SOC = 100 });
                            });
                        }
                        else
                        {
                            // Full voltage at or below the rating, or both voltages exactly at it:
                            // only the straight empty-to-full line is drawn.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Clear();
                                SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Add(new BatSimGraphParams() { OCV = SelectedDevice.Module.BatterySimDeviceModel.PackEmptyVolt.Value, SOC = 0, SeriesResistance = SelectedDevice.Module.BatterySimDeviceModel.PackESR.Value });
                                SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Add(new BatSimGraphParams() { OCV = SelectedDevice.Module.BatterySimDeviceModel.PackFullVolt.Value, SOC = 100, SeriesResistance = SelectedDevice.Module.BatterySimDeviceModel.PackESR.Value });
                            });
                        }

                        // An ESR above 1 gets a flat clipped resistance line at 1 across all SOC.
                        // This matches the cap of 1 used for demo resistance. Otherwise any
                        // earlier resistance overlay is cleared.
                        if(SelectedDevice.Module.BatterySimDeviceModel.PackESR.Value> 1)
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                SelectedDevice.Module.BatterySimDeviceModel.BatSimClippedSRGraphParamsCollection.Clear();
                                SelectedDevice.Module.BatterySimDeviceModel.BatSimClippedSRGraphParamsCollection.Add(new BatSimGraphParams() {SeriesResistance=1, SOC = 0 });
                                SelectedDevice.Module.BatterySimDeviceModel.BatSimClippedSRGraphParamsCollection.Add(new BatSimGraphParams() { SeriesResistance = 1, SOC = 100 });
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
                        // Non-two-point models take their chart data from the two helper calls in
                        // this class. Pack capacity is read from the device between them.
                        getProfileGraphDataPoints();

                        SelectedDevice.Module.BatterySimDeviceModel.PackCapacity.Value = Math.Round(ReadValue.ReadDouble(SelectedDevice, CommandNames.BatSimPackCapacity), 2);

                        LoadPackedProfileGraphDataPoints();

                        // The packed table is built from the SOCValue, OCVValue and SeriesResValue
                        // arrays held by this class. The loop length comes from SOCValue, so the
                        // other two arrays must be at least that long.
                        var packedTableData = new ObservableCollectionEx<BatSimGraphParams>();
                        for (int i = 0; i < SOCValue.Length; i++)
                        {
                            // Dispatcher.Invoke runs synchronously, so the lambda reads the loop
                            // variable i before the loop increments it.
                            Application.Current.Dispatcher.Invoke(() => packedTableData.Add(new BatSimGraphParams() { OCV = OCVValue[i], SOC = SOCValue[i], SeriesResistance = SeriesResValue[i] }));
                        }
                        // The filled collection replaces the packed table as a whole. The demo
                        // interpolation in a later load reads it from here.
                        SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection = packedTableData;
                    }
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        RadWindow.Alert(new DialogParameters()
                        {
                            Content = "Battery profile not Selected." + "!" + Environment.NewLine + "Select a Battery and load",
                            Owner = Application.Current.MainWindow
                        });
                    });
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged. Device writes and property updates made
                // before the failure are not undone.
                Logger.Log(Logger.LogSeverity.Error, ex.Message);
            }
        }
        #endregion
    }
}
