/*
 * Polls a battery-simulator device once per call and copies its live state into the selected
 * device's battery-sim model and this view model's display properties. Values that change quickly
 * are read on every pass: SOC, capacity, energy, elapsed time, voltage, series resistance and
 * status. Regulation mode, profile type, profile name and the full parameter set are read only
 * when updateStatusStopWatch has reached five seconds or the device's status interval is at least
 * five. For a demo device, a running profile moves forward one simulated second per pass, and the
 * computed values are written into the device's SimulationParameter entries under the same command
 * names the reads use. The comma-separated status reply then sets the run, stop and pause flags,
 * the status text and the charging or discharging state, and any exception ends the pass and is
 * logged.
 */
using CommunityToolkit.Mvvm.Messaging;
using DCRegen.Controls;
using DCRegen.Models;
using DeviceCommunication.Logging;
using Microsoft.Win32;
using System;
using System.Buffers.Text;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Documents;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Telerik.Windows.Controls.ChartView;
using Telerik.Windows.Diagrams.Core;

namespace DCRegen.ViewModel
{
    public partial class SteadyStateViewModel : Telerik.Windows.Controls.ViewModelBase
    {
        /// <summary>
        /// Runs one status pass for SelectedDevice. All device reads go through ReadValue with
        /// CancelLiveUpdateToken. Every field this pass writes stays as written until a later pass
        /// overwrites it, including when an exception stops the pass partway.
        /// </summary>
        private void BatSimUpdateStatus()
        {
            try
            {
                // In any operating mode other than BATSIM, the method does nothing and leaves
                // every battery-sim field as it was.
                if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.BATSIM)
                {
                    // Read all the operating parameters from the selected device
                    double soc = Convert.ToDouble(SelectedDevice.DeviceInfo.CommunicationController);
                    // SOC is kept to two decimals. Later steps in this pass clamp it to 100, and
                    // in demo mode overwrite it with a computed value.
                    SelectedDevice.Module.BatterySimDeviceModel.SOC.Value = Math.Round(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.MeasSOC, CancelLiveUpdateToken), 2);
                    // The measured capacity is rounded to three decimals and kept apart from
                    // Capacity.Value, which holds the configured capacity read further down.
                    SelectedDevice.Module.BatterySimDeviceModel.Capacity.Measurement = Math.Round(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.MeasCapacity, CancelLiveUpdateToken), 3);
                    // Demo and real devices return energy on different scales. A demo device's
                    // reading is stored as it is, after rounding.
                    if (SelectedDevice.IsDemoDevice)
                    {
                        SelectedDevice.Module.BatterySimDeviceModel.Energy.Measurement = Math.Round(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.MeasEnergy, CancelLiveUpdateToken), 3);
                    }
                    else
                    {
                        // For a real device, the energy reading is divided by ReferenceIrradiance
                        // before it is rounded to three decimals.
                        SelectedDevice.Module.BatterySimDeviceModel.Energy.Measurement = Math.Round(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.MeasEnergy, CancelLiveUpdateToken) / ReferenceIrradiance, 3);
                    }

                    // Elapsed time comes back in seconds and is rounded to two decimals before it
                    // is turned into a TimeSpan.
                    SelectedDevice.Module.BatterySimDeviceModel.ElapsedTime.Value = Math.Round(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.BatSimTimeElapsed, CancelLiveUpdateToken), 2);
                    // Turns the rounded seconds into a TimeSpan for display. For example, 125.5
                    // gives 00:02:05.5.
                    SelectedDevice.Module.BatterySimDeviceModel.ElapsedRunningTime = TimeSpan.FromSeconds(SelectedDevice.Module.BatterySimDeviceModel.ElapsedTime.Value);

                    // The slower reads run only in this block. If StatusUpdateTimeInterval is 5 or
                    // more, every call runs it, whatever the stopwatch shows. Otherwise a call
                    // runs it only after at least five seconds have passed since the last Restart
                    // below.
                    if (updateStatusStopWatch.Elapsed.TotalSeconds >= 5 || SelectedDevice.StatusUpdateTimeInterval >= 5)
                    {
                        // Get Regulation Mode
                        string RegModeResponse = ReadValue.ReadStringLiveUpdate(SelectedDevice, CommandNames.OutputProtectionMode, CancelLiveUpdateToken);

                        // A null reply skips this step. The names are compared without regard to
                        // case, so a reply of "cc" does not replace a mode named "CC".
                        if (RegModeResponse != null && SelectedDevice.Module.RegMode.Name.ToUpper() != RegModeResponse.ToUpper())
                        {
                            // Each mode is flagged IsJustRead before RegMode changes and cleared
                            // right after, so the flag is true only while the value read from the
                            // device is being assigned.
                            SelectedDevice.Module.RegModes.ForEach(x => { x.IsJustRead = true; });

                            // Picks the first mode whose name matches the reply, ignoring case. If
                            // none matches, RegMode becomes null.
                            SelectedDevice.Module.RegMode = SelectedDevice.Module.RegModes.FirstOrDefault(x => x.Name.ToString().ToLowerInvariant() == RegModeResponse.ToLowerInvariant());

                            // Clearing the flags ends the read-assignment window opened two steps
                            // earlier.
                            SelectedDevice.Module.RegModes.ForEach(x => { x.IsJustRead = false; });
                        }

                        // Only a demo device copies the mode just read into DeviceRegMode.
                        if (SelectedDevice.IsDemoDevice)
                        {
                            SelectedDevice.Module.DeviceRegMode = SelectedDevice.Module.RegMode;
                        }

                        // Reads the battery model type the device is using.
                        string batModel = ReadValue.ReadStringLiveUpdate(SelectedDevice, CommandNames.BatSimProfileType, CancelLiveUpdateToken);
                        // Matching here is by substring, ignoring case: the first model whose name
                        // contains the reply is taken. A null reply throws, and the outer catch
                        // logs it.
                        BatterySimProfileModel batSimModel = SelectedDevice.Module.BatterySimDeviceModel.BatterySimModels.FirstOrDefault(x => x.Name.ToLowerInvariant().Contains(batModel.ToLowerInvariant()));
                        // When no model name contains the reply, the selected model stays as it
                        // was.
                        if (batSimModel != null)
                        {                            
                            // A demo device never takes its battery model from the device here.
                            // Only real devices do.
                            if (!SelectedDevice.IsDemoDevice)
                            {
                                // When nothing is selected yet, the model read from the device is
                                // taken.
                                if (SelectedDevice.Module.BatterySimDeviceModel.BatterySimModel == null)
                                {
                                    SelectedDevice.Module.BatterySimDeviceModel.BatterySimModel = batSimModel;
                                }
                                // Taken together with the null case above, the selected model
                                // always ends up as the model read from the device when they
                                // differ.
                                if (SelectedDevice.Module.BatterySimDeviceModel.BatterySimModel != null &&
                                    batSimModel != SelectedDevice.Module.BatterySimDeviceModel.BatterySimModel)
                                {
                                    SelectedDevice.Module.BatterySimDeviceModel.BatterySimModel = batSimModel;
                                }
                            }
                        }

                        // Reads the name of the profile selected on the device.
                        var currModel = ReadValue.ReadStringLiveUpdate(SelectedDevice, CommandNames.BatSimProfileSelect, CancelLiveUpdateToken);
                        // Unlike the model lookup above, this needs an exact catalogue entry,
                        // ignoring case. A partial name finds nothing.
                        string batSimCatalogueCurrModel = SelectedDevice.Module.BatterySimDeviceModel.BatterySimCatalogue.FirstOrDefault(x => x.ToLowerInvariant() == currModel.ToLowerInvariant());
                        // If the reply names no catalogue entry, SelectedProfile.Name is left as
                        // it was.
                        if (batSimCatalogueCurrModel != null)
                        {                            
                            // As with the model, only real devices copy the profile name from the
                            // device.
                            if (!SelectedDevice.IsDemoDevice)
                            {
                                // An empty name is filled from the catalogue entry, so the
                                // catalogue's spelling and case are used rather than the reply's.
                                if (SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.Name == null)
                                {
                                    SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.Name = batSimCatalogueCurrModel;
                                }
                                // A name that differs from the catalogue entry, ignoring case, is
                                // replaced. A name that differs only in case is kept.
                                if (SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.Name != null &&
                                    batSimCatalogueCurrModel.ToLowerInvariant() != SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.Name.ToLowerInvariant())
                                {
                                    SelectedDevice.Module.BatterySimDeviceModel.SelectedProfile.Name = batSimCatalogueCurrModel;
                                }
                            }
                        }

                        // The parameter set and the load state are read only while a profile is
                        // selected.
                        if (SelectedDevice.Module.BatterySimDeviceModel.IsProfileSelected)
                        {
                            // Read all Battery Sim parameters
                            if (SelectedDevice.Module.BatterySimDeviceModel.BatterySimModel.ModeEnum == BatteryModelEnum.AhTruncLinear)
                            {
                                // Each parameter is flagged IsJustRead before its value is stored.
                                // This method sets the flag but never clears it.
                                SelectedDevice.Module.BatterySimDeviceModel.FullVoltage.IsJustRead = true;
                                // Full voltage, empty voltage and series resistance are read only
                                // for the AhTruncLinear model. For any other model they keep
                                // whatever values they held before.
                                SelectedDevice.Module.BatterySimDeviceModel.FullVoltage.Value = ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.BatSimFullVoltage, CancelLiveUpdateToken);
                                SelectedDevice.Module.BatterySimDeviceModel.EmptyVoltage.IsJustRead = true;
                                SelectedDevice.Module.BatterySimDeviceModel.EmptyVoltage.Value = ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.BatSimEmptyVoltage, CancelLiveUpdateToken);
                                SelectedDevice.Module.BatterySimDeviceModel.SeriesResistence.IsJustRead = true;
                                SelectedDevice.Module.BatterySimDeviceModel.SeriesResistence.Value = ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.BatSimSeriesResistance, CancelLiveUpdateToken);
                            }
                            // The parameters from here to the cutoff limits are read for every
                            // battery model.
                            SelectedDevice.Module.BatterySimDeviceModel.Capacity.IsJustRead = true;
                            // Capacity.Value is the configured capacity. The demo simulation below
                            // divides by it to turn accumulated amp-hours into SOC.
                            SelectedDevice.Module.BatterySimDeviceModel.Capacity.Value = ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.BatSimCapacity, CancelLiveUpdateToken);
                            SelectedDevice.Module.BatterySimDeviceModel.ChargeCurrent.IsJustRead = true;
                            SelectedDevice.Module.BatterySimDeviceModel.ChargeCurrent.Value = ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.BatSimChargeCurrent, CancelLiveUpdateToken);
                            SelectedDevice.Module.BatterySimDeviceModel.DischargeCurrent.IsJustRead = true;
                            SelectedDevice.Module.BatterySimDeviceModel.DischargeCurrent.Value = ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.BatSimDischargeCurrent, CancelLiveUpdateToken); 
                            // InitialSOC decides which way the demo simulation moves: at 50 or
                            // above it charges, below 50 it discharges.
                            SelectedDevice.Module.BatterySimDeviceModel.InitialSOC.IsJustRead = true;
                            SelectedDevice.Module.BatterySimDeviceModel.InitialSOC.Value = ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.BatSimInitialSOC, CancelLiveUpdateToken);
                            SelectedDevice.Module.BatterySimDeviceModel.BatteriesInParallel.IsJustRead = true;
                            SelectedDevice.Module.BatterySimDeviceModel.BatteriesInParallel.Value = ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.BatSimParallel, CancelLiveUpdateToken);
                            SelectedDevice.Module.BatterySimDeviceModel.BatteriesInSeries.IsJustRead = true;
                            SelectedDevice.Module.BatterySimDeviceModel.BatteriesInSeries.Value = ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.BatSimSeries, CancelLiveUpdateToken);
                            // These cutoff limits on SOC and capacity are compared against the
                            // demo simulation's state on each pass.
                            SelectedDevice.Module.BatterySimDeviceModel.CutoffSOC_High.IsJustRead = true;
                            SelectedDevice.Module.BatterySimDeviceModel.CutoffSOC_High.Value = ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.BatSimCutoffSOCHigh, CancelLiveUpdateToken);
                            SelectedDevice.Module.BatterySimDeviceModel.CutoffSOC_Low.IsJustRead = true;
                            SelectedDevice.Module.BatterySimDeviceModel.CutoffSOC_Low.Value = ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.BatSimCutoffSOCLow, CancelLiveUpdateToken);
                            SelectedDevice.Module.BatterySimDeviceModel.CutoffCapacity_High.IsJustRead = true;
                            SelectedDevice.Module.BatterySimDeviceModel.CutoffCapacity_High.Value = ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.BatSimCutoffCapacityHigh, CancelLiveUpdateToken);
                            SelectedDevice.Module.BatterySimDeviceModel.CutoffCapacity_Low.IsJustRead = true;
                            SelectedDevice.Module.BatterySimDeviceModel.CutoffCapacity_Low.Value = ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.BatSimCutoffCapacityLow, CancelLiveUpdateToken);

                            // Check for Profile Load
                            var profileLoadStatus = ReadValue.ReadStringLiveUpdate(SelectedDevice, CommandNames.BatSimLoad, CancelLiveUpdateToken);

                            // A demo device reports a loaded profile as "1" and a real device as
                            // "loaded". Both checks ignore case, and any other reply counts as not
                            // loaded.
                            if (SelectedDevice.IsDemoDevice)
                            {
                                SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileLoaded = profileLoadStatus.ToLowerInvariant() == "1".ToLowerInvariant() ? true : false;
                            }
                            else
                            {
                                SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileLoaded = profileLoadStatus.ToLowerInvariant() == "loaded".ToLowerInvariant() ? true : false;
                            }
                        }

                        // Restarting only after the whole slow block means the next five-second
                        // wait starts once these reads are done.
                        updateStatusStopWatch.Restart();
                    }

                    // Holds the displayed SOC at 100 or below. A reading of 100.4 is stored as
                    // 100.
                    if(SelectedDevice.Module.BatterySimDeviceModel.SOC.Value >= 100)
                    {
                        SelectedDevice.Module.BatterySimDeviceModel.SOC.Value = 100;
                    }
                    // Picks which side the SOC label sits on. For example, 80 gives "Left" and
                    // 80.01 gives "Right".
                    if (SelectedDevice.Module.BatterySimDeviceModel.SOC.Value <= 80 )
                    {
                        SOCPosition = "Left";
                    }
                    else
                    {
                        SOCPosition = "Right";
                    }

                    // Update Measurement parameters - Always
                    SelectedDevice.Module.Volt.BackgroundUpdateValue(Math.Round(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.Voltage, CancelLiveUpdateToken), 3));
                    // Voltage and series resistance are refreshed on every pass through
                    // BackgroundUpdateValue, whatever the status turns out to be.
                    SelectedDevice.Module.SeriesResistance.BackgroundUpdateValue(Math.Round(ReadValue.ReadDoubleLiveUpdate(SelectedDevice, CommandNames.SeriesResistance, CancelLiveUpdateToken), 3));

                    // Get Battery SIM status
                    var statusStr = ReadValue.ReadStringLiveUpdate(SelectedDevice, CommandNames.BatSimStatus, CancelLiveUpdateToken);

                    // Either word anywhere in the status, in any case, resets the run button,
                    // allows data logging again and stops dataLogTimer. This happens before the
                    // status branches below.
                    if (statusStr.ToUpperInvariant().Contains("ABORTED".ToUpperInvariant())
                        || statusStr.ToUpperInvariant().Contains("TRIPPED".ToUpperInvariant())
                        )
                    {
                        RunText = "Run";
                        SelectedDevice.CanDataLog = true;
                        // Stopping the timer comes first, then the device flag is cleared and
                        // copied to this view model's IsDataLogging, so the two flags agree.
                        dataLogTimer.Stop();
                        SelectedDevice.IsDataLogging = false;
                        IsDataLogging = SelectedDevice.IsDataLogging;
                    }

                    // The status reply is split into fields: [0] the state, [1] the sub-state and
                    // [2] the table row index. A reply with fewer fields throws when a branch
                    // below indexes past the end, and the outer catch logs it.
                    var statusArr = statusStr.Split(',');

                    // RUNNING is tested first. A reply that contains both RUNNING and ABORTED
                    // takes this branch.
                    if (statusStr.ToUpperInvariant().Contains("RUNNING".ToUpperInvariant()))
                    {
                        // On a demo device, each pass of a running profile moves the simulated
                        // battery forward by one second.
                        if (SelectedDevice.IsDemoDevice)
                        {
                            // demoVoltage and demoEquivSeriesRes stay 0 if no table segment
                            // matches demoSOC.
                            double demoSOC;
                            double demoVoltage = 0;
                            double demoEquivSeriesRes = 0;
                            // timestampSec is the amp-hours one second adds at 1 A: 1/3600 ≈
                            // 0.000278.
                            double timestampSec = 1.0 / 3600.0; // 1 (step delta) divided by 60 (seconds) * 60 (minutes);

                            // With InitialSOC at 50 or more, the simulated battery charges:
                            // capacity grows and the current sign is flipped, so the SOC status
                            // below reads CHARGING.
                            if (SelectedDevice.Module.BatterySimDeviceModel.InitialSOC.Value >= 50)
                            {
                                // UpdateStatus reads the current from the device right before
                                // this call, so each tick negates a fresh reading once.
                                SelectedDevice.Module.Curr.Measurement = -SelectedDevice.Module.Curr.Measurement;
                                // DemoCapacity holds amp-hours across passes. For example, with
                                // Capacity.Value 10 and DemoCapacity 5.0, one pass gives 5.000278,
                                // so demoSOC ≈ 50.0028 and SOC shows 50.0.
                                DemoCapacity = DemoCapacity + timestampSec;
                                demoSOC = (DemoCapacity / SelectedDevice.Module.BatterySimDeviceModel.Capacity.Value) * 100;
                                SelectedDevice.Module.BatterySimDeviceModel.SOC.Value = Math.Round(demoSOC, 2);
                                // The linear model needs no table: it moves straight from the
                                // pack's empty voltage by SOC.
                                if (SelectedDevice.Module.BatterySimDeviceModel.BatterySimModel.ModeEnum == BatteryModelEnum.AhTruncLinear)
                                {
                                    // The voltage is PackEmptyVolt plus deltaVoltage scaled by SOC
                                    // as a fraction. With PackEmptyVolt 40, deltaVoltage 10 and
                                    // SOC 50, it gives 45.
                                    demoVoltage = SelectedDevice.Module.BatterySimDeviceModel.PackEmptyVolt.Value + (deltaVoltage * (demoSOC / 100));
                                    // In the linear model the series resistance is the fixed
                                    // PackESR, whatever the SOC.
                                    demoEquivSeriesRes = SelectedDevice.Module.BatterySimDeviceModel.PackESR.Value;
                                }
                                else
                                {
                                    // Any exception in the table lookup is swallowed here. The
                                    // pass goes on with whatever values the lookup had set before
                                    // the exception, or 0 if it set none.
                                    try
                                    {
                                        // Visits each pair of adjacent rows, lower index count and
                                        // upper index count + 1, up to the last pair. A table with
                                        // fewer than two rows does no work.
                                        for (int count = 0; count < SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection.Count() - 1; count++)
                                        {
                                            // Matches the segment where the lower SOC < demoSOC ≤
                                            // the upper SOC. A demoSOC at or below the first row,
                                            // or above the last row, matches nothing.
                                            if (SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection[count + 1].SOC >= demoSOC &&
                                                SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection[count].SOC < demoSOC)
                                            {
                                                // The slope is the OCV difference divided by the
                                                // SOC span. The intercept below is
                                                // then worked out from the upper row, so the line
                                                // always passes through that row's OCV.
                                                double slope = (SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection[count + 1].OCV - SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection[count].OCV)
                                                                    / (SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection[count + 1].SOC - SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection[count].SOC);
                                                // Worked through with rows (SOC 40, OCV 3.6) and
                                                // (SOC 60, OCV 3.8): the slope is 0.2/20 = 0.01, the
                                                // intercept is 3.8 − 0.01×60 = 3.2, and SOC 50 gives
                                                // 3.7.
                                                double intercept = SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection[count + 1].OCV
                                                                    - (slope * SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection[count + 1].SOC);

                                                // Two rows with the same SOC make the slope a double
                                                // division by zero, which gives Infinity or NaN
                                                // rather than an exception.
                                                demoVoltage = (slope * demoSOC) + intercept;

                                                // Series resistance is interpolated over the same
                                                // segment, the same way as OCV.
                                                double slope2 = (SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection[count + 1].SeriesResistance - SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection[count].SeriesResistance)
                                                                                    / (SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection[count + 1].SOC - SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection[count].SOC);
                                                //Interpolating the Sereistance corressponding to the SOC

                                                double intercept2 = SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection[count + 1].SeriesResistance - slope2 * SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection[count + 1].SOC;

                                                // In this charging branch the interpolated
                                                // resistance is rounded to three decimals. The
                                                // discharging branch below does not round it.
                                                demoEquivSeriesRes = Math.Round(((slope2 * demoSOC) + intercept2), 3);

                                                // In this loop DemoIndex holds the lower row of the
                                                // matched segment. If no segment matches, DemoIndex
                                                // keeps its value from an earlier pass.
                                                DemoIndex = count;
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                }
                            }
                            else if (SelectedDevice.Module.BatterySimDeviceModel.InitialSOC.Value < 50)
                            {
                                // In the discharging branch the current measurement is left as it
                                // is, so its sign decides the SOC status below.
                                SelectedDevice.Module.Curr.Measurement = SelectedDevice.Module.Curr.Measurement;
                                // Discharging takes 1/3600 Ah per pass. DemoCapacity can go below
                                // zero, and SOC then goes negative until a cutoff stops the
                                // profile.
                                DemoCapacity = DemoCapacity - timestampSec;
                                // SOC comes from the same formula as in the charging branch, but
                                // on the falling capacity.
                                demoSOC = (DemoCapacity / SelectedDevice.Module.BatterySimDeviceModel.Capacity.Value) * 100;
                                SelectedDevice.Module.BatterySimDeviceModel.SOC.Value = Math.Round(demoSOC, 2);
                                // The linear-model voltage and resistance follow the same rule as
                                // in the charging branch.
                                if (SelectedDevice.Module.BatterySimDeviceModel.BatterySimModel.ModeEnum == BatteryModelEnum.AhTruncLinear)
                                {
                                    demoVoltage = SelectedDevice.Module.BatterySimDeviceModel.PackEmptyVolt.Value + (deltaVoltage * (demoSOC / 100));
                                    demoEquivSeriesRes = SelectedDevice.Module.BatterySimDeviceModel.PackESR.Value;
                                }
                                else
                                {
                                    // As in the charging branch, an exception in the lookup is
                                    // swallowed and the pass goes on.
                                    try
                                    {
                                        // This loop starts at 1 and compares each row with the row
                                        // before it, up to and including the last row.
                                        for (int count = 1; count < SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection.Count(); count++)
                                        {
                                            // This matches the same segments as the charging loop,
                                            // lower SOC < demoSOC ≤ upper SOC, but with count
                                            // pointing at the upper row.
                                            if (SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection[count].SOC >= demoSOC && SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection[count - 1].SOC < demoSOC)
                                            {
                                                double slope = (SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection[count].OCV - SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection[count - 1].OCV)
                                                                    / (SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection[count].SOC - SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection[count - 1].SOC);
                                                // The intercept is taken from the upper row, so the
                                                // line passes through that row's OCV.
                                                double intercept = SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection[count].OCV - (slope * SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection[count].SOC);

                                                demoVoltage = (slope * demoSOC) + intercept;

                                                double slope2 = (SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection[count].SeriesResistance - SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection[count - 1].SeriesResistance)
                                                                                    / (SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection[count].SOC - SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection[count - 1].SOC);
                                                //Interpolating the Sereistance corressponding to the SOC

                                                double intercept2 = SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection[count].SeriesResistance - (slope2 * SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection[count].SOC);
                                                // The resistance here is not rounded, unlike the
                                                // charging branch.
                                                demoEquivSeriesRes = (slope2 * demoSOC) + intercept2;

                                                // Here DemoIndex is the upper row of the segment,
                                                // one higher than the charging loop stores for the
                                                // same SOC.
                                                DemoIndex = count;
                                            }
                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                }
                            }

                            // DemoElapsedTime counts passes, and each pass stands for one
                            // simulated second.
                            DemoElapsedTime = DemoElapsedTime + 1;
                            // The power for this one-second tick is divided by 3600 and added
                            // to the running total.
                            DemoEnergy = DemoEnergy + SelectedDevice.Module.Power.Measurement / 3600;

                            //Check any cut-off conditions reach
                            if (SelectedDevice.Module.BatterySimDeviceModel.SOC.Value <= 100)
                            {
                                // Only the table model writes a clipping status into the simulated
                                // status parameter.
                                if (SelectedDevice.Module.BatterySimDeviceModel.BatterySimModel.ModeEnum == BatteryModelEnum.BatteryTable)
                                {
                                    //Add status to Demodevice
                                    SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.BatSimStatus.ToString()).ToArray()[0].Value = "RUNNING," + "Not Clipped," + DemoIndex;
                                    
                                    // A voltage at or above the module's rated voltage is held at
                                    // that rating, and the status sub-field becomes "CLIPPED - V".
                                    if (demoVoltage >= SelectedDevice.Module.Rating.Volt)
                                    {
                                        demoVoltage = SelectedDevice.Module.Rating.Volt;
                                        SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.BatSimStatus.ToString()).ToArray()[0].Value = "RUNNING," + "CLIPPED - V," + DemoIndex;
                                    }
                                    // The resistance limit checks the table row at DemoIndex, not
                                    // the interpolated demoEquivSeriesRes. A row value of 1.0 or
                                    // more caps the resistance at 1.0.
                                    if (SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection[DemoIndex].SeriesResistance >= 1.0)
                                    {
                                        demoEquivSeriesRes = 1.0;
                                        SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.BatSimStatus.ToString()).ToArray()[0].Value = "RUNNING," + "CLIPPED - R," + DemoIndex;
                                    }
                                    // When both limits are hit, the status is written a third time
                                    // as "CLIPPED - VR", so the last write decides which status
                                    // remains.
                                    if (demoVoltage >= SelectedDevice.Module.Rating.Volt && SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection[DemoIndex].SeriesResistance >= 1.0)
                                    {
                                        demoEquivSeriesRes = 1.0;
                                        demoVoltage = SelectedDevice.Module.Rating.Volt;
                                        SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.BatSimStatus.ToString()).ToArray()[0].Value = "RUNNING," + "CLIPPED - VR," + DemoIndex;
                                    }
                                }

                                // The cutoff checks run in order and only the first true one acts.
                                // Each stop calls OnStopProfileCommand, pins the simulated
                                // measurement at the limit, and writes a "STOP COND" status with
                                // no further fields.
                                if (SelectedDevice.Module.BatterySimDeviceModel.SOC.Value > SelectedDevice.Module.BatterySimDeviceModel.CutoffSOC_High.Value)
                                {
                                    OnStopProfileCommand();
                                    // The simulated MeasSOC is set to the high limit itself, not
                                    // to the SOC that passed it. For example, with a limit of 90
                                    // and an SOC of 90.01, MeasSOC is written as 90.
                                    SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.MeasSOC.ToString()).ToArray()[0].Value = SelectedDevice.Module.BatterySimDeviceModel.CutoffSOC_High.Value.ToString();
                                    SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.BatSimStatus.ToString()).ToArray()[0].Value = "STOP COND - SOC-H";
                                }
                                else if (SelectedDevice.Module.BatterySimDeviceModel.SOC.Value < SelectedDevice.Module.BatterySimDeviceModel.CutoffSOC_Low.Value)
                                {
                                    OnStopProfileCommand();
                                    SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.MeasSOC.ToString()).ToArray()[0].Value = SelectedDevice.Module.BatterySimDeviceModel.CutoffSOC_Low.Value.ToString();
                                    SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.BatSimStatus.ToString()).ToArray()[0].Value = "STOP COND - SOC-L";
                                }
                                else if (DemoCapacity > SelectedDevice.Module.BatterySimDeviceModel.CutoffCapacity_High.Value)
                                {
                                    OnStopProfileCommand();
                                    SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.MeasCapacity.ToString()).ToArray()[0].Value = SelectedDevice.Module.BatterySimDeviceModel.CutoffCapacity_High.Value.ToString();
                                    SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.BatSimStatus.ToString()).ToArray()[0].Value = "STOP COND - CAP-H";
                                }
                                else if (DemoCapacity < SelectedDevice.Module.BatterySimDeviceModel.CutoffCapacity_Low.Value)
                                {
                                    OnStopProfileCommand();
                                    SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.MeasCapacity.ToString()).ToArray()[0].Value = SelectedDevice.Module.BatterySimDeviceModel.CutoffCapacity_Low.Value.ToString();
                                    SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.BatSimStatus.ToString()).ToArray()[0].Value = "STOP COND - CAP-L";
                                }
                                else if (SelectedDevice.Module.BatterySimDeviceModel.SOC.Value > SelectedDevice.Module.BatterySimDeviceModel.CutoffSOC_High.Value
                                    && DemoCapacity > SelectedDevice.Module.BatterySimDeviceModel.CutoffCapacity_High.Value)
                                {
                                    OnStopProfileCommand();
                                    SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.BatSimStatus.ToString()).ToArray()[0].Value = "STOP COND - CAP-H SOC-H";
                                }
                                else if (SelectedDevice.Module.BatterySimDeviceModel.SOC.Value < SelectedDevice.Module.BatterySimDeviceModel.CutoffSOC_Low.Value
                                    && DemoCapacity < SelectedDevice.Module.BatterySimDeviceModel.CutoffCapacity_Low.Value)
                                {
                                    OnStopProfileCommand();
                                    SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.BatSimStatus.ToString()).ToArray()[0].Value = "STOP COND - CAP-L SOC-L";
                                }
                                else
                                {
                                    SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.MeasSOC.ToString()).ToArray()[0].Value = SelectedDevice.Module.BatterySimDeviceModel.SOC.Value.ToString();
                                    SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.Voltage.ToString()).ToArray()[0].Value = demoVoltage.ToString();
                                    SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.SeriesResistance.ToString()).ToArray()[0].Value = demoEquivSeriesRes.ToString();
                                    SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.MeasCapacity.ToString()).ToArray()[0].Value = DemoCapacity.ToString();
                                    // Energy is stored rounded to four decimals. DemoEnergy itself
                                    // keeps full precision for the next sum.
                                    SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.MeasEnergy.ToString()).ToArray()[0].Value = Math.Round(DemoEnergy, 4).ToString();
                                    // Elapsed time is written as the whole-second count
                                    // DemoElapsedTime.
                                    SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.BatSimTimeElapsed.ToString()).ToArray()[0].Value = DemoElapsedTime.ToString();
                                }
                            }
                            else
                            {
                                // An SOC over 100 stops the profile and puts SOC back to
                                // InitialSOC.
                                OnStopProfileCommand();
                                SelectedDevice.Module.BatterySimDeviceModel.SOC.Value = SelectedDevice.Module.BatterySimDeviceModel.InitialSOC.Value;
                            }
                        }

                        // Any RUNNING status, from a demo or a real device, marks the profile as
                        // running and stoppable.
                        SelectedDevice.Module.BatterySimDeviceModel.IsProfileRunning = true;
                        SelectedDevice.Module.BatterySimDeviceModel.CanStopProfile = true;

                        // If "Not Clipped" appears anywhere in the status, ignoring case, the
                        // sub-status is cleared and IsDataClipped is false.
                        if (statusStr.ToUpperInvariant().Contains("Not Clipped".ToUpperInvariant()))
                        {
                            SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileStatus = statusArr[0];
                            SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileSubStatus = "";
                            IsDataClipped = false;
                        }
                        else
                        {
                            // Every other running status counts as clipped and needs a second
                            // field, which is mapped to display text below.
                            SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileStatus = statusArr[0];
                            IsDataClipped = true;
                            SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileSubStatus = statusArr[1];

                            // Sub-states are matched exactly, ignoring case. "CLIPPED - V" becomes
                            // "(OCV Clipped)".
                            if (SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileSubStatus.ToLowerInvariant() == "CLIPPED - V".ToLowerInvariant())
                            {
                                SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileSubStatus = "(OCV Clipped)";
                            }
                            else if (SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileSubStatus.ToLowerInvariant() == "CLIPPED - R".ToLowerInvariant())
                            {
                                SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileSubStatus = "(Ser-Res Clipped)";
                            }
                            else if (SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileSubStatus.ToLowerInvariant() == "CLIPPED - VR".ToLowerInvariant() ||
                                SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileSubStatus.ToLowerInvariant() == "CLIPPED - RV".ToLowerInvariant())
                            {
                                SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileSubStatus = "(OCV & Ser-Res Clipped)";
                            }
                            else
                            {
                                SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileSubStatus = "";
                            }
                        }

                        // For the table model, the third field is shown with the last index of
                        // BatSimGraphParamsCollection. Field "3" with 11 entries gives "-3/10".
                        // For other models BatterySimTableIndex is left as it was.
                        if (SelectedDevice.Module.BatterySimDeviceModel.BatterySimModel.ModeEnum == BatteryModelEnum.BatteryTable)
                        {
                            SelectedDevice.Module.BatterySimDeviceModel.BatterySimTableIndex = "-" + statusArr[2] + "/" + (SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Count - 1);
                        }
                    }
                    else if (statusStr.ToUpperInvariant().Contains("ABORTED".ToUpperInvariant()))
                    {
                        // An aborted run is neither running nor stoppable.
                        SelectedDevice.Module.BatterySimDeviceModel.IsProfileRunning = false;
                        SelectedDevice.Module.BatterySimDeviceModel.CanStopProfile = false;

                        // If "NONE" appears anywhere in the status, the first field is shown as it
                        // is and no sub-status is set.
                        if (statusStr.ToUpperInvariant().Contains("NONE".ToUpperInvariant()))
                        {
                            SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileStatus = statusArr[0];
                            SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileSubStatus = "";
                        }
                        else
                        {
                            // Any other abort is shown as "STOPPED", and the second field is
                            // mapped to a limit description.
                            SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileStatus = "STOPPED";
                            SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileSubStatus = statusArr[1];

                            // Each stop condition is matched exactly, ignoring case, to the text
                            // the user sees.
                            if (SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileSubStatus.ToLowerInvariant() == "STOP COND - SOC-H".ToLowerInvariant())
                            {
                                SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileSubStatus = "(SOC High Limit)";
                            }
                            else if (SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileSubStatus.ToLowerInvariant() == "STOP COND - SOC-L".ToLowerInvariant())
                            {
                                SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileSubStatus = "(SOC Low Limit)";
                            }
                            else if (SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileSubStatus.ToLowerInvariant() == "STOP COND - CAP-L".ToLowerInvariant())
                            {
                                SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileSubStatus = "(Capacity Low Limit)";
                            }
                            else if (SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileSubStatus.ToLowerInvariant() == "STOP COND - CAP-H".ToLowerInvariant())
                            {
                                SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileSubStatus = "(Capacity High Limit)";
                            }
                            else if (SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileSubStatus.ToLowerInvariant() == "STOP COND - CAP-L SOC-L".ToLowerInvariant())
                            {
                                SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileSubStatus = "(Cap & SOC Low Limit)";
                            }
                            else if (SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileSubStatus.ToLowerInvariant() == "STOP COND - CAP-H SOC-H".ToLowerInvariant())
                            {
                                SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileSubStatus = "(Cap & SOC High Limit)";
                            }
                            else
                            {
                                SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileSubStatus = "";
                            }
                        }

                        // The table index is shown only for the table model. Other models clear
                        // it.
                        if (SelectedDevice.Module.BatterySimDeviceModel.BatterySimModel.ModeEnum == BatteryModelEnum.BatteryTable)
                        {
                            SelectedDevice.Module.BatterySimDeviceModel.BatterySimTableIndex = "-" + statusArr[2] + "/" + (SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Count - 1);
                        }
                        else
                        {
                            SelectedDevice.Module.BatterySimDeviceModel.BatterySimTableIndex = "";
                        }
                    }
                    else if (statusStr.ToUpperInvariant().Contains("Paused".ToUpperInvariant()))
                    {
                        // A paused profile switches the run button to "Resume" and cannot be
                        // stopped from here.
                        RunText = "Resume";
                        SelectedDevice.Module.BatterySimDeviceModel.IsProfileRunning = false;
                        SelectedDevice.Module.BatterySimDeviceModel.CanStopProfile = false;
                        SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileSubStatus = "";
                        SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileStatus = statusArr[0];
                        // As in the running branch, the table model shows the row index from the
                        // third field.
                        if (SelectedDevice.Module.BatterySimDeviceModel.BatterySimModel.ModeEnum == BatteryModelEnum.BatteryTable)
                        {
                            SelectedDevice.Module.BatterySimDeviceModel.BatterySimTableIndex = "-" + statusArr[2] + "/" + (SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection.Count - 1);
                        }
                        else
                        {
                            SelectedDevice.Module.BatterySimDeviceModel.BatterySimTableIndex = "";
                        }
                    }
                    else
                    {
                        // Every other status, including the stop statuses the demo simulation
                        // writes without "ABORTED", resets the running flags and clears the
                        // sub-status and table index.
                        SelectedDevice.Module.BatterySimDeviceModel.IsProfileRunning = false;
                        SelectedDevice.Module.BatterySimDeviceModel.CanStopProfile = false;
                        SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileSubStatus = "";
                        SelectedDevice.Module.BatterySimDeviceModel.BatterySimProfileStatus = statusArr[0];
                        SelectedDevice.Module.BatterySimDeviceModel.BatterySimTableIndex = "";
                    }

                    // Update the SOC Status
                    string batStatus;
                    // When no profile is running, a demo device shows DISCHARGING and a real
                    // device shows IDLE.
                    if (SelectedDevice.IsDemoDevice)
                    {
                        batStatus = BatterySOCStatusEnum.DISCHARGING.ToString();
                    }
                    else
                    {
                        batStatus = BatterySOCStatusEnum.IDLE.ToString();
                    }
                    // While a profile runs, the sign of the current decides the state. For
                    // example, −2.0 A or 0 A gives CHARGING and 0.5 A gives DISCHARGING.
                    if (SelectedDevice.Module.BatterySimDeviceModel.IsProfileRunning)
                    {
                        if (SelectedDevice.Module.Curr.Measurement <= 0)
                        {
                            batStatus = BatterySOCStatusEnum.CHARGING.ToString();
                        }
                        else
                        {
                            batStatus = BatterySOCStatusEnum.DISCHARGING.ToString();
                        }
                    }

                    // The same IsJustRead window as for the regulation modes surrounds the SOC
                    // status assignment.
                    SelectedDevice.Module.BatterySimDeviceModel.BatterySimSOCStatusModes.ForEach(x => { x.IsJustRead = true; });
                    // Enum names are compared without regard to case. If no mode matches,
                    // BatterySimSOCStatus becomes null.
                    SelectedDevice.Module.BatterySimDeviceModel.BatterySimSOCStatus = SelectedDevice.Module.BatterySimDeviceModel.BatterySimSOCStatusModes.FirstOrDefault(x => x.ModeEnum.ToString().ToUpper() == batStatus.ToUpper());
                    SelectedDevice.Module.BatterySimDeviceModel.BatterySimSOCStatusModes.ForEach(x => { x.IsJustRead = false; } );
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged. The pass stops at the throwing step, and everything
                // written before it stays.
                Logger.Log(Logger.LogSeverity.Error, "Error in Live Update Status - " + ex.Message);
            }
        }
    }
}
