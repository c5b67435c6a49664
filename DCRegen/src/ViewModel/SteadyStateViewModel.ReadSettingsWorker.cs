/*
 * Drives the steady-state view for the selected device and reloads its settings in the background.
 * ReadSettings starts a background worker; the worker cancels the shared live-update token and
 * reads the settings, and completion replaces that token so live updates can start again. Message
 * handlers start the same reload when the selected device connects or changes operating mode.
 * SetselectedOperatingModes picks the view template and mode flags and reloads value ranges when
 * the mode name changes, tracked through previousMode. For a simulated device, measurements are
 * compared against limits and protection levels; a breach writes status strings into the simulated
 * parameters and turns the output off. A table of those parameters with their commands, modes and
 * units is also built.
 */
using DCRegen.Models;
using DeviceCommunication;
using DeviceCommunication.Logging;
using System;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using Telerik.Windows.Controls;
using CommunityToolkit.Mvvm.Messaging;
using System.Windows.Controls;
using System.Threading;
using CommunityToolkit.Mvvm.ComponentModel;

namespace DCRegen.ViewModel
{
    public partial class SteadyStateViewModel : ViewModelBase
    {
        /// <summary>
        /// Runs only while the output is on. That test is made once, so turning the output off
        /// inside a block does not stop later blocks, and several can fire in one call; the last
        /// one to fire leaves its strings. For example, with Volt.Measurement 12, VoltHighLim 10
        /// and OVP 11, the voltage-high block writes first and the OVP block then overwrites all
        /// three strings. Each lookup takes the first parameter with that name and throws if none
        /// exists.
        /// </summary>
        private void CheckForFaultinDemoDevice()
        {
            if (SelectedDevice.Module.OutputState.Value)
            {
                // Voltage limits apply in these modes. CPCV, CRCV, CRCC, CPCC and CVSerResistance
                // are also in the current-limit list below, so both voltage and current limits are
                // checked in those modes.
                if (SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CC || SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CCCV || SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CCCP || SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CVSerResistance || 
                    SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CPCV || SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CRCV || 
                    SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CRCC || SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CPCC)
                {

                    if (SelectedDevice.Module.Volt.Measurement > SelectedDevice.Module.VoltHighLim.Value)
                    {
                        // The six limit faults in this method write the same DispLed and
                        // SystemFaultStatus strings; only the RegulationFaultStatus string differs
                        // between them.
                        SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.DispLed.ToString()).ToArray()[0].Value = "0x400000000".ToString();
                        SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.SystemFaultStatus.ToString()).ToArray()[0].Value = "1:#H000000004".ToString();
                        SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.RegulationFaultStatus.ToString()).ToArray()[0].Value = "1:#H00000001".ToString();
                        SelectedDevice.Module.OutputState.Value = false;
                    }
                    // This is a separate test, not an else branch, but a single measurement cannot
                    // be both above the high limit and below the low limit unless the low limit
                    // exceeds the high one.
                    if (SelectedDevice.Module.Volt.Measurement < SelectedDevice.Module.VoltLowLim.Value)
                    {
                        SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.DispLed.ToString()).ToArray()[0].Value = "0x400000000".ToString();
                        SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.SystemFaultStatus.ToString()).ToArray()[0].Value = "1:#H000000004".ToString();
                        SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.RegulationFaultStatus.ToString()).ToArray()[0].Value = "1:#H00000002".ToString();
                        SelectedDevice.Module.OutputState.Value = false;
                    }
                }

                if (SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CV || SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CVCC || 
                    SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CPCV || SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CRCV || SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CVCP || SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CVSerResistance ||
                     SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CRCC || SelectedDevice.Module.RegMode.ModeEnum == RegulationModeEnum.CPCC)
                {
                    // The positive current limit applies in BIDIR and SOURCE. The negative limit
                    // below applies in BIDIR and ELOAD, so BIDIR is checked in both directions.
                    if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.bi_DIR || SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.SOURCE)
                    {
                        if (SelectedDevice.Module.Curr.Measurement > SelectedDevice.Module.CurrPositiveLim.Value)
                        {
                            SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.DispLed.ToString()).ToArray()[0].Value = "0x400000000".ToString();
                            SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.SystemFaultStatus.ToString()).ToArray()[0].Value = "1:#H000000004".ToString();
                            SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.RegulationFaultStatus.ToString()).ToArray()[0].Value = "1:#H00000004".ToString();
                            SelectedDevice.Module.OutputState.Value = false;
                        }
                    }
                    if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.bi_DIR || SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.ELOAD)
                    {
                        if (SelectedDevice.Module.Curr.Measurement < SelectedDevice.Module.CurrNegativeLim.Value)
                        {
                            SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.DispLed.ToString()).ToArray()[0].Value = "0x400000000".ToString();
                            SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.SystemFaultStatus.ToString()).ToArray()[0].Value = "1:#H000000004".ToString();
                            SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.RegulationFaultStatus.ToString()).ToArray()[0].Value = "1:#H00000008".ToString();
                            SelectedDevice.Module.OutputState.Value = false;
                        }
                    }
                }
                // Power limits apply in every regulation mode except CPCV and CPCC, including
                // modes that appear in neither list above.
                if (SelectedDevice.Module.RegMode.ModeEnum != RegulationModeEnum.CPCV && SelectedDevice.Module.RegMode.ModeEnum != RegulationModeEnum.CPCC)
                {
                    // The pairing follows the current checks: SOURCE uses only the positive power
                    // limit, ELOAD only the negative one, and BIDIR both.
                    if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.SOURCE || SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.bi_DIR )
                    {
                        if (SelectedDevice.Module.Power.Measurement > SelectedDevice.Module.PowerPositiveLim.Value)
                        {
                            SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.DispLed.ToString()).ToArray()[0].Value = "0x400000000".ToString();
                            SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.SystemFaultStatus.ToString()).ToArray()[0].Value = "1:#H000000004".ToString();
                            SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.RegulationFaultStatus.ToString()).ToArray()[0].Value = "1:#H00000010".ToString();
                            SelectedDevice.Module.OutputState.Value = false;
                        }
                    }
                    if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.ELOAD || SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.bi_DIR)
                    {
                        if (SelectedDevice.Module.Power.Measurement < SelectedDevice.Module.PowerNegativeLim.Value)
                        {
                            SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.DispLed.ToString()).ToArray()[0].Value = "0x400000000".ToString();
                            SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.SystemFaultStatus.ToString()).ToArray()[0].Value = "1:#H000000004".ToString();
                            SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.RegulationFaultStatus.ToString()).ToArray()[0].Value = "1:#H00000020".ToString();
                            SelectedDevice.Module.OutputState.Value = false;
                        }

                    }
                }

                // OVP and OCP are checked in every regulation and operating mode and come after
                // the limit checks, so when they fire their strings replace any limit fault's
                // strings. They write their own DispLed and SystemFaultStatus strings, and both
                // write the same RegulationFaultStatus string.
                if (SelectedDevice.Module.Volt.Measurement > SelectedDevice.Module.OVP.Value) 
                {

                    SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.DispLed.ToString()).ToArray()[0].Value = "0x100000000".ToString();
                    SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.SystemFaultStatus.ToString()).ToArray()[0].Value = "1:#H000000001".ToString();
                    SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.RegulationFaultStatus.ToString()).ToArray()[0].Value = "1:#H00000000".ToString();
                    SelectedDevice.Module.OutputState.Value = false;

                }
                // OCP fires on either side, above OCP_Positive or below OCP_Negative, whatever the
                // operating mode.
                if (SelectedDevice.Module.Curr.Measurement > SelectedDevice.Module.OCP_Positive.Value || SelectedDevice.Module.Curr.Measurement < SelectedDevice.Module.OCP_Negative.Value) 
                {

                    SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.DispLed.ToString()).ToArray()[0].Value = "0x200000000".ToString();
                    SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.SystemFaultStatus.ToString()).ToArray()[0].Value = "1:#H000000002".ToString();
                    SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.RegulationFaultStatus.ToString()).ToArray()[0].Value = "1:#H00000000".ToString();
                    SelectedDevice.Module.OutputState.Value = false;
                }
             }
        }

        /// <summary>
        /// Sets the data template and the IsSinkMode and IsEloadMode flags from the selected
        /// device's operating mode, and records the mode name in previousMode. The branches test
        /// distinct enum values, so at most one runs per call. previousMode must not be null before
        /// the call, because it is lower-cased in the comparisons.
        /// </summary>
        public void SetselectedOperatingModes(DeviceModel device)
        {
           

            if (SelectedDevice.Module.OperatingMode.IsApplicable)
            {
                if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.bi_DIR)
                {
                    IsSinkMode = true;
                    IsEloadMode = false;
                    // BIDIR, SOURCE and ELOAD all share the SourceMode template. They differ only
                    // by the IsSinkMode and IsEloadMode flags.
                    ContentControlDataTemplate = Application.Current.FindResource("SourceMode") as DataTemplate;                    
                    // Ranges are reloaded only when the mode name differs from the last recorded
                    // one, ignoring case. For example, going from BATSIM to SOURCE reloads the
                    // ranges, while a second call that is still in SOURCE does not.
                    if (previousMode.ToLowerInvariant() != SelectedDevice.Module.OperatingMode.Name.ToString().ToLowerInvariant())
                    {
                        getSteadyStateMinandMaxValues();
                    }
                    previousMode = SelectedDevice.Module.OperatingMode.Name.ToString();
                }
                 
                if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.SOURCE)
                {
                    IsSinkMode = false;
                    IsEloadMode = false;
                    ContentControlDataTemplate = Application.Current.FindResource("SourceMode") as DataTemplate;
                    if (previousMode.ToLowerInvariant() != SelectedDevice.Module.OperatingMode.Name.ToString().ToLowerInvariant())
                    {
                        getSteadyStateMinandMaxValues();
                    }
                    previousMode = SelectedDevice.Module.OperatingMode.Name.ToString();
                }
                // The simulator and battery-test branches set neither flag, so IsSinkMode and
                // IsEloadMode keep whatever values the last BIDIR, SOURCE or ELOAD call left.
                if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.BATSIM)
                {
                    ContentControlDataTemplate = Application.Current.FindResource("BATSIMMode") as DataTemplate;
                    previousMode = SelectedDevice.Module.OperatingMode.Name.ToString();
                }
                if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.PVSIM)
                {
                    ContentControlDataTemplate = Application.Current.FindResource("PVSIMMode") as DataTemplate;
                    previousMode = SelectedDevice.Module.OperatingMode.Name.ToString();
                }
                if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.ELOAD)
                {
                    ContentControlDataTemplate = Application.Current.FindResource("SourceMode") as DataTemplate;
                    IsEloadMode = true;
                    IsSinkMode = false;
                    if (previousMode.ToLowerInvariant() != SelectedDevice.Module.OperatingMode.Name.ToString().ToLowerInvariant())
                    {
                        getSteadyStateMinandMaxValues();
                    }
                    previousMode = SelectedDevice.Module.OperatingMode.Name.ToString();
                }
                if (SelectedDevice.Module.OperatingMode.ModeEnum == OperatingModeEnum.BATTEST)
                {
                    ContentControlDataTemplate = Application.Current.FindResource("BATTESTMode") as DataTemplate;
                    previousMode = SelectedDevice.Module.OperatingMode.Name.ToString();
                }
                // Recording the name after the branches also covers applicable modes that have no
                // branch here. A later switch from any such mode to BIDIR, SOURCE or ELOAD
                // therefore still reloads the ranges.
                previousMode = SelectedDevice.Module.OperatingMode.Name.ToString();
            }
            else
            {
                // When the operating mode is not applicable, the unsupported view replaces the
                // template and both flags are left as they were.
                ContentControlDataTemplate = Application.Current.FindResource("UnSupportedApplicationView") as DataTemplate;
                previousMode = SelectedDevice.Module.OperatingMode.Name.ToString();

            }

        }

        /// <summary>
        /// Runs after DoWork ends, even when the read threw, so the loading indicator is cleared
        /// and demo loading is allowed again after a failed read too. A cancelled source cannot be
        /// reset, so it is disposed and replaced. Code that reads CancelLiveUpdateToken afterwards
        /// gets the fresh, uncancelled token.
        /// </summary>
        private void ReadResettingsworker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            
            WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = false , CanDemoDeviceLoad = true });
            CancelLiveUpdate.Dispose();
            CancelLiveUpdate = new CancellationTokenSource();
            CancelLiveUpdateToken = CancelLiveUpdate.Token;
        }

        /// <summary>
        /// Runs on a worker thread. Cancelling first signals anything watching the shared
        /// live-update token before ReadStedyStateSettings starts.
        /// </summary>
        private void ReadResettingsworker_DoWork(object sender, DoWorkEventArgs e)
        {
            CancelLiveUpdate.Cancel();
            ReadStedyStateSettings();
        }

        public void ReadSettings()
        {

            // A request made while a read is running is dropped, and no loading message is sent
            // for it, so the caller gets no sign that it was skipped.
            if (!readResettingsworker.IsBusy)
            {
                // The loading message is sent before the worker starts, so the matching message
                // sent on completion always follows it.
                WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = true, CanDemoDeviceLoad = false });
                readResettingsworker.RunWorkerAsync();
            }
        }


        void ReadSettingsOnConnect(ReadSettingsMessegeItem item)
        {
           
            // Only the view model whose selected device matches the message reloads; messages for
            // other devices are ignored.
            if (SelectedDevice.DeviceNo == item.deviceNo)
            {
                ReadSettings();
            }
        }

        /// <summary>
        /// After a new operating mode is written, the old mode's tabs are removed and the settings
        /// are read again, as the status loop does when a live device changes mode.
        /// </summary>
        void OnOperatingModeChanged(OperatingModeChangedMessageItem item)
        {
            if (SelectedDevice.DeviceNo == item.Device.DeviceNo)
            {
                // The tabs are removed first. ReadSettings only starts the worker, so the read
                // finishes after this handler returns, and it is skipped if a read is already
                // running.
                WeakReferenceMessenger.Default.Send(new RemoveAllTabItemMessageItem() { DeviceNo = SelectedDevice.DeviceNo });
                ReadSettings();
            }
        }

        /// <summary>
        /// Flips IsSFLimitVisible on each call, so two calls restore the starting state.
        /// </summary>
        void UpdateSFLimitVisibility()
        {
            if (IsSFLimitVisible)
            {
                IsSFLimitVisible = false;
            }
            else
            {
                IsSFLimitVisible = true;
            }
        }
        /// <summary>
        /// Flips IsProtectionVisible on each call, in the same way as the SF limit toggle above.
        /// </summary>
        private void UpdateProtectVisibility()
        {
            if (IsProtectionVisible)
            {
                IsProtectionVisible = false;
            }
            else
            {
                IsProtectionVisible = true;
            }
        }

        /// <summary>
        /// Rebuilds the measurement table from scratch. The table is cleared, then one row is added
        /// for each simulated parameter whose DataType is not null. Each row carries the
        /// parameter's query command and name in upper case, its applicable mode and its units,
        /// with IsChecked false. Any exception is logged and leaves only the rows added so far.
        /// </summary>
        public void TableVariablesToShow()
        {
            try
            {
                SelectedDevice.Module.MeasurementsDeviceModel.TableParams.Clear();
                // Every dictionary is keyed by ParameterName. A duplicate or null name therefore
                // throws on this first build, before any row is added, and the table stays empty
                // after the catch.
                var dic = SelectedDevice.DeviceParam.SimulationParameter.ToDictionary(i => i.ParameterName, i => i.DataType);
                var commands = SelectedDevice.DeviceParam.SimulationParameter.ToDictionary(i => i.ParameterName, i => i.GetSCPICommand);
                var opeartingMode = SelectedDevice.DeviceParam.SimulationParameter.ToDictionary(i => i.ParameterName, i => i.ApplicableMode);
                var units = SelectedDevice.DeviceParam.SimulationParameter.ToDictionary(i => i.ParameterName, i => i.Units);
                foreach (var x in dic)
                {
                    if (x.Value != null)
                    {
                        string commandAttribute = "";
                        string CommandName = "";
                        string Application = "";
                        string ProductUnit = "";
                        foreach (var item in commands)
                        {
                            // All four dictionaries come from the same list, so each scan finds
                            // exactly one entry with this key, and the empty-string defaults are
                            // always replaced.
                            if (item.Key == x.Key) { commandAttribute = item.Value; CommandName = item.Key.ToString(); }
                        }
                        foreach (var item in opeartingMode)
                        {
                            if (item.Key == x.Key) { Application = item.Value; }
                        }
                        foreach (var item in units)
                        {
                            if (item.Key == x.Key) { ProductUnit = item.Value; }
                        }

                        // A null GetSCPICommand value makes ToUpper throw here, which ends the
                        // loop through the catch below with the earlier rows kept.
                        SelectedDevice.Module.MeasurementsDeviceModel.TableParams.Add(
                        new TableParameters
                        {
                            ScpiCommand = commandAttribute.ToUpper(),
                            IsChecked = false,
                            CommandName = CommandName.ToUpper(),
                            DeviceNo = SelectedDevice.DeviceNo,
                            OpeartingMode = Application,
                            Units = ProductUnit
                        }
                        );
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and the method returns normally, so
                // callers cannot tell that the table is incomplete.
                Logger.Log(Logger.LogSeverity.Error, ex.Message);
            }
        }

    }

}
