/*
 * Handles the PV simulator's source curve. It refreshes the plotted curve and its
 * maximum-power-point figures from the device, loads curves and applies operating selections. It
 * also pushes edits of curve, test type, temperature, irradiance, voltage and rated power to the
 * device. Most handlers write a set command built by SCPICommandNames.SetSCPICommand and read the
 * value back. Each stores that reply with the property's IsJustRead flag set, so the model's own
 * change event does not send it again, and then redraws the curve through the SNL or EN50530
 * fetchers. Long device work runs on Task.Run between IsLoadingMessageItem messages. The
 * real-device graph refresh also cancels the live-update loop and restarts it with a fresh token
 * source.
 */
using CommunityToolkit.Mvvm.Messaging;
using DCRegen.Controls;
using DCRegen.Models;
using DCRegen.Utility;
using DeviceCommunication;
using DeviceCommunication.Exceptions;
using DeviceCommunication.Logging;
using SimpleTCP;
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Telerik.Windows.Controls;
using static DeviceCommunication.Logging.Logger;

namespace DCRegen.ViewModel
{
    public partial class SteadyStateViewModel : ViewModelBase
    {
        /// <summary>
        /// Rereads the plotted source curve and recomputes DisplayImp, DisplayVmp, DisplayPmp,
        /// DisplayVoc and DisplayIsc. A real device is read block by block on a worker thread, with
        /// the live-update loop cancelled first and restarted afterwards. A demo device is read
        /// whole on the calling thread, and its values overwrite the existing collection entries.
        /// In Array mode a real device takes its points from getUserdefinedCurveDataPoints instead,
        /// and a demo device is left unchanged.
        /// </summary>
        private void OnRefreshGraph()
        {
            if (!SelectedDevice.IsDemoDevice)
            {
                // Everything inside runs on a thread-pool thread, so the caller returns before any
                // device traffic. Changes to the model's collection are marshalled through the
                // dispatcher below.
                Task.Run(() =>
                {
                    try
                    {
                        // Signals the live-update loop through its token. StopTaskLoopAsync is
                        // then called after a 300 ms pause. Whatever happens in between, the
                        // finally block replaces this cancelled source and calls StartTaskLoop.
                        CancelLiveUpdate.Cancel();

                        // CanDemoDeviceLoad false goes out with the loading flag before the first
                        // device command. IsLoading false is sent both at the end of the try and
                        // in finally, so the indicator is cleared even when the read throws.
                        WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = true, CanDemoDeviceLoad = false });
                        Thread.Sleep(300);
                        StopTaskLoopAsync();

                        // In Array mode the points come from getUserdefinedCurveDataPoints, and
                        // the maximum-power values are not recomputed in this method.
                        if (SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingMode.ModeEnum == PvSimOperatingModesEnum.Array)
                        {
                            getUserdefinedCurveDataPoints();
                        }
                        else
                        {
                            // Up to three attempts are made for each block's voltage string and,
                            // separately, for its current string.
                            double ReadRetryCount = 3;
                            try
                            {
                                // Points are gathered in this local collection and assigned to the
                                // model only after every block is read. A read that throws part
                                // way therefore leaves the previously plotted curve in place.
                                ObservableCollectionEx<PvSimSourceGraphParams> PvSimSourceGraphParams = new();
                                // Cleared at the start of each refresh and raised by any block
                                // whose voltage or current still fails after its third attempt, so
                                // the flag describes only this refresh.
                                SelectedDevice.Module.PVSIMDeviceModel.IsDataReadError = false;

                                // With status "clipped" (compared case-insensitively) or
                                // CanReadArrayDataChecked, the start index is written as its own
                                // command before each block's reads. Otherwise the start offset is
                                // appended to each user-defined curve data query instead.
                                if (SelectedDevice.Module.PVSIMDeviceModel.Status.ToLowerInvariant() == "clipped".ToLowerInvariant() || CanReadArrayDataChecked)
                                {
                                    // The curve is read as 41 blocks of 25 points, so at most 1025
                                    // values. Block i starts at i*25, which means block 40 starts
                                    // at 1000.
                                    for (int i = 0; i < 41; i++)
                                    {
                                        string[] Voltage1 = new string[25];
                                        string[] Current = new string[25];

                                        // Sets the start index for the two reads that follow. For
                                        // example, i = 3 writes 75, and the voltage and current
                                        // replies then cover points 75 to 99.
                                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimCurveDataIndex, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + (i * 25).ToString());
                                        Thread.Sleep(3);
                                        // j runs 1, 2, 3; a successful, correctly sized reply
                                        // leaves the loop at the first try.
                                        for (int j = 1; j <= ReadRetryCount; j++)
                                        {
                                            try
                                            {
                                                Voltage1 = ReadValue.ReadString(SelectedDevice, CommandNames.PvSimCurveVoltageData).Split(',');
                                                // A reply with other than 25 values counts as a
                                                // failed attempt and is retried. The one exception
                                                // is the final block, which may hold 24 values,
                                                // giving 1000 + 24 = 1024 points in a full curve.
                                                if (Voltage1.Count() != 25)
                                                {
                                                    if (!(Voltage1.Count() == 24 && i == 40))
                                                    {
                                                        throw new Exception("Voltage data count is not equal to 25");
                                                    }

                                                }
                                                break;
                                            }
                                            catch (Exception e1)
                                            {
                                                Logger.Log(LogSeverity.Error, e1.Message);
                                                // On the third failure the flag is raised and the
                                                // loop ends. Voltage1 keeps whatever it last held,
                                                // which may be a short split reply rather than the
                                                // null-filled array.
                                                if (j == ReadRetryCount)
                                                {
                                                    SelectedDevice.Module.PVSIMDeviceModel.IsDataReadError = true;
                                                    break;
                                                }
                                            }
                                        }

                                        Thread.Sleep(5);
                                        // Same rule for the current block: 25 values, or 24 in
                                        // block 40, within three attempts.
                                        for (int j = 1; j <= ReadRetryCount; j++)
                                        {
                                            try
                                            {
                                                Current = ReadValue.ReadString(SelectedDevice, CommandNames.PvSimCurveCurrentData).Split(',');
                                                if (Current.Count() != 25)
                                                {
                                                    if (!(Current.Count() == 24 && i == 40))
                                                    {
                                                        throw new Exception("Current data count is not equal to 25");
                                                    }
                                                }

                                                break;
                                            }
                                            catch (Exception el)
                                            {
                                                Logger.Log(LogSeverity.Error, el.Message);
                                                if (j == ReadRetryCount)
                                                {
                                                    SelectedDevice.Module.PVSIMDeviceModel.IsDataReadError = true;
                                                    break;
                                                }
                                            }
                                        }

                                        Thread.Sleep(5);
                                        // The live measurement values are refreshed once per block
                                        // while the loop that normally updates them is stopped.
                                        // Voltage is rounded to 2 decimals, current to 3 and the
                                        // MPPT value to 2.
                                        SelectedDevice.Module.Volt.Measurement = Math.Round(ReadValue.ReadDouble(SelectedDevice, CommandNames.MeasVoltage), 2);

                                        Thread.Sleep(1);
                                        SelectedDevice.Module.Curr.Measurement = Math.Round(ReadValue.ReadDouble(SelectedDevice, CommandNames.MeasCurrent), 3);

                                        Thread.Sleep(1);

                                        // Measured power is divided by ReferenceIrradiance, the
                                        // same divisor used for each curve point's Power and for
                                        // DisplayPmp, so the three share one scale.
                                        SelectedDevice.Module.Power.Measurement = Math.Round(ReadValue.ReadDouble(SelectedDevice, CommandNames.MeasPower) / ReferenceIrradiance, 3); ;

                                        Thread.Sleep(1);
                                        SelectedDevice.Module.PVSIMDeviceModel.Mppt.Value = Math.Round(ReadValue.ReadDouble(SelectedDevice, CommandNames.PvSimMeasMppt), 2);

                                        Thread.Sleep(5);
                                        try
                                        {
                                            // Iterates over the voltage count. A current array
                                            // shorter than that throws IndexOutOfRangeException,
                                            // and a text that does not parse throws
                                            // FormatException. Either is rethrown to the outer
                                            // catch, which logs it without assigning the new
                                            // collection.
                                            for (int k = 0; k < Voltage1.Length; k++)
                                            {
                                                // Invariant culture parses a decimal point
                                                // regardless of regional settings. For example, 400
                                                // V and 10 A with ReferenceIrradiance 1000 give
                                                // Power 4.
                                                double volt = Convert.ToDouble(Voltage1[k], CultureInfo.InvariantCulture), cur = Convert.ToDouble(Current[k], CultureInfo.InvariantCulture), power = volt * cur / ReferenceIrradiance;
                                                PvSimSourceGraphParams.Add(new()
                                                {
                                                    Voltage = volt,
                                                    Current = cur,
                                                    Power = power
                                                });
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            throw;
                                        }
                                    }
                                }
                                else
                                {
                                    // In this branch no index command is written and there are no
                                    // retries or count checks. The offset s*25 is passed with each
                                    // query, and each block adds as many points as its voltage
                                    // reply holds.
                                    for (int s = 0; s < 41; s++)
                                    {
                                        Thread.Sleep(3);
                                        string[] Voltages = ReadValue.ReadStringCommandAppend(SelectedDevice, CommandNames.PvSimUserdefinedCurveVoltageData, (s * 25).ToString()).Split(',');
                                        Thread.Sleep(5);
                                        string[] Currents = ReadValue.ReadStringCommandAppend(SelectedDevice, CommandNames.PvSimUserdefinedCurveCurrentData, (s * 25).ToString()).Split(',');
                                        Thread.Sleep(3);
                                        for (int k = 0; k < Voltages.Length; k++)
                                        {
                                            double volt = Convert.ToDouble(Voltages[k], CultureInfo.InvariantCulture), cur = Convert.ToDouble(Currents[k], CultureInfo.InvariantCulture), power = volt * cur / ReferenceIrradiance;
                                            PvSimSourceGraphParams.Add(new()
                                            {
                                                Voltage = volt,
                                                Current = cur,
                                                Power = power
                                            });
                                        }
                                    }
                                }
                                // Dispatcher.Invoke blocks this worker until the UI thread has
                                // swapped in the new collection, so the scan below reads the
                                // points just built.
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection = PvSimSourceGraphParams;
                                });

                                // Maximum power point: the point with the largest voltage ×
                                // current wins, compared strictly, so on a tie the earlier point
                                // stays. (30 V, 8 A) = 240 beats (35 V, 6 A) = 210, giving Vmp 30
                                // and Imp 8. If no product exceeds 0, Imp and Vmp keep their
                                // previous values and Pmp becomes 0.
                                double maxPower = 0;
                                for (int i = 0; i < SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection.Count; i++)
                                {
                                    var v = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[i].Voltage;
                                    var c = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[i].Current;
                                    if (maxPower < (c * v))
                                    {
                                        maxPower = c * v;
                                        DisplayImp = Math.Round(c, 2);
                                        DisplayVmp = Math.Round(v, 2);
                                    }
                                }

                                // Pmp comes from the unrounded best product divided by
                                // ReferenceIrradiance, then rounded to 2 decimals. Imp and Vmp are
                                // the rounded coordinates of that point.
                                DisplayPmp = Math.Round(maxPower / ReferenceIrradiance, 2);
                                // Voc is taken from the first point's voltage and Isc from the
                                // last point's current, so both depend on the order in which the
                                // device returns the curve.
                                DisplayVoc = Math.Round(SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection.FirstOrDefault().Voltage, 2);
                                DisplayIsc = Math.Round(SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection.LastOrDefault().Current, 2);
                            }
                            catch (Exception e)
                            {
                                // Any failure in the block reads, parsing or the scan is logged
                                // here. The loading message and the restart of the live-update
                                // loop still follow.
                                Log(LogSeverity.Error, e.Message);
                            }
                        }
                        WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = false, CanDemoDeviceLoad = true });
                    }
                    catch (Exception e)
                    {
                        Log(LogSeverity.Error, e.Message);
                    }
                    finally
                    {
                        // A cancelled CancellationTokenSource cannot be reset, so it is disposed
                        // and replaced. The new token is stored before StartTaskLoop so the
                        // restarted loop runs on the fresh one.
                        CancelLiveUpdate.Dispose();
                        CancelLiveUpdate = new CancellationTokenSource();
                        CancelLiveUpdateToken = CancelLiveUpdate.Token;
                        StartTaskLoop();
                        WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = false, CanDemoDeviceLoad = true });
                    }
                });
            }
            else
            {
                // Demo path: no worker thread, no loading indicator and no stop of the live-update
                // loop. In Array mode nothing is read.
                if (SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingMode.ModeEnum != PvSimOperatingModesEnum.Array)
                {
                    // Each reply is read whole, without offsets, and its values overwrite existing
                    // entries in place. The collection must already hold at least as many entries
                    // as the voltage reply; any entries past that count keep their old values.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        string[] Voltage = ReadValue.ReadString(SelectedDevice, CommandNames.PvSimUserdefinedCurveVoltageData).Split(',');
                        string[] Current = ReadValue.ReadString(SelectedDevice, CommandNames.PvSimUserdefinedCurveCurrentData).Split(',');
                        for (int i = 0; i < Voltage.Length; i++)
                        {
                            SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[i].Voltage = Convert.ToDouble(Voltage[i], CultureInfo.InvariantCulture);
                            SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[i].Current = Convert.ToDouble(Current[i], CultureInfo.InvariantCulture);
                            SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[i].Power = Convert.ToDouble(Voltage[i], CultureInfo.InvariantCulture) * Convert.ToDouble(Current[i], CultureInfo.InvariantCulture) / ReferenceIrradiance;
                        }
                    });

                    // Same strict maximum-power scan and Voc/Isc rule as the real-device path, run
                    // here after the dispatcher call returns.
                    double maxPower = 0;
                    for (int i = 0; i < SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection.Count; i++)
                    {
                        var v = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[i].Voltage;
                        var c = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[i].Current;
                        if (maxPower < (c * v))
                        {
                            maxPower = c * v;
                            DisplayImp = Math.Round(c, 2);
                            DisplayVmp = Math.Round(v, 2);
                        }
                    }

                    DisplayPmp = Math.Round(maxPower / ReferenceIrradiance, 2);
                    DisplayVoc = Math.Round(SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection.FirstOrDefault().Voltage, 2);
                    DisplayIsc = Math.Round(SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection.LastOrDefault().Current, 2);
                }
            }
        }

        /// <summary>
        /// Loads the selected curve on the device and shows it. The load command is written with
        /// 1 (0 unloads, see OnArraySelectionChanged), the load state is read back, and while the
        /// curve is loaded the curve data of the selected curve type is read: SNL, EN50530 or
        /// user-defined in standard mode, the array curve in Array mode. A demo device answers the
        /// written "1", a real device "loaded". The work runs off the UI thread with the loading
        /// indicator shown.
        /// </summary>
        private void OnLoadCurve()
        {
            Task.Run(() =>
            {
                try
                {
                    WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = true, CanDemoDeviceLoad = false });
                    if (IsStandardMode)
                    {
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimCurveLoad, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + 1.ToString());
                        Thread.Sleep(300);
                        string res = ReadValue.ReadString(SelectedDevice, CommandNames.PvsimCurveLoad);
                        // CurveState and IsCurveLoaded receive the same result. Any reply other
                        // than the expected text for this device kind, compared after
                        // lower-casing, gives false. The curve-type reads below run either way.
                        CurveState = res.ToLowerInvariant() == (SelectedDevice.IsDemoDevice ? "1" : "loaded");
                        SelectedDevice.Module.PVSIMDeviceModel.IsCurveLoaded = CurveState;

                        // For EN50530 the coefficients are read before the curve data.
                        if (SelectedDevice.Module.PVSIMDeviceModel.PvSimSelectedCurveType.ModeEnum == PvSimCurveTypeEnum.EN50530)
                        {
                            getStandardCoefficients();
                            getEn50530Data();
                        }
                        else if (SelectedDevice.Module.PVSIMDeviceModel.PvSimSelectedCurveType.ModeEnum == PvSimCurveTypeEnum.Userdefined)
                        {
                            ReadUserDefinedCurveData();
                        }
                        else
                        {
                            ReadSNLData();
                        }
                    }
                    else
                    {
                        // Outside standard mode the array curve is read from the device instead.
                        LoadArrayfromdevice();
                    }
                }
                catch (Exception e)
                {
                    Log(LogSeverity.Error, e.Message);
                }
                finally
                {
                    // Clears the loading indicator whether the load succeeded or threw.
                    WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = false, CanDemoDeviceLoad = true });
                }
            });
        }

        /// <summary>
        /// Takes the EN50530 configuration the device holds into the steady-state curve: the
        /// coefficients and the rated values are read back (getSavedEN50530Data) and the curve is
        /// redrawn.
        /// </summary>
        private void LoadENCoefficients()
        {
            Task.Run(() =>
            {
                try
                {
                    WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = true, CanDemoDeviceLoad = false });
                    getSavedEN50530Data();
                    getEN50530Curve();
                }
                catch (Exception e)
                {
                    Log(LogSeverity.Error, e.Message);
                }
                finally
                {
                    WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem() { IsLoading = false, CanDemoDeviceLoad = true });
                }
            });
        }

        /// <summary>
        /// Asks the device view to build the EN50530 MPPT test view for this device. It is sent
        /// once per view model; MPPTInstanceCreated records that it was sent.
        /// </summary>
        private void InitMPPTTest()
        {
            WeakReferenceMessenger.Default.Send(new CreateMPPTInstance() { Device = SelectedDevice });
            MPPTInstanceCreated = true;
        }

        /// <summary>
        /// Sends the PV operating type (steady state or profiles), the operating mode (standard or
        /// array) and the curve type chosen in the PV view, then reads the settings again, which
        /// shows the matching view and opens the PROFILE tab for profiles. The operating type goes
        /// as its number; the mode and curve type go by name to a demo device and by number to a
        /// real one, as Initialize reads them back.
        /// </summary>
        private void OnApplyPvSimSelection()
        {
            try
            {
                var pvSim = SelectedDevice.Module.PVSIMDeviceModel;
                // The operating type is always sent as its enum number, for demo and real devices
                // alike.
                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimTypeSelection, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + (int)pvSim.PvSimOperatingType.ModeEnum);
                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimModeSelection, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + (SelectedDevice.IsDemoDevice ? pvSim.PvSimOperatingMode.Name : ((int)pvSim.PvSimOperatingMode.ModeEnum).ToString()));
                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimSelectedCurveType, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + (SelectedDevice.IsDemoDevice ? pvSim.PvSimSelectedCurveType.Name : ((int)pvSim.PvSimSelectedCurveType.ModeEnum).ToString()));
                // Cleared before ReadSettings, so the profile view counts as not loaded when the
                // settings are read back.
                pvSim.ProfileViewLoaded = false;
                ReadSettings();
            }
            catch (Exception ee)
            {
                // A failure in any of the three writes or in ReadSettings skips the remaining
                // steps and is logged as a warning.
                Log(LogSeverity.Warning, "Error While PvSim Selection Applied - " + ee.Message);
            }
        }

        /// <summary>
        /// Sends the source curve chosen in the steady-state view and reads the selection back,
        /// then reads the new curve's data. A demo device takes the bare name, a real device the
        /// trimmed name in quotes. IsJustRead marks a selection that came from the device, so it
        /// is not sent again.
        /// </summary>
        private void SourceSelectedCurveType_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change of Name causes device traffic; other property changes on the selection
            // object, including IsJustRead, are ignored.
            if (e.PropertyName == "Name")
            {
                if (!SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedCurveType.IsJustRead && SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedCurveType.Name != null)
                {
                    try
                    {
                        if (SelectedDevice.IsDemoDevice)
                        {
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimCurveSelection, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedCurveType.Name);
                        }
                        else
                        {
                            // A real device gets the trimmed name in double quotes; no escaping is
                            // applied to quotes inside the name.
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimCurveSelection, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " \"" + SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedCurveType.Name.Trim() + "\"");
                        }
                        string res = ReadValue.ReadString(SelectedDevice, CommandNames.PvsimCurveSelection);
                        // Set before Name is assigned because that assignment raises this handler
                        // again. The nested call sees the flag, sends nothing and clears it at its
                        // end.
                        SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedCurveType.IsJustRead = true;
                        // The reply is matched to the first AvailableCurveList entry that contains
                        // it, ignoring case, so a reply naming only part of an entry still selects
                        // it. No match yields null, which makes SourceCurveSelected false.
                        SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedCurveType.Name = SelectedDevice.Module.PVSIMDeviceModel.AvailableCurveList.FirstOrDefault(x => x.ToLowerInvariant().Contains(res.ToLowerInvariant()));
                        SelectedDevice.Module.PVSIMDeviceModel.SourceCurveSelected = SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedCurveType.Name != null;

                        // The data read follows the curve type, not the chosen curve name:
                        // user-defined data for Userdefined, SNL data for any other type.
                        if (SelectedDevice.Module.PVSIMDeviceModel.PvSimSelectedCurveType.ModeEnum == PvSimCurveTypeEnum.Userdefined)
                        {
                            ReadUserDefinedCurveData();
                        }
                        else
                        {
                            ReadSNLData();
                        }
                    }
                    catch (Exception ee)
                    {
                        Log(LogSeverity.Warning, "Error While PvSim Source Curve Property Changed - " + ee.Message);
                    }
                }
                // Cleared on every Name change, so a flag set after a device read guards only the
                // single change it precedes.
                SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedCurveType.IsJustRead = false;
            }
        }

        /// <summary>
        /// Sends the EN50530 test type chosen in the steady-state view (Static or Dynamic) and
        /// reads it back; the device may answer with the code (0 Static, 1 Dynamic) or the name.
        /// The parameters of that test type are then read and the curve is redrawn.
        /// </summary>
        private void SourceSelectedTestType_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Name")
            {
                if (!SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedTestType.IsJustRead && SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedTestType.Name != null)
                {
                    try
                    {
                        // The test-type name is sent as it stands, without the quoting used for
                        // curve names.
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvSimSourceENCurveTestType, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedTestType.Name);
                        string res = ReadValue.ReadString(SelectedDevice, CommandNames.PvSimSourceENCurveTestType);
                        string testlist = "";
                        // The reply may be a code or a name: "0" or "static" maps to STATIC, and
                        // "1" or "dynamic" maps to DYNAMIC, ignoring case. Any other reply leaves
                        // testlist empty.
                        if (res == "0" || res.ToLowerInvariant() == PvSimTestTypeEnum.STATIC.ToString().ToLowerInvariant())
                        {
                            testlist = PvSimTestTypeEnum.STATIC.ToString();
                        }
                        else if (res == "1" || res.ToLowerInvariant() == PvSimTestTypeEnum.DYNAMIC.ToString().ToLowerInvariant())
                        {
                            testlist = PvSimTestTypeEnum.DYNAMIC.ToString();
                        }
                        SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedTestType.IsJustRead = true;
                        // Matched case-insensitively against the TestType list, and the first
                        // entry containing the mapped name is taken.
                        SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedTestType.Name = SelectedDevice.Module.PVSIMDeviceModel.TestType.FirstOrDefault(x => x.ToUpperInvariant().Contains(testlist.ToUpperInvariant()));

                        // The test type's parameters are read before the curve is redrawn.
                        getEN50530TestTypeParameters();
                        getEN50530Curve();
                    }
                    catch (Exception ee)
                    {
                        Log(LogSeverity.Warning, "Error While PvSim Test Type Property Changed - " + ee.Message);
                    }
                }
                // Reset after every Name change, including the nested one raised by the assignment
                // above.
                SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedTestType.IsJustRead = false;
            }
        }

        /// <summary>
        /// Sends the chosen irradiance profile name and takes the device's reply back into the
        /// selection. The reply is matched against AvailableIrradianceProfileList the same way
        /// curve replies are matched. It is called directly rather than filtered by property name,
        /// and a null name sends nothing.
        /// </summary>
        public void OnIrradianceProfileSelectionChanged()
        {
            try
            {
                if (!SelectedDevice.Module.PVSIMDeviceModel.SourceIrradianceProfileType.IsJustRead)
                {
                    if (SelectedDevice.Module.PVSIMDeviceModel.SourceIrradianceProfileType.Name != null)
                    {
                        try
                        {
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimProfileSelection, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.PVSIMDeviceModel.SourceIrradianceProfileType.Name);
                            string res = ReadValue.ReadString(SelectedDevice, CommandNames.PvsimProfileSelection);

                            // Set before Name is assigned, so any change handler that checks it
                            // skips sending the value again.
                            SelectedDevice.Module.PVSIMDeviceModel.SourceIrradianceProfileType.IsJustRead = true;
                            SelectedDevice.Module.PVSIMDeviceModel.SourceIrradianceProfileType.Name = SelectedDevice.Module.PVSIMDeviceModel.AvailableIrradianceProfileList.FirstOrDefault(x => x.ToLowerInvariant().Contains(res.ToLowerInvariant()));
                        }
                        catch (Exception ee)
                        {
                            // A failed write or read stops here with only its message copied to a
                            // local. It is neither logged nor passed to the outer catch, and the
                            // flag is still cleared below.
                            string e = ee.Message;
                        }
                    }
                }
                SelectedDevice.Module.PVSIMDeviceModel.SourceIrradianceProfileType.IsJustRead = false;
            }
            catch (Exception e)
            {
                Log(LogSeverity.Error, e.Message);
            }
        }

        /// <summary>
        /// Sends a changed curve temperature, stores the device's reply and redraws the curve. A
        /// curve type named SNL gets corrected SNL points; any other type gets the EN50530 curve.
        /// </summary>
        private void CurveTemperature_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "Value")
                {
                    if (!SelectedDevice.Module.PVSIMDeviceModel.CurveTemperature.IsJustRead)
                    {
                        try
                        {
                            // Invariant culture keeps a decimal point in the command whatever the
                            // regional settings, e.g. 25.5 rather than 25,5.
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimSourceTemp, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.PVSIMDeviceModel.CurveTemperature.Value.ToString(CultureInfo.InvariantCulture));
                            // Assigning the readback raises this handler again; with the flag set,
                            // that nested call skips the write and clears the flag.
                            SelectedDevice.Module.PVSIMDeviceModel.CurveTemperature.IsJustRead = true;
                            SelectedDevice.Module.PVSIMDeviceModel.CurveTemperature.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSourceTemp);

                            // get latest data
                            if (SelectedDevice.Module.PVSIMDeviceModel.PvSimSelectedCurveType.Name.ToLowerInvariant() == "SNL".ToLowerInvariant())
                            {
                                getCorrectedSNLPoints();
                            }
                            else
                            {
                                getEN50530Curve();
                            }
                        }
                        catch (Exception ee)
                        {
                            // A failed write or read, or a null curve type name, is logged here as
                            // a warning, and the flag is still cleared below.
                            Log(LogSeverity.Warning, "Error While PvSim CurveTemperature Property Changed - " + ee.Message);
                        }
                    }
                    SelectedDevice.Module.PVSIMDeviceModel.CurveTemperature.IsJustRead = false;
                }

            }
            catch (Exception ee)
            {
                Logger.Log(LogSeverity.Error, ee.Message);
            }
        }

        /// <summary>
        /// Same write, readback and redraw sequence as the temperature handler, applied to the
        /// irradiance value with its own command and guard flag.
        /// </summary>
        private void CurveIrradiance_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "Value")
                {
                    if (!SelectedDevice.Module.PVSIMDeviceModel.CurveIrradiance.IsJustRead)
                    {
                        try
                        {
                            // Sent with invariant culture, like the temperature value.
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimSourceIrradiance, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.PVSIMDeviceModel.CurveIrradiance.Value.ToString(CultureInfo.InvariantCulture));
                            SelectedDevice.Module.PVSIMDeviceModel.CurveIrradiance.IsJustRead = true;

                            // Stored with the flag set, so the change this raises is not sent
                            // back.
                            SelectedDevice.Module.PVSIMDeviceModel.CurveIrradiance.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSourceIrradiance);

                            if (SelectedDevice.Module.PVSIMDeviceModel.PvSimSelectedCurveType.Name.ToLowerInvariant() == "SNL".ToLowerInvariant())
                            {
                                getCorrectedSNLPoints();
                            }
                            else
                            {
                                getEN50530Curve();
                            }
                        }
                        catch (Exception ee)
                        {
                            // A failed write or read, or a null curve type name, is logged as a
                            // warning, and the flag is still cleared below.
                            Log(LogSeverity.Warning, "Error While PvSim CurveIrradiance Property Changed - " + ee.Message);
                        }
                    }
                    SelectedDevice.Module.PVSIMDeviceModel.CurveIrradiance.IsJustRead = false;
                }

            }
            catch (Exception ee)
            {
                Logger.Log(LogSeverity.Error, ee.Message);
            }
        }
        /// <summary>
        /// Fires for any property change of a voltage option item, with no property-name filter.
        /// Changes made while SourceVoltage.IsJustRead is set, as setRatedVolt does, are skipped,
        /// and the flag is cleared on the way out.
        /// </summary>
        private void PvSimVoltageModes_ItemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                if (!SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.IsJustRead)
                {
                    // The sender must be a RadNumericUpDownOptionItem. Any other sender gives null
                    // here, and the resulting exception is logged by the catch below.
                    string voltSettings = (sender as RadNumericUpDownOptionItem).Text;

                    // A checked option matching the sender's text (ignoring case) moves its value
                    // into SourceVoltage. Positions 0, 1 and 2 are tried in order. Setting
                    // SourceVoltage raises SourceVoltage_PropertyChanged, which sends the rated
                    // voltage.
                    if (PvSimVoltageModes[0].IsChecked && voltSettings.ToLower() == PvSimVoltageModes[0].Text.ToLower())
                    {
                        SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.Value = Convert.ToDouble(PvSimVoltageModes[0].Value);
                    }
                    else if (PvSimVoltageModes[1].IsChecked && voltSettings.ToLower() == PvSimVoltageModes[1].Text.ToLower())
                    {
                        SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.Value = Convert.ToDouble(PvSimVoltageModes[1].Value);
                    }
                    else if (PvSimVoltageModes[2].IsChecked && voltSettings.ToLower() == PvSimVoltageModes[2].Text.ToLower())
                    {
                        SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.Value = Convert.ToDouble(PvSimVoltageModes[2].Value);
                    }
                    else
                    {
                        // An unchecked sender feeds a limit instead: option 0 goes into
                        // EN50530MaxVolt and option 2 into EN50530MinVolt. An unchecked option 1
                        // changes nothing.
                        if (voltSettings.ToLower() == PvSimVoltageModes[0].Text.ToLower())
                        {
                            SelectedDevice.Module.PVSIMDeviceModel.EN50530MaxVolt.Value = Convert.ToDouble(PvSimVoltageModes[0].Value);
                        }
                        else if (voltSettings.ToLower() == PvSimVoltageModes[2].Text.ToLower())
                        {
                            SelectedDevice.Module.PVSIMDeviceModel.EN50530MinVolt.Value = Convert.ToDouble(PvSimVoltageModes[2].Value);
                        }
                    }
                }
                SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.IsJustRead = false;
            }
            catch (Exception ee)
            {
                Log(LogSeverity.Error, ee.Message);
            }
        }

        /// <summary>
        /// Sends the rated voltage and takes the readback into SourceVoltage. It then redraws the
        /// curve: corrected SNL points for a curve type named SNL, otherwise the steady-state or
        /// the profile EN50530 curve according to the operating type.
        /// </summary>
        private void SourceVoltage_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.IsJustRead)
                {
                    try
                    {
                        // The value goes with invariant culture, so the decimal separator is
                        // always a point.
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimSourceENCurveRatedVolt, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.Value.ToString(CultureInfo.InvariantCulture));
                        SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.IsJustRead = true;

                        double val = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSourceENCurveRatedVolt);
                        // Assigning the readback raises this handler again; the flag set above
                        // makes that nested call skip the write.
                        SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.Value = val;

                        if (SelectedDevice.Module.PVSIMDeviceModel.PvSimSelectedCurveType.Name.ToLowerInvariant() == "SNL".ToLowerInvariant())
                        {
                            getCorrectedSNLPoints();
                        }
                        else if (SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingType.ModeEnum == PvSimOperatingTypesEnum.SteadyState)
                        {
                            getEN50530Curve();
                        }
                        else
                        {
                            getProfileEN50530Curve();
                        }
                    }
                    catch (Exception ee)
                    {
                        // A failed write or read, or a null curve type name, is logged as a
                        // warning, and the flag is still cleared below.
                        Log(LogSeverity.Warning, "Error While Rated Voltage Property Changed - " + ee.Message);
                    }
                }
                SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.IsJustRead = false;
            }
        }

        /// <summary>
        /// Copies SourceVoltage into the checked option labelled "Max (V)", "Rated (V)" or "Min
        /// (V)" at positions 0, 1 and 2, trying them in that order. The flag is raised first, so
        /// the option's change event does not write the value back into SourceVoltage.
        /// PvSimVoltageModes_ItemPropertyChanged clears it.
        /// </summary>
        private void setRatedVolt()
        {
            {
                SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.IsJustRead = true;
                // Both position and label must match. An option list in another order or with
                // other labels updates nothing.
                if (PvSimVoltageModes[0].IsChecked && "Max (V)".ToLower() == PvSimVoltageModes[0].Text.ToLower())
                {
                    SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.IsJustRead = true;
                    PvSimVoltageModes[0].Value = SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.Value;
                }
                else
                if (PvSimVoltageModes[1].IsChecked && "Rated (V)".ToLower() == PvSimVoltageModes[1].Text.ToLower())
                {
                    SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.IsJustRead = true;
                    PvSimVoltageModes[1].Value = SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.Value;
                }
                else
                if (PvSimVoltageModes[2].IsChecked && "Min (V)".ToLower() == PvSimVoltageModes[2].Text.ToLower())
                {
                    SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.IsJustRead = true;
                    PvSimVoltageModes[2].Value = SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.Value;
                }
            }
        }

        /// <summary>
        /// A power-level change redraws the curve without sending anything: corrected SNL points
        /// for a curve type named SNL, otherwise the steady-state or profile EN50530 curve by
        /// operating type.
        /// </summary>
        private void SelectedPowerLevel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.PVSIMDeviceModel.SelectedPowerLevel.IsJustRead)
                {
                    SelectedDevice.Module.PVSIMDeviceModel.SourceRatedPower.Value = SelectedDevice.Module.PVSIMDeviceModel.SourceRatedPower.Value;

                    if (SelectedDevice.Module.PVSIMDeviceModel.PvSimSelectedCurveType.Name.ToLowerInvariant() == "SNL".ToLowerInvariant())
                    {
                        getCorrectedSNLPoints();
                    }
                    else
                    {
                        if (SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingType.ModeEnum == PvSimOperatingTypesEnum.SteadyState)
                        {
                            getEN50530Curve();
                        }
                        else
                        {
                            getProfileEN50530Curve();
                        }

                    }

                }
                // Cleared after every Value change, so the guard set by a rollback in
                // UpdatePVSimSourceRatedPower covers just that one change.
                SelectedDevice.Module.PVSIMDeviceModel.SelectedPowerLevel.IsJustRead = false;
            }
        }

        /// <summary>
        /// Edits of the displayed rated power go through UpdatePVSimSourceRatedPower with false, so
        /// a settings-conflict reply never rolls the power level back for them.
        /// </summary>
        private void SourceRatedPowerDisplay_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.PVSIMDeviceModel.SourceRatedPowerDisplay.IsJustRead)
                {
                    try
                    {
                        // Any write or readback failure inside is logged below as a warning.
                        UpdatePVSimSourceRatedPower(false);
                    }
                    catch (Exception ee)
                    {
                        Log(LogSeverity.Warning, "Error SourceRatedPowerDisplay_PropertyChanged - " + ee.Message);
                    }
                }
                SelectedDevice.Module.PVSIMDeviceModel.SourceRatedPowerDisplay.IsJustRead = false;
            }
        }

        /// <summary>
        /// Passes true so that a settings-conflict reply restores the last accepted power level.
        /// The guard checks SelectedPowerLevel.IsJustRead, the flag that this rollback sets.
        /// </summary>
        private void SourceRatedPowerLevel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.PVSIMDeviceModel.SelectedPowerLevel.IsJustRead)
                {
                    try
                    {
                        UpdatePVSimSourceRatedPower(true);
                    }
                    catch (Exception ee)
                    {
                        Log(LogSeverity.Warning, "Error SourceRatedPowerLevel_PropertyChanged - " + ee.Message);
                    }

                }
                SelectedDevice.Module.PVSIMDeviceModel.SelectedPowerLevel.IsJustRead = false;
            }
        }

        /// <summary>
        /// Builds the rated power from the display value and the power level and writes it. If the
        /// device accepts it, the value read back goes into SourceRatedPower and
        /// SourceRatedPowerDisplay. The curve is then redrawn and the profile side is notified by
        /// DeviceNo.
        /// </summary>
        private void UpdatePVSimSourceRatedPower(bool isSelectedPowLevel)
        {
            double sendingValue = 0;

            // The formula depends on the test type: the steady-state selection in steady state,
            // the profile selection otherwise. A name containing "dynamic" sends the display value
            // unchanged.
            if (SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingType.ModeEnum == PvSimOperatingTypesEnum.SteadyState)
            {
                if (SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedTestType.Name.ToLowerInvariant().Contains("dynamic".ToLowerInvariant()))
                {
                    sendingValue = SelectedDevice.Module.PVSIMDeviceModel.SourceRatedPowerDisplay.Value;
                }
                else
                {
                    // Otherwise the level is a percentage of the display value; level 50 with
                    // display 4000 sends 2000.
                    sendingValue = ((SelectedDevice.Module.PVSIMDeviceModel.SelectedPowerLevel.Value / 100) * SelectedDevice.Module.PVSIMDeviceModel.SourceRatedPowerDisplay.Value);
                }
            }
            else
            {
                if (SelectedDevice.Module.PVSIMDeviceModel.ProfileSelectedTestType.Name.ToLowerInvariant().Contains("dynamic".ToLowerInvariant()))
                {
                    sendingValue = SelectedDevice.Module.PVSIMDeviceModel.SourceRatedPowerDisplay.Value;
                }
                else
                {
                    sendingValue = ((SelectedDevice.Module.PVSIMDeviceModel.SelectedPowerLevel.Value / 100) * SelectedDevice.Module.PVSIMDeviceModel.SourceRatedPowerDisplay.Value);
                }
            }

            // Rounded to 3 decimals and formatted with invariant culture, e.g. 1234.5678 is sent
            // as 1234.568.
            sendingValue = Math.Round(sendingValue, 3);
            SimpleOperationResult x = SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimSourceENCurveRatedPower, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + sendingValue.ToString(CultureInfo.InvariantCulture));

            // Only a failed write whose error message contains "1:Settings Conflict" takes the
            // else branch. Success and every other failure both go on to the readback.
            if (x.IsOperationSuccessful || !x.ErrorMessage.Contains("1:Settings Conflict"))
            {
                // Records the level the device has accepted; it is the value restored after a
                // later conflict.
                PvSimPrevPowLevel = SelectedDevice.Module.PVSIMDeviceModel.SelectedPowerLevel.Value;
                SelectedDevice.Module.PVSIMDeviceModel.SourceRatedPower.IsJustRead = true;
                // SourceRatedPower's flag is raised before the readback is assigned, so its change
                // handler does not send the value again.
                double retValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSourceENCurveRatedPower);
                SelectedDevice.Module.PVSIMDeviceModel.SourceRatedPower.Value = retValue;

                if (!(SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingType.ModeEnum == PvSimOperatingTypesEnum.SteadyState ? SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedTestType.Name : SelectedDevice.Module.PVSIMDeviceModel.ProfileSelectedTestType.Name).ToLowerInvariant().Contains("dynamic".ToLowerInvariant()))
                {
                    SelectedDevice.Module.PVSIMDeviceModel.SourceRatedPowerDisplay.IsJustRead = true;
                    // For non-dynamic tests the display is rebuilt from the device's value: a
                    // readback of 2000 at level 50 shows 4000. A level of 0 divides by zero, which
                    // in double arithmetic gives infinity or NaN rather than an exception.
                    SelectedDevice.Module.PVSIMDeviceModel.SourceRatedPowerDisplay.Value = (retValue) / (SelectedDevice.Module.PVSIMDeviceModel.SelectedPowerLevel.Value / 100);
                }
                else
                {
                    SelectedDevice.Module.PVSIMDeviceModel.SourceRatedPowerDisplay.IsJustRead = true;
                    // Dynamic tests show the readback directly, matching the unscaled value that
                    // was sent.
                    SelectedDevice.Module.PVSIMDeviceModel.SourceRatedPowerDisplay.Value = retValue;
                }

                // get latest data
                if (SelectedDevice.Module.PVSIMDeviceModel.PvSimSelectedCurveType.Name.ToLowerInvariant() == "SNL".ToLowerInvariant())
                {
                    getCorrectedSNLPoints();
                }
                else
                {
                    if (SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingType.ModeEnum == PvSimOperatingTypesEnum.SteadyState)
                    {
                        getEN50530Curve();
                    }
                    else
                    {
                        getProfileEN50530Curve();
                    }
                }
                // Sent only after the readback and the redraw have completed.
                WeakReferenceMessenger.Default.Send(new UpdateEN50530DatainProfile() { DeviceNo = SelectedDevice.DeviceNo });

            }
            else
            {
                // On a conflict, only a power-level edit is undone, and only when the level moved
                // from the last accepted value. The flag is set first so handlers that check
                // SelectedPowerLevel.IsJustRead do not treat the restore as a new edit.
                if (isSelectedPowLevel && SelectedDevice.Module.PVSIMDeviceModel.SelectedPowerLevel.Value != PvSimPrevPowLevel)
                {
                    SelectedDevice.Module.PVSIMDeviceModel.SelectedPowerLevel.IsJustRead = true;
                    SelectedDevice.Module.PVSIMDeviceModel.SelectedPowerLevel.Value = PvSimPrevPowLevel;
                }
            }
        }
    }
}
