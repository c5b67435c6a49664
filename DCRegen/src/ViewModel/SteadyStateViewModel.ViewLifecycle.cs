/*
 * Handles the steady-state view's lifecycle and its reactions for the selected device:
 * battery-simulator configuration choices, deriving pack values from per-battery values,
 * window-height-driven layout sizes, and messenger-driven data logging and shutdown. Every method
 * reads or writes state through SelectedDevice and its Module, so SelectedDevice must be set
 * before any of them runs. Choosing a configuration type sets BatSimConfigName, and
 * getBatteryPackData reads that name to decide whether to copy the per-battery values or scale
 * them. Device-scoped messages are filtered by DeviceNo, so each handler acts only for its own
 * device.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DCRegen.Controls;
using DCRegen.Models;
using DCRegen.Utility;
using DCRegen.Views;
using DeviceCommunication;
using DeviceCommunication.Logging;
using System;
using System.Windows;
using Telerik.Windows.Controls;
using Timer = System.Timers.Timer;

namespace DCRegen.ViewModel
{
    public partial class SteadyStateViewModel : ViewModelBase
    {
        #region Functions
        /// <summary>
        /// Reacts when a configuration option item changes and maps the checked option to
        /// BatSimConfigName. The sender's text is compared case-insensitively with option 0 or
        /// option 1, and only when that option is checked. Any other combination leaves the
        /// configuration unchanged.
        /// </summary>
        private void BatSimConfigTypes_ItemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var cfgType = (sender as OptionItem).Text;
            if (SelectedDevice.Module.BatterySimDeviceModel.BatSimConfigTypes[0].IsChecked && (cfgType.ToLower() == (SelectedDevice.Module.BatterySimDeviceModel.BatSimConfigTypes[0].Text).ToLower()))
            {
                SelectedDevice.Module.BatterySimDeviceModel.BatSimConfigName = BatteryCfgEnum.BatteryPack.ToString();
                // The pack configuration is treated as a single unit, so the series and parallel
                // counts are forced to 1. Each count is written only when it differs from 1.
                if (SelectedDevice.Module.BatterySimDeviceModel.BatteriesInSeries.Value != 1)
                {
                    SelectedDevice.Module.BatterySimDeviceModel.BatteriesInSeries.Value = 1;
                }
                if (SelectedDevice.Module.BatterySimDeviceModel.BatteriesInParallel.Value != 1)
                {
                    SelectedDevice.Module.BatterySimDeviceModel.BatteriesInParallel.Value = 1;
                }
            }
            else if ((SelectedDevice.Module.BatterySimDeviceModel.BatSimConfigTypes[1].IsChecked && (cfgType.ToLower() == (SelectedDevice.Module.BatterySimDeviceModel.BatSimConfigTypes[1].Text.ToLower()))))
            {
                SelectedDevice.Module.BatterySimDeviceModel.BatSimConfigName = BatteryCfgEnum.Battery.ToString();

            }

        }
        /// <summary>
        /// Derives the pack values shown for the simulator from the per-battery values. Capacities
        /// and voltages are rounded to 2 decimals and resistance to 3. Table mode sets only the
        /// capacity and the table collection, so the voltage and ESR pack values keep their
        /// previous contents.
        /// </summary>
        private void getBatteryPackData()
        {
            if (SelectedDevice.Module.BatterySimDeviceModel.BatSimConfigName == BatteryCfgEnum.BatteryPack.ToString())
            {
                if (SelectedDevice.Module.BatterySimDeviceModel.BatterySimModel.ModeEnum == BatteryModelEnum.BatteryTwoPoint)
                {
                    // In the pack configuration the per-battery values already describe the whole
                    // pack, so they are copied without scaling.
                    SelectedDevice.Module.BatterySimDeviceModel.PackCapacity.Value = Math.Round(SelectedDevice.Module.BatterySimDeviceModel.Capacity.Value, 2);
                    SelectedDevice.Module.BatterySimDeviceModel.PackEmptyVolt.Value = Math.Round(SelectedDevice.Module.BatterySimDeviceModel.EmptyVoltage.Value, 2);
                    SelectedDevice.Module.BatterySimDeviceModel.PackFullVolt.Value = Math.Round(SelectedDevice.Module.BatterySimDeviceModel.FullVoltage.Value, 2);
                    SelectedDevice.Module.BatterySimDeviceModel.PackESR.Value = Math.Round(SelectedDevice.Module.BatterySimDeviceModel.SeriesResistence.Value, 3);


                }
                else if (SelectedDevice.Module.BatterySimDeviceModel.BatterySimModel.ModeEnum == BatteryModelEnum.BatteryTable)
                {
                    SelectedDevice.Module.BatterySimDeviceModel.PackCapacity.Value = Math.Round(SelectedDevice.Module.BatterySimDeviceModel.Capacity.Value, 2);
                    // The packed table is assigned BatSimGraphParamsCollection directly, so the
                    // table is never scaled by the series or parallel counts.
                    SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection = SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection;
                }
            }
            else
            {
                if (SelectedDevice.Module.BatterySimDeviceModel.BatterySimModel.ModeEnum == BatteryModelEnum.BatteryTwoPoint)
                {
                    // Parallel batteries add capacity and series batteries add voltage. For
                    // example, 2.5 with 4 in parallel gives a pack capacity of 10.
                    SelectedDevice.Module.BatterySimDeviceModel.PackCapacity.Value = Math.Round(SelectedDevice.Module.BatterySimDeviceModel.Capacity.Value * SelectedDevice.Module.BatterySimDeviceModel.BatteriesInParallel.Value, 2);
                    SelectedDevice.Module.BatterySimDeviceModel.PackEmptyVolt.Value = Math.Round(SelectedDevice.Module.BatterySimDeviceModel.EmptyVoltage.Value * SelectedDevice.Module.BatterySimDeviceModel.BatteriesInSeries.Value, 2);
                    var v = Math.Round(SelectedDevice.Module.BatterySimDeviceModel.FullVoltage.Value * SelectedDevice.Module.BatterySimDeviceModel.BatteriesInSeries.Value, 2);
                    // The full pack voltage is capped at the module's voltage rating. For example,
                    // 4.2 × 3 in series = 12.6, which becomes 10 when the rating is 10.
                    if (v <= SelectedDevice.Module.Rating.Volt)
                        SelectedDevice.Module.BatterySimDeviceModel.PackFullVolt.Value = v;
                    else
                        SelectedDevice.Module.BatterySimDeviceModel.PackFullVolt.Value = SelectedDevice.Module.Rating.Volt;

                    // Series resistances add and parallel strings divide the total, and the result
                    // is capped at 1. For example, 0.06 × 2 / 3 = 0.04.
                    var i = Math.Round(SelectedDevice.Module.BatterySimDeviceModel.SeriesResistence.Value * SelectedDevice.Module.BatterySimDeviceModel.BatteriesInSeries.Value / SelectedDevice.Module.BatterySimDeviceModel.BatteriesInParallel.Value, 3);
                    if (i <= 1)
                        SelectedDevice.Module.BatterySimDeviceModel.PackESR.Value = i;
                    else
                        SelectedDevice.Module.BatterySimDeviceModel.PackESR.Value = 1;

                }
                else if (SelectedDevice.Module.BatterySimDeviceModel.BatterySimModel.ModeEnum == BatteryModelEnum.BatteryTable)
                {
                    SelectedDevice.Module.BatterySimDeviceModel.PackCapacity.Value = Math.Round(SelectedDevice.Module.BatterySimDeviceModel.Capacity.Value * SelectedDevice.Module.BatterySimDeviceModel.BatteriesInParallel.Value, 2);
                    SelectedDevice.Module.BatterySimDeviceModel.BatSimPackedTableCollection = SelectedDevice.Module.BatterySimDeviceModel.BatSimGraphParamsCollection;

                }
            }
        }

        private void Load()
        {
            OnLoadCurve();
        }

        public void SteadyStateUnloaded()
        {
            // Clears the module flag that marks the steady-state view as active.
            SelectedDevice.Module.IsSteadyStateActive = false;
        }

        private void OnWindowHeightChanged(WindowHeightMessageItem item)
        {
            var MainViewGraphHeightRatio = 1.0;
            // With the ratio at 1.0 the offset is 420 − 1006 = −586, so a window height of 1006
            // gives a graph height of 420.
            var GraphOffset = 420.0 - MainViewGraphHeightRatio * 1006;
            GraphHeight = MainViewGraphHeightRatio * item.height + GraphOffset;
            var MainViewTableHeightRatio = (decimal)1.0;
            // The offset is |687 − 1006| = 319, so a window height of 1006 gives a table height of
            // 687, and the table grows one-for-one with the window.
            var TableOffset = Math.Abs(687.0 - Convert.ToDouble(MainViewTableHeightRatio) * 1006);
            TableModelHeight = Convert.ToDouble(MainViewTableHeightRatio) * item.height - TableOffset;


        }

        private void DataLogging(DataLoggingMessegeItem item)
        {
            if (SelectedDevice.DeviceNo == item.deviceNo)
            {

                OnStartDataLogging();
            }

        }
        /// <summary>
        /// Shuts down this device's polling loop, data-log timer and status stopwatch when a close
        /// request for its DeviceNo arrives.
        /// </summary>
        public void CloseDispather(CloseDispatcherMessageItem device)
        {
            if (SelectedDevice.DeviceNo == device.DeviceNo)
            {
                {
                    try
                    {
                        StopTaskLoopAsync();
                        dataLogTimer.Stop();
                        updateStatusStopWatch.Stop();
                    }
                    catch (Exception ex)
                    {
                        // An exception is logged by its message only, and any stop calls after the
                        // failing one are skipped.
                        Logger.Log(Logger.LogSeverity.Error, ex.Message);
                    }
                    finally
                    {

                        // The finally block makes sure the close request is always forwarded with
                        // the same GUID and DeviceNo, even when stopping the timers threw.
                        WeakReferenceMessenger.Default.Send(new CloseDeviceMessageItem { GUID = device.GUID, DeviceNo = device.DeviceNo });
                    }

                }

            }

        }
        private void SelectedDevice_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "StatusUpdateTimeInterval")
            {

            }
        }
        #endregion
    }
}
