/*
 * Fills the selected PV simulator model's I-V curve collections and derives the
 * maximum-power-point readouts from them. Two methods compute a 1024-point curve from the model
 * parameters (FFU, FFI, Alpha, Beta, CG, CV, CR): one for the source chart and one for the profile
 * chart. A third method reads curve points from the instrument, and a fourth scales the SNL
 * reference curve to the present irradiance and temperature. Each curve-filling method then scans
 * the finished collection for the point with the largest voltage-current product to set
 * DisplayImp, DisplayVmp and DisplayPmp, and takes DisplayVoc and DisplayIsc from the first and
 * last points. All share SelectedDevice, ReferenceIrradiance and ReferenceTemperature, and
 * getCorrectedSNLPoints needs PvSimSNLCurveGraphParamsCollection filled by createSNLCurvedata.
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
using DCRegen.Controls;

namespace DCRegen.ViewModel
{
    public partial class SteadyStateViewModel : ViewModelBase
    {
        /// <summary>
        /// Computes the source chart curve: 1024 points from the open-circuit voltage Volt down to
        /// Volt/1024, with current from an exponential term. The parameter math runs on the calling
        /// thread. Only the collection writes go to the dispatcher, through a synchronous Invoke,
        /// so the MPP scan below sees the finished points.
        /// </summary>
        private void getEN50530Curve()
        {
            // Caq shapes the exponential knee. With FFU 0.8 and FFI 0.9, Caq = -0.2 / ln(0.1) ≈
            // 0.0869. An FFI of 1 or more makes Math.Log return negative infinity or NaN.
            double Caq = ((SelectedDevice.Module.PVSIMDeviceModel.FFU.Value - 1) / Math.Log(1 - (SelectedDevice.Module.PVSIMDeviceModel.FFI.Value)));
            // Open-circuit voltage at reference conditions is SourceVoltage divided by FFU, e.g.
            // 400 / 0.8 = 500.
            double Uoc = (SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.Value / SelectedDevice.Module.PVSIMDeviceModel.FFU.Value);
            // This voltage is corrected for temperature, with Beta as a percentage per unit of
            // difference from ReferenceTemperature, and multiplied by an irradiance term built
            // from CG, CV and CR. It is used only when the test type is not static.
            double Uoc_Irr = (Uoc * (1 + (SelectedDevice.Module.PVSIMDeviceModel.Beta.Value) / 100 * (SelectedDevice.Module.PVSIMDeviceModel.CurveTemperature.Value - ReferenceTemperature)) * ((Math.Log(SelectedDevice.Module.PVSIMDeviceModel.CurveIrradiance.Value / (SelectedDevice.Module.PVSIMDeviceModel.CG.Value / ReferenceIrradiance))) * (SelectedDevice.Module.PVSIMDeviceModel.CV.Value / 100) - ((SelectedDevice.Module.PVSIMDeviceModel.CR.Value / 10000) * SelectedDevice.Module.PVSIMDeviceModel.CurveIrradiance.Value)));
            // I_irr is SourceRatedPower times ReferenceIrradiance, divided by SourceVoltage and
            // then by FFI. Both Curr and Io scale from it.
            double I_irr = ((SelectedDevice.Module.PVSIMDeviceModel.SourceRatedPower.Value * ReferenceIrradiance) / SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.Value / SelectedDevice.Module.PVSIMDeviceModel.FFI.Value);
            double Curr;
            double Volt;
            double Io;
            // The test-type name is compared case-insensitively. A null test type makes the whole
            // expression null, so it falls through to the irradiance-corrected voltage.
            if (SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedTestType?.Name.ToLowerInvariant() == "static".ToLowerInvariant())
            {
                Volt = Uoc;
            }
            else
            {
                Volt = Uoc_Irr;
            }
            // Curr is I_irr scaled linearly by CurveIrradiance/ReferenceIrradiance and by the
            // Alpha temperature coefficient, again in percent.
            Curr = I_irr * SelectedDevice.Module.PVSIMDeviceModel.CurveIrradiance.Value / ReferenceIrradiance * (1 + ((SelectedDevice.Module.PVSIMDeviceModel.Alpha.Value) / 100) * (SelectedDevice.Module.PVSIMDeviceModel.CurveTemperature.Value - ReferenceTemperature));
            // Io makes the exponential cancel Curr at open circuit. With FFI 0.9 and FFU 0.8, (1 -
            // FFI)^(1/(1 - FFU)) = 0.1^5 = 1e-5, and at Uio = Volt the term exp(1/Caq) - 1 ≈ 1e5 -
            // 1. So Iio ≈ 0 there when the temperature equals ReferenceTemperature.
            Io = (I_irr * Math.Pow((1 - SelectedDevice.Module.PVSIMDeviceModel.FFI.Value), (1 / (1 - SelectedDevice.Module.PVSIMDeviceModel.FFU.Value))) * SelectedDevice.Module.PVSIMDeviceModel.CurveIrradiance.Value) / ReferenceIrradiance;
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Number fixes the point count. Index 0 is the open-circuit end, and the voltage
                // falls by Volt/1024 per step, so index 1023 sits at Volt/1024 rather than at
                // zero.
                double Number = 1024.0;
                for (int y = 0; y < Number; y++)
                {
                    double Uio = (Volt - (Volt * (double)y / Number));
                    // Volt is NaN when its inputs are invalid, for example a non-positive
                    // irradiance inside the log. Such points are drawn at 0 V.
                    if(double.IsNaN(Uio))
                    {
                        Uio = 0;
                    }
                    // The exponent is Uio/(Volt*Caq): it equals 1/Caq at index 0 and shrinks
                    // toward zero along the sweep, so Iio approaches Curr at the low-voltage end.
                    double Iio = (Curr - Io * ((Math.Exp(Uio / (Volt * Caq)) - 1)));
                    // Negative or NaN currents are shown as 0, so points beyond open circuit never
                    // drop below the axis.
                    if(Iio <0 || double.IsNaN(Iio))
                    {
                        Iio = 0;
                    }
                    // Power is stored divided by ReferenceIrradiance, the same scaling applied to
                    // DisplayPmp below.
                    double Pio = Uio * Iio / ReferenceIrradiance;
                    // Existing points are updated in place and missing ones appended. Entries past
                    // index 1023 left from an earlier, longer fill are not touched and still take
                    // part in the MPP scan.
                    if (SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection.Count <= y)
                    {
                        SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection.Add(new PvSimSourceGraphParams()
                        {
                            Voltage = Uio,
                            Current = Iio,
                            Power = Pio
                        });
                    }
                    else
                    {
                        SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[y].Voltage = Uio;
                        SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[y].Current = Iio;
                        SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[y].Power = Pio;
                    }
                }
            });
            // The strict comparison keeps the first of equal maxima. If no product exceeds 0,
            // DisplayImp and DisplayVmp keep their previous values and DisplayPmp becomes 0.
            double MaxPower = 0;
            for (int i = 0; i < SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection.Count; i++)
            {
                double Vmpp = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[i].Voltage;
                double Impp = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[i].Current;
                if (MaxPower < Impp*Vmpp)
                {
                    MaxPower = Impp * Vmpp;
                    DisplayImp = Math.Round(Impp, 2);
                    DisplayVmp = Math.Round(Vmpp, 2);
                }

            }
            DisplayPmp = Math.Round((MaxPower / ReferenceIrradiance), 2);
            // Index 0 holds the highest voltage and the last index the lowest, so the first point
            // gives Voc and the last gives Isc. The collection holds at least 1024 entries here,
            // so neither call returns null.
            DisplayVoc = Math.Round(SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection.FirstOrDefault().Voltage, 2);
            DisplayIsc = Math.Round(SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection.LastOrDefault().Current, 2);
        }
        /// <summary>
        /// Computes the same curve as getEN50530Curve into the profile chart collection, keyed on
        /// ProfileSelectedTestType. It fills the collection directly on the calling thread, with no
        /// dispatcher call.
        /// </summary>
        private void getProfileEN50530Curve() 
        {
            double Caq = ((SelectedDevice.Module.PVSIMDeviceModel.FFU.Value - 1) / Math.Log(1 - (SelectedDevice.Module.PVSIMDeviceModel.FFI.Value)));
            double Uoc = (SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.Value / SelectedDevice.Module.PVSIMDeviceModel.FFU.Value);
            double Uoc_Irr = (Uoc * (1 + (SelectedDevice.Module.PVSIMDeviceModel.Beta.Value) / 100 * (SelectedDevice.Module.PVSIMDeviceModel.CurveTemperature.Value - ReferenceTemperature)) * ((Math.Log(SelectedDevice.Module.PVSIMDeviceModel.CurveIrradiance.Value / (SelectedDevice.Module.PVSIMDeviceModel.CG.Value / ReferenceIrradiance))) * (SelectedDevice.Module.PVSIMDeviceModel.CV.Value / 100) - ((SelectedDevice.Module.PVSIMDeviceModel.CR.Value / 10000) * SelectedDevice.Module.PVSIMDeviceModel.CurveIrradiance.Value)));
            double I_irr = ((SelectedDevice.Module.PVSIMDeviceModel.SourceRatedPower.Value * ReferenceIrradiance) / SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.Value / SelectedDevice.Module.PVSIMDeviceModel.FFI.Value);
            double Volt = 0;
            double Curr = 0;
            double Io = 0;
            if (SelectedDevice.Module.PVSIMDeviceModel.ProfileSelectedTestType?.Name.ToLowerInvariant() == "static".ToLowerInvariant())
            {
                Volt = Uoc;
            }
            else
            {
                Volt = Uoc_Irr;
            }
            Curr = I_irr * SelectedDevice.Module.PVSIMDeviceModel.CurveIrradiance.Value / ReferenceIrradiance * (1 + ((SelectedDevice.Module.PVSIMDeviceModel.Alpha.Value) / 100) * (SelectedDevice.Module.PVSIMDeviceModel.CurveTemperature.Value - ReferenceTemperature));
            Io = (I_irr * Math.Pow((1 - SelectedDevice.Module.PVSIMDeviceModel.FFI.Value), (1 / (1 - SelectedDevice.Module.PVSIMDeviceModel.FFU.Value))) * SelectedDevice.Module.PVSIMDeviceModel.CurveIrradiance.Value) / ReferenceIrradiance;
            double Number = 1024.0;
            double MaxPower ;
            for (int y = 0; y < Number; y++)
            {
                double Uio = (Volt - (Volt * (double)y / Number));
                if (double.IsNaN(Uio))
                {
                    Uio = 0;
                }
                double Iio = (Curr - Io * ((Math.Exp(Uio / (Volt * Caq)) - 1)));
                // Unlike the source curve, only NaN is replaced here. Negative currents past open
                // circuit are stored as computed and enter the MPP scan, where their negative
                // products never win.
                if (double.IsNaN(Iio))
                {
                    Iio = 0;
                }
                double Pio = Uio * Iio / ReferenceIrradiance;
                if (SelectedDevice.Module.PVSIMDeviceModel.PvSimProfileCurveGraphParamsCollection.Count <= y)
                {
                    SelectedDevice.Module.PVSIMDeviceModel.PvSimProfileCurveGraphParamsCollection.Add(new PvSimSourceGraphParams()
                    {
                        Voltage = Uio,
                        Current = Iio,
                        Power = Pio
                    });
                }
                else
                {
                    SelectedDevice.Module.PVSIMDeviceModel.PvSimProfileCurveGraphParamsCollection[y].Voltage = Uio;
                    SelectedDevice.Module.PVSIMDeviceModel.PvSimProfileCurveGraphParamsCollection[y].Current = Iio;
                    SelectedDevice.Module.PVSIMDeviceModel.PvSimProfileCurveGraphParamsCollection[y].Power = Pio;
                }
            }
            MaxPower = 0;
            for (int i = 0; i < SelectedDevice.Module.PVSIMDeviceModel.PvSimProfileCurveGraphParamsCollection.Count; i++)
            {
                double Vmpp = SelectedDevice.Module.PVSIMDeviceModel.PvSimProfileCurveGraphParamsCollection[i].Voltage;
                double Impp = SelectedDevice.Module.PVSIMDeviceModel.PvSimProfileCurveGraphParamsCollection[i].Current;
                if (MaxPower < Impp * Vmpp)
                {
                    MaxPower = Impp * Vmpp;
                    DisplayImp = Math.Round(Impp, 2);
                    DisplayVmp = Math.Round(Vmpp,2);
                }

            }
            DisplayPmp = Math.Round((MaxPower / ReferenceIrradiance),2);
            // The first and last points give Voc and Isc for the same reason as in
            // getEN50530Curve.
            DisplayVoc = Math.Round(SelectedDevice.Module.PVSIMDeviceModel.PvSimProfileCurveGraphParamsCollection.FirstOrDefault().Voltage,2);
            DisplayIsc = Math.Round(SelectedDevice.Module.PVSIMDeviceModel.PvSimProfileCurveGraphParamsCollection.LastOrDefault().Current,2);
        }
        /// <summary>
        /// Reads the curve from the device into the source collection. A real device is read in 41
        /// blocks at offsets 0, 25, …, 1000; with the last block allowed 24 values, that makes 1024
        /// points, matching the computed curves. A demo device instead overwrites existing points
        /// in place.
        /// </summary>
        private void getUserdefinedCurveDataPoints()
        {
            try
            {
                if (!SelectedDevice.IsDemoDevice)
                {
                    // Each voltage or current block read gets up to Number attempts.
                    int Number = 3;
                    try
                    {
                        // Points are gathered in a fresh collection and swapped in only after
                        // every block has been parsed. A failure partway is caught and logged
                        // below, so the chart keeps the previous curve.
                        ObservableCollectionEx<PvSimSourceGraphParams> dataCollection = new ObservableCollectionEx<PvSimSourceGraphParams>();
                        // The error flag is cleared at the start of each read and set only when a
                        // block runs out of attempts.
                        SelectedDevice.Module.PVSIMDeviceModel.IsDataReadError = false;
                        // Clipped status or CanReadArrayDataChecked selects the index-then-read
                        // protocol with retries. Otherwise the offset is sent with each read
                        // command, with no count check or retry.
                        if (SelectedDevice.Module.PVSIMDeviceModel.Status.ToLowerInvariant() == "clipped".ToLowerInvariant() || CanReadArrayDataChecked)
                        {

                            for (int i = 0; i <= 40; i++)
                            {
                                string[] voltage = new string[25];
                                string[] current = new string[25];

                                // Sets the block start offset, i * 25. The voltage and current
                                // reads that follow depend on this index being written first.
                                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimCurveDataIndex, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + ((i * 25)).ToString());
                                Thread.Sleep(3);
                                for (int j = 1; j <= Number; j++)
                                {
                                    try
                                    {
                                        voltage = ReadValue.ReadString(SelectedDevice, CommandNames.PvSimCurveVoltageData).Split(',');
                                        // A block must have 25 values; only the final block, i =
                                        // 40, may have 24. Any other count throws, so the catch
                                        // below retries.
                                        if (voltage.Count() != 25)
                                        {
                                            if (!(voltage.Count() == 24 && i==40))
                                            {
                                                throw new Exception("Voltage data count is not equal to 25");
                                            }
                                        }
                                        break;
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Log(Logger.LogSeverity.Error, ex.Message);
                                        if (j == Number)
                                        {
                                            SelectedDevice.Module.PVSIMDeviceModel.IsDataReadError = true;
                                            break;
                                        }
                                    }
                                }
                                Thread.Sleep(5);
                                for (int j = 1; j <= Number; j++)
                                {
                                    try
                                    {
                                        current = ReadValue.ReadString(SelectedDevice, CommandNames.PvSimCurveCurrentData).Split(',');
                                        if (current.Count() != 25)
                                        {
                                            if (!(current.Count() == 24 && i == 40))
                                            {
                                                throw new Exception("Current data count is not equal to 25");
                                            }
                                        }
                                        break;
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Log(Logger.LogSeverity.Error, ex.Message);
                                        if (j == Number)
                                        {
                                            SelectedDevice.Module.PVSIMDeviceModel.IsDataReadError = true;
                                            break;
                                        }
                                    }
                                }
                                Thread.Sleep(5);
                                // Live measurements are refreshed once per block, so they update
                                // 41 times during a full read. The power reading gets the same
                                // ReferenceIrradiance scaling as the curve points.
                                SelectedDevice.Module.Volt.Measurement = System.Math.Round(ReadValue.ReadDouble(SelectedDevice, CommandNames.MeasVoltage), 2);
                                Thread.Sleep(1);
                                SelectedDevice.Module.Curr.Measurement = System.Math.Round(ReadValue.ReadDouble(SelectedDevice, CommandNames.MeasCurrent), 3);
                                Thread.Sleep(1);
                                SelectedDevice.Module.Power.Measurement = System.Math.Round((ReadValue.ReadDouble(SelectedDevice, CommandNames.MeasPower) / ReferenceIrradiance), 3);
                                Thread.Sleep(1);
                                SelectedDevice.Module.PVSIMDeviceModel.Mppt.Value = System.Math.Round(ReadValue.ReadDouble(SelectedDevice, CommandNames.PvSimMeasMppt), 2);
                                Thread.Sleep(5);
                                try
                                {
                                    // Pairs voltage[j] with current[j] by index. A parse failure
                                    // is rethrown to the outer catch, which logs it and abandons
                                    // the whole read.
                                    for (int j = 0; j < voltage.Length; j++)
                                    {
                                        var voltageSingleData = Convert.ToDouble(voltage[j]);
                                        var currentSingleData = Convert.ToDouble(current[j]);
                                        var powerSingleData = voltageSingleData * currentSingleData / ReferenceIrradiance;

                                        dataCollection.Add(new PvSimSourceGraphParams()
                                        {
                                            Voltage = voltageSingleData,
                                            Current = currentSingleData,
                                            Power = powerSingleData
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
                            for (int i = 0; i <= 40; i++)
                            {
                                Thread.Sleep(3);
                                // The offset is appended to the read command itself, so no
                                // separate index write is needed.
                                var voltage = ReadValue.ReadStringCommandAppend(SelectedDevice, CommandNames.PvSimCurveVoltageDataAppend, (i * 25).ToString()).Split(',');
                                Thread.Sleep(5);
                                var current = ReadValue.ReadStringCommandAppend(SelectedDevice, CommandNames.PvSimCurveCurrentDataAppend, (i * 25).ToString()).Split(',');
                                Thread.Sleep(3);
                                // The block length comes from the voltage reply as returned, and
                                // current is indexed with the same j.
                                for (int j = 0; j < voltage.Length; j++)
                                {
                                    var voltageSingleData = Convert.ToDouble(voltage[j]);
                                    var currentSingleData = Convert.ToDouble(current[j]);
                                    var powerSingleData = voltageSingleData * currentSingleData / ReferenceIrradiance;

                                    dataCollection.Add(new PvSimSourceGraphParams()
                                    {
                                        Voltage = voltageSingleData,
                                        Current = currentSingleData,
                                        Power = powerSingleData
                                    });

                                }
                            }
                        }

                        // The collection is replaced rather than updated. The assignment runs
                        // synchronously on the dispatcher before the MPP scan reads it.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection = dataCollection;
                        });
                        double MaxPower = 0;
                        for (int i = 0; i < SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection.Count; i++)
                        {
                            double Vmpp = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[i].Voltage;
                            double Impp = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[i].Current;
                            if (MaxPower < Impp * Vmpp)
                            {
                                MaxPower = Impp * Vmpp;
                                DisplayImp = Math.Round(Impp, 2);
                                DisplayVmp = Math.Round(Vmpp, 2);
                            }

                        }
                        DisplayPmp = Math.Round((MaxPower / ReferenceIrradiance), 2);
                        // Voc and Isc come from the first and last points in the order the device
                        // returned them.
                        DisplayVoc = Math.Round(SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection.FirstOrDefault().Voltage, 2);
                        DisplayIsc = Math.Round(SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection.LastOrDefault().Current, 2);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(Logger.LogSeverity.Error, ex.Message);
                    }
                }
                else 
                {
                    // Both reads and the in-place updates run inside one synchronous dispatcher
                    // call. Only indices already present are written, so the collection must
                    // already hold at least as many points as the voltage reply; current is read
                    // at the same indices.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        string[] Voltage = ReadValue.ReadString(SelectedDevice, CommandNames.PvSimUserdefinedCurveVoltageData).Split(',');
                        string[] Current = ReadValue.ReadString(SelectedDevice, CommandNames.PvSimUserdefinedCurveCurrentData).Split(',');

                        for (int i = 0; i < Voltage.Length; i++)
                        {
                            SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[i].Voltage = Convert.ToDouble(Voltage[i]);
                            SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[i].Current = Convert.ToDouble(Current[i]);
                            SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[i].Power = Convert.ToDouble(Voltage[i]) * Convert.ToDouble(Current[i]) / ReferenceIrradiance;
                        }
                    });
                    // The MPP and Voc/Isc are derived the same way as in the other paths, from the
                    // updated collection.
                    double MaxPower = 0;
                    for (int i = 0; i < SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection.Count; i++)
                    {
                        double Vmpp = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[i].Voltage;
                        double Impp = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[i].Current;
                        if (MaxPower < Impp * Vmpp)
                        {
                            MaxPower = Impp * Vmpp;
                            DisplayImp = Math.Round(Impp, 2);
                            DisplayVmp = Math.Round(Vmpp, 2);
                        }

                    }
                    DisplayPmp = Math.Round((MaxPower / ReferenceIrradiance), 2);
                    DisplayVoc = Math.Round(SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection.FirstOrDefault().Voltage, 2);
                    DisplayIsc = Math.Round(SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection.LastOrDefault().Current, 2);
                }
            }
            catch (Exception ex)

            {
                // Any exception from the demo path, or from outside the inner try, ends up here
                // and is only logged.
                Logger.Log(Logger.LogSeverity.Error, ex.Message);
            }
        }

        /// <summary>
        /// Re-reads the eight EN50530 curve coefficients from the instrument into the model, with
        /// PVSIMConfigViewModel's read.
        /// </summary>
        private void getStandardCoefficients()
        {
            PVSIMConfigViewModel.getStandardCoefficients(SelectedDevice, ReadValue);
        }

        /// <summary>
        /// Builds the reference SNL curve (standard test conditions) from the key points Voc, Isc,
        /// Vmp and Imp read by ReadSNLData, with PVSIMConfigViewModel's single-diode fit.
        /// getCorrectedSNLPoints then scales this curve to the present irradiance and
        /// temperature.
        /// </summary>
        private void createSNLCurvedata()
        {
            try
            {
                PVSIMConfigViewModel.createSNLCurvedata(SelectedDevice);
            }
            catch (Exception ex)
            {
                // Failures while building the SNL reference are logged at Information severity
                // rather than Error, and swallowed.
                Logger.Log(Logger.LogSeverity.Information, ex.Message);
            }
        }

        /// <summary>
        /// Scales the reference SNL curve built by createSNLCurvedata to the present curve
        /// irradiance and temperature and shows it as the source curve, with the same correction
        /// as GetCorrectedSelectedCurevDataofArray: voltage by the βv temperature term and a
        /// logarithmic irradiance term (weight 0.30), current so that the power follows βp and
        /// Ee/ReferenceIrradiance. The displayed MPP, Voc and Isc are then taken from the new
        /// points.
        /// </summary>
        private void getCorrectedSNLPoints()
        {
            try
            {
                double AreaCorrectionfactor = 0.30;
                double Ee = SelectedDevice.Module.PVSIMDeviceModel.CurveIrradiance.Value;
                // Irradiance is clamped to 0..1999, as for the array curves.
                if (Ee > 1999)
                {
                    Ee = 1999;
                }
                else if (Ee < 0)
                {
                    Ee = 0;
                }
                double Temp = SelectedDevice.Module.PVSIMDeviceModel.CurveTemperature.Value;
                // SS_Bp scales voltage. If ReferenceIrradiance were 1000 and Ee 500 at
                // ReferenceTemperature, ln(500)/ln(1000) ≈ 0.8997, so SS_Bp = 1 + 0.30 × (0.8997 −
                // 1) ≈ 0.970. At reference irradiance and temperature it is exactly 1.
                double SS_Bp = (((Temp - ReferenceTemperature) * SelectedDevice.Module.PVSIMDeviceModel.βv.Value / 100) + 1) * (1 + AreaCorrectionfactor * ((Math.Log(Ee) / Math.Log(ReferenceIrradiance)) - 1));
                // SS_Correction divides the target power ratio by SS_Bp, so SS_Bp × SS_Correction
                // equals the power factor. Continuing the example, 0.5 / 0.970 ≈ 0.516, and every
                // point's voltage-current product halves.
                double SS_Correction = (((Temp - ReferenceTemperature) * SelectedDevice.Module.PVSIMDeviceModel.βp.Value / 100) + 1) * (Ee / ReferenceIrradiance) / SS_Bp;

                // The source collection is bound to the chart, so it is filled on the dispatcher
                // thread. Existing points are updated in place and missing ones appended.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    var reference = SelectedDevice.Module.PVSIMDeviceModel.PvSimSNLCurveGraphParamsCollection;
                    // Each reference point gives one output point. With an empty reference nothing
                    // is written, and the source collection keeps its old points.
                    for (int y = 0; y < reference.Count; y++)
                    {
                        double Uio = reference[y].Voltage * SS_Bp;
                        double Iio = reference[y].Current * SS_Correction;
                        // An Ee of 0 makes Math.Log return negative infinity, which can lead to
                        // NaN here; such values are drawn as 0.
                        if (double.IsNaN(Uio))
                        {
                            Uio = 0;
                        }
                        if (double.IsNaN(Iio))
                        {
                            Iio = 0;
                        }
                        double Pio = Uio * Iio / ReferenceIrradiance;
                        if (SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection.Count <= y)
                        {
                            SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection.Add(new PvSimSourceGraphParams()
                            {
                                Voltage = Uio,
                                Current = Iio,
                                Power = Pio
                            });
                        }
                        else
                        {
                            SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[y].Voltage = Uio;
                            SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[y].Current = Iio;
                            SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[y].Power = Pio;
                        }
                    }
                });

                // The MPP scan has the same tie and all-nonpositive behaviour as in
                // getEN50530Curve.
                double MaxPower = 0;
                for (int i = 0; i < SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection.Count; i++)
                {
                    double Vmpp = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[i].Voltage;
                    double Impp = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[i].Current;
                    if (MaxPower < Impp * Vmpp)
                    {
                        MaxPower = Impp * Vmpp;
                        DisplayImp = Math.Round(Impp, 2);
                        DisplayVmp = Math.Round(Vmpp, 2);
                    }
                }
                DisplayPmp = Math.Round(MaxPower / ReferenceIrradiance, 2);
                // Voc and Isc come from the first and last points, so they follow the ordering of
                // the reference collection.
                DisplayVoc = Math.Round(SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection.FirstOrDefault().Voltage, 2);
                DisplayIsc = Math.Round(SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection.LastOrDefault().Current, 2);
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, ex.Message);
            }
        }
    }
}
