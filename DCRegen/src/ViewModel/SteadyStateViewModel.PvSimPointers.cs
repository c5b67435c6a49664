/*
 * Places one marker point on a current-versus-voltage curve and one on a power-versus-voltage
 * curve, using either a simulated demo operating point or the module's live voltage and power
 * measurements. The parameterless overload reads the module's own curve collection and writes to
 * its pointer collections. The public overload does the same work on a caller-supplied curve and
 * writes to a separate pair of pointer collections. Each pointer collection is kept at one item in
 * slot 0: the first call inserts it, and later calls overwrite it in place. Every change to those
 * collections runs through Application.Current.Dispatcher.Invoke. On the demo path the method also
 * sets the Mppt value and copies the voltage marker into the Voltage and Current simulation
 * parameters as text.
 */
using DCRegen.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DCRegen.Models;
using Telerik.Windows.Controls;
using System.Windows.Threading;
using DeviceCommunication.Logging;
using DCRegen.Controls;

namespace DCRegen.ViewModel
{
    public partial class SteadyStateViewModel : Telerik.Windows.Controls.ViewModelBase
    {

        /// <summary>
        /// Moves the module's own markers. Demo devices take the point nearest a scaled copy of
        /// DisplayVmp and DisplayPmp; real devices use the measured voltage and power.
        /// </summary>
        private void GetPVSIMPointerData()
        {
            // The demo path only searches the curve for a nearby point and never interpolates. The
            // measured path interpolates between neighbouring curve points.
            if (SelectedDevice.IsDemoDevice)
            {
                Random random = new Random();
                // DemoMppt is refreshed only while the output is on, to 98.5 plus a value in [0,
                // 1), rounded to two places. That gives a value from 98.5 to 99.5. While the
                // output is off it keeps its previous value.
                if (SelectedDevice.Module.OutputState.Value == true)
                    DemoMppt = Math.Round((98.5) + random.NextDouble(), 2);

                // Scales the displayed maximum-power voltage and power by DemoMppt as a
                // percentage. For example, DisplayVmp 30 and DemoMppt 99 give demovolt 29.7.
                double demovolt = (DisplayVmp) * (DemoMppt / 100.0);
                double demoPower = (DisplayPmp) * (DemoMppt / 100.0);

                // Mppt reads 0 whenever the output is off. Otherwise it is DemoMppt, capped at
                // 100.
                if (SelectedDevice.Module.OutputState.Value == true)
                {
                    if (DemoMppt > 100)
                        SelectedDevice.Module.PVSIMDeviceModel.Mppt.Value = 100;
                    else
                        SelectedDevice.Module.PVSIMDeviceModel.Mppt.Value = DemoMppt;
                }
                else
                    SelectedDevice.Module.PVSIMDeviceModel.Mppt.Value = 0;

                // Because minv starts at 1, only curve points within 1 unit of demovolt can be
                // chosen. If none qualify, voltindex stays 0 and the first curve point is used.
                double minp = 100;
                double minv = 1;
                int voltindex = 0;

                for (int i = 0; i < SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection.Count; i++)
                {
                    if (Math.Abs(SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[i].Power - demoPower) < minp)
                        minp = Math.Abs(SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[i].Power - demoPower);
                }

                // The strict < keeps the earliest of equally close points. For example, with
                // demovolt 29.7, a point at 29.4 (0.3 away) is replaced by one at 29.8 (0.1 away).
                for (int i = 0; i < SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection.Count; i++)
                {
                    if (Math.Abs(SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[i].Voltage - demovolt) < minv)
                    {
                        minv = Math.Abs(SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[i].Voltage - demovolt);
                        voltindex = i;
                    }
                }

                foreach (var itr in SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection)
                {
                    if (Math.Round(itr.Voltage, 0) == Math.Round(demovolt, 0))
                    {
                        var volt = itr.Voltage;
                        var current = itr.Current;
                    }
                }

                // Once a marker exists it is updated in place. Invoke is synchronous, so the
                // marker and the parameters are updated before the method continues.
                if (SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollectionPointer.Count > 0)
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollectionPointer[0].Voltage = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[voltindex].Voltage;
                        SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollectionPointer[0].Current = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[voltindex].Current;
                        // ToArray()[0] needs a simulation parameter named after
                        // CommandNames.Voltage to exist; with no match it throws
                        // IndexOutOfRangeException. The same holds for Current on the next line.
                        SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.Voltage.ToString()).ToArray()[0].Value = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollectionPointer[0].Voltage.ToString();
                        SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.Current.ToString()).ToArray()[0].Value = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollectionPointer[0].Current.ToString();
                    });
                else
                {
                    // On the first call the marker is created from the chosen curve point. The
                    // simulation parameters are only written on later calls.
                    var points = new PvSimSourceGraphParams()
                    {
                        Voltage = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[voltindex].Voltage,
                        Current = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[voltindex].Current
                    };

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollectionPointer.Insert(0, points);
                    });
                }

                // The power marker uses the same voltindex as the current marker, so both markers
                // sit at one curve voltage.
                if (SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphPowerPointer.Count > 0)
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphPowerPointer[0].Voltage = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[voltindex].Voltage;
                        SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphPowerPointer[0].Power = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[voltindex].Power;
                    });
                else
                {
                    var powerPoints = new PvSimSourceGraphParams()
                    {
                        Voltage = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[voltindex].Voltage,
                        Power = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[voltindex].Power
                    };

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphPowerPointer.Insert(0, powerPoints);
                    });
                }
            }
            else
            {
                // On the measured path the markers follow the module's live voltage and power
                // readings.
                var measVolt = SelectedDevice.Module.Volt.Measurement;
                var measPower = SelectedDevice.Module.Power.Measurement;
                double diffVoltage = DisplayVoc / 1024;

                int index = 0;
                var VoltIndex = 0;
                var matchingValues = false;
                List<int> Indexes = new List<int>();
                List<bool> BoolList = new List<bool>();
                List<double> PowerList = new List<double>();
                // One pass over the curve finds both the voltage position and every segment that
                // the measured power crosses.
                for (int j = 0; j < SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection.Count; j++)
                {
                    // VoltIndex ends as the last index whose voltage is above measVolt. It is 0
                    // when no point is above it.
                    if (SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[j].Voltage > measVolt)
                        VoltIndex = j;

                    // The segment checks read index j + 1 for every j below 1023. They expect at
                    // least 1024 points; a shorter curve makes the last j + 1 read throw.
                    if (j < 1023)
                    {
                        // A segment is recorded when measPower lies strictly between Power[j] and
                        // Power[j+1], in either direction. A point exactly equal to measPower does
                        // not count as a crossing.
                        if ((SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[j].Power > measPower && SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[j + 1].Power < measPower)
                            || (SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[j].Power < measPower && SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[j + 1].Power > measPower))
                        {
                            Indexes.Add(j);
                            // BoolList stays parallel to Indexes. Each entry is true when measVolt
                            // also lies strictly inside that segment, reading from the higher
                            // voltage at j to the lower voltage at j+1.
                            var condition = ((measVolt < SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[j].Voltage) && (measVolt > SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[j + 1].Voltage));
                            matchingValues |= condition;
                            BoolList.Add(condition);
                        }

                        PowerList.Add(Math.Abs(SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[j].Power - SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[j + 1].Power));
                    }
                }

                // An empty curve leaves PowerList empty, and Min then throws
                // InvalidOperationException.
                var sorted = PowerList.Min();

                // Updates the current marker inside the dispatcher call. This way the values are
                // read and written on the same thread that owns the collection.
                if (SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollectionPointer.Count > 0)
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        var diff = Math.Abs(SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[VoltIndex].Voltage - measVolt);


                        // Interpolation needs the following point, so VoltIndex 0 and VoltIndex
                        // 1023 fall through to the raw curve point.
                        if ((VoltIndex < 1023) && VoltIndex > 0)
                        {
                            var y2 = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[VoltIndex].Voltage;
                            var y1 = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[VoltIndex + 1].Voltage;
                            var x2 = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[VoltIndex].Current;
                            var x1 = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[VoltIndex + 1].Current;
                            // Fits a straight line through (voltage, current) at VoltIndex and
                            // VoltIndex+1 and evaluates it at measVolt. For example, (20, 5) and
                            // (19, 5.5) give m = -0.5 and c = 15, so measVolt 19.4 yields current
                            // 5.3.
                            var m = (x2 - x1) / (y2 - y1);
                            var c = x2 - m * y2;
                            var y = m * measVolt + c;

                            SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollectionPointer[0].Voltage = measVolt;
                            // A negative interpolated current is clamped to 0. The marker voltage
                            // is always measVolt itself.
                            if (y > 0)
                                SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollectionPointer[0].Current = y;
                            else
                                SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollectionPointer[0].Current = 0;

                        }
                        else
                        {
                            SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollectionPointer[0].Voltage = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[VoltIndex].Voltage;
                            SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollectionPointer[0].Current = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[VoltIndex].Current;
                        }
                    });
                else
                {
                    // The first call inserts the raw curve point at VoltIndex. Interpolation
                    // starts on the next call, once slot 0 exists.
                    var points = new PvSimSourceGraphParams()
                    {
                        Voltage = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[VoltIndex].Voltage,
                        Current = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[VoltIndex].Current
                    };

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollectionPointer.Insert(0, points);
                    });
                }


                // Decides whether the power marker is placed by where measured power crosses the
                // curve (IsPowerIndex) or by the voltage position.
                bool IsPowerIndex = false;
                // Reads slot 0 after the dispatcher call above has returned, so it is populated.
                // The crossing search runs only when the current marker's voltage times current,
                // divided by ReferenceIrradiance, misses measPower by more than 1; VoltIndex must
                // also not be 0 or 1023, and at least one crossing must exist. For example, 19.4 ×
                // 5.3 with ReferenceIrradiance 1 gives 102.82, which against measPower 100 misses
                // by 2.82.
                if ((Math.Abs(SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollectionPointer[0].Voltage * SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollectionPointer[0].Current / ReferenceIrradiance - measPower) > 1) && VoltIndex != 0 && VoltIndex != 1023 && Indexes.Count > 0)
                {
                    try
                    {
                        bool allEqual = true;
                        // Uses distances from measVolt to the start voltage of each crossing
                        // segment. allEqual stays true only when every distance equals the first
                        // one, which includes the case of a single crossing.
                        var minimumvoltage = Math.Abs(SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[Indexes[0]].Voltage - measVolt);
                        List<double> minvoltage = new List<double>();
                        for (int i = 0; i < Indexes.Count; i++)
                        {
                            minvoltage.Add(Math.Abs(SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[Indexes[i]].Voltage - measVolt));
                            if (i >= 1)
                                allEqual &= (minvoltage[i] == minimumvoltage);
                        }
                        // FirstOrDefault on the true entries yields true, so IndexOf returns the
                        // first crossing that also brackets measVolt. Without such a crossing, the
                        // crossing whose start voltage is nearest measVolt wins, taking the first
                        // one on a tie.
                        if (matchingValues)
                            index = Indexes[BoolList.IndexOf(BoolList.Where(x => x).FirstOrDefault())];
                        else
                            index = Indexes[minvoltage.IndexOf(minvoltage.Min())];

                        // When all distances are equal, the last crossing overrides either choice
                        // above. With one crossing this is Indexes[0] again.
                        if (allEqual == true)
                            index = Indexes[Indexes.Count() - 1];
                        IsPowerIndex = true;
                    }
                    catch (Exception ex)
                    {
                        // Any failure while choosing a crossing is logged. The power marker then
                        // falls back to the voltage position.
                        Logger.Log(Logger.LogSeverity.Error, "Error calculating power index - " + ex.Message);
                        index = VoltIndex;
                        IsPowerIndex = false;
                    }
                }
                else
                {
                    // Without a usable crossing, the power marker follows the same curve index as
                    // the current marker.
                    index = VoltIndex;
                    IsPowerIndex = false;
                }

                // As with the current marker, an existing power marker is updated in place on the
                // dispatcher thread.
                if (SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphPowerPointer.Count > 0)
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (IsPowerIndex == true)
                        {
                            // The same bounds rule applies: index 0 and index 1023 use the raw
                            // curve point, because no following point is read.
                            if ((index < 1023) && index > 0)
                            {
                                var y2 = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[index].Voltage;
                                var y1 = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[index + 1].Voltage;
                                var x2 = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[index].Power;
                                var x1 = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[index + 1].Power;
                                // Interpolates voltage as a function of power across the crossing
                                // segment. For example, (power 100, voltage 20) and (90, 19) give
                                // m = 0.1 and c = 10, so measPower 95 gives voltage 19.5. A
                                // crossing is strict, so the two powers differ and the divisor is
                                // not zero.
                                var m = (y2 - y1) / (x2 - x1);
                                var c = y2 - m * x2;
                                var x = m * measPower + c;
                                SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphPowerPointer[0].Voltage = x;
                                SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphPowerPointer[0].Power = measPower;
                            }
                            else
                            {
                                SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphPowerPointer[0].Voltage = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[index].Voltage;
                                SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphPowerPointer[0].Power = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[index].Power;
                            }
                        }
                        else
                        {

                            // Without a power crossing, power is interpolated at measVolt along
                            // the segment that starts at index.
                            if ((index < 1023) && index > 0)
                            {
                                var y2 = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[index].Voltage;
                                var y1 = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[index + 1].Voltage;
                                var x2 = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[index].Power;
                                var x1 = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[index + 1].Power;
                                // Fits power against voltage. For example, (voltage 20, power 100)
                                // and (19, 90) give m = 10 and c = -100, so measVolt 19.5 yields
                                // power 95. A negative result is clamped to 0 below.
                                var m = (x2 - x1) / (y2 - y1);
                                var c = x2 - m * y2;
                                var x = m * measVolt + c;
                                SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphPowerPointer[0].Voltage = measVolt;
                                if (x > 0)
                                    SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphPowerPointer[0].Power = x;
                                else
                                    SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphPowerPointer[0].Power = 0;
                            }
                            else
                            {
                                SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphPowerPointer[0].Voltage = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[index].Voltage;
                                SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphPowerPointer[0].Power = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[index].Power;
                            }
                        }
                    });
                else
                {
                    // The first call inserts the raw curve point at index. Interpolated placement
                    // begins once slot 0 exists.
                    var powerPoints = new PvSimSourceGraphParams()
                    {
                        Voltage = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[index].Voltage,
                        Power = SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection[index].Power
                    };

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphPowerPointer.Insert(0, powerPoints);
                    });
                }
            }
        }

        /// <summary>
        /// Runs the same marker logic against GraphCollection and writes to PvSimVoltgaePointer and
        /// PvSimPowerPointer. The module's own curve and pointer collections are left untouched. On
        /// the demo path the caller provides the target voltage and power directly.
        /// </summary>
        public void GetPVSIMPointerData(ObservableCollectionEx<PvSimSourceGraphParams> GraphCollection, double DemoVolt, double DemoPower, double DisplayVoc)
        {
            if (SelectedDevice.IsDemoDevice)
            {
                Random random = new Random();
                if (SelectedDevice.Module.OutputState.Value == true)
                    DemoMppt = Math.Round((98.5) + random.NextDouble(), 2);

                // Unlike the parameterless overload, the demo target is taken as given and is not
                // scaled by DemoMppt. DemoMppt still drives the Mppt value below.
                double demovolt = DemoVolt;
                double demoPower = DemoPower;

                if (SelectedDevice.Module.OutputState.Value == true)
                {
                    if (DemoMppt > 100)
                        SelectedDevice.Module.PVSIMDeviceModel.Mppt.Value = 100;
                    else
                        SelectedDevice.Module.PVSIMDeviceModel.Mppt.Value = DemoMppt;
                }
                else
                    SelectedDevice.Module.PVSIMDeviceModel.Mppt.Value = 0;

                double minp = 100;
                double minv = 1;
                int voltindex = 0;

                for (int i = 0; i < GraphCollection.Count; i++)
                {
                    if (Math.Abs(GraphCollection[i].Power - demoPower) < minp)
                        minp = Math.Abs(GraphCollection[i].Power - demoPower);
                }

                // Picks the earliest point within 1 unit of DemoVolt, or index 0 if none is that
                // close. Both markers use this index.
                for (int i = 0; i < GraphCollection.Count; i++)
                {
                    if (Math.Abs(GraphCollection[i].Voltage - demovolt) < minv)
                    {
                        minv = Math.Abs(GraphCollection[i].Voltage - demovolt);
                        voltindex = i;
                    }
                }

                // Updates PvSimVoltgaePointer in place after the first call. On later calls it
                // also copies that marker into the simulation parameters.
                if (SelectedDevice.Module.PVSIMDeviceModel.PvSimVoltgaePointer.Count > 0)
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        SelectedDevice.Module.PVSIMDeviceModel.PvSimVoltgaePointer[0].Voltage = GraphCollection[voltindex].Voltage;
                        SelectedDevice.Module.PVSIMDeviceModel.PvSimVoltgaePointer[0].Current = GraphCollection[voltindex].Current;
                        // Needs simulation parameters named after CommandNames.Voltage and
                        // CommandNames.Current; if either is missing, ToArray()[0] throws.
                        SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.Voltage.ToString()).ToArray()[0].Value = SelectedDevice.Module.PVSIMDeviceModel.PvSimVoltgaePointer[0].Voltage.ToString();
                        SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.Current.ToString()).ToArray()[0].Value = SelectedDevice.Module.PVSIMDeviceModel.PvSimVoltgaePointer[0].Current.ToString();
                    });
                else
                {
                    var points = new PvSimSourceGraphParams()
                    {
                        Voltage = GraphCollection[voltindex].Voltage,
                        Current = GraphCollection[voltindex].Current
                    };

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        SelectedDevice.Module.PVSIMDeviceModel.PvSimVoltgaePointer.Insert(0, points);
                    });
                }

                // The power marker on the demo path takes the voltage and power of the same
                // GraphCollection point.
                if (SelectedDevice.Module.PVSIMDeviceModel.PvSimPowerPointer.Count > 0)
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        SelectedDevice.Module.PVSIMDeviceModel.PvSimPowerPointer[0].Voltage = GraphCollection[voltindex].Voltage;
                        SelectedDevice.Module.PVSIMDeviceModel.PvSimPowerPointer[0].Power = GraphCollection[voltindex].Power;
                    });
                else
                {
                    var powerPoints = new PvSimSourceGraphParams()
                    {
                        Voltage = GraphCollection[voltindex].Voltage,
                        Power = GraphCollection[voltindex].Power
                    };

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        SelectedDevice.Module.PVSIMDeviceModel.PvSimPowerPointer.Insert(0, powerPoints);
                    });
                }
            }

            else
            {
                // The measured path reads the module's live voltage and power even when
                // GraphCollection is not the module's own curve.
                var measVolt = SelectedDevice.Module.Volt.Measurement;
                var measPower = SelectedDevice.Module.Power.Measurement;
                double diffVoltage = DisplayVoc / 1024;

                int index = 0;
                var VoltIndex = 0;
                bool match = false;
                List<int> Indexes = new List<int>();
                List<bool> BoolList = new List<bool>();
                List<double> PowerList = new List<double>();
                // A single pass finds the last index whose voltage is above measVolt, plus every
                // segment crossed by measPower. As before, indices j + 1 up to 1023 are read.
                for (int j = 0; j < GraphCollection.Count; j++)
                {
                    if (GraphCollection[j].Voltage > measVolt)
                        VoltIndex = j;

                    if (j < 1023)
                    {
                        if ((GraphCollection[j].Power > measPower && GraphCollection[j + 1].Power < measPower)
                            || (GraphCollection[j].Power < measPower && GraphCollection[j + 1].Power > measPower))
                        {
                            Indexes.Add(j);
                            var condition = ((measVolt < GraphCollection[j].Voltage) && (measVolt > GraphCollection[j + 1].Voltage));
                            match |= condition;
                            BoolList.Add(condition);
                        }

                        PowerList.Add(Math.Abs(GraphCollection[j].Power - GraphCollection[j + 1].Power));
                    }
                }

                // Throws InvalidOperationException when GraphCollection is empty.
                var sorted = PowerList.Min();

                // The first call creates PvSimVoltgaePointer from the raw point at VoltIndex.
                // Later calls interpolate the current at measVolt between VoltIndex and
                // VoltIndex+1, clamped at 0.
                if (SelectedDevice.Module.PVSIMDeviceModel.PvSimVoltgaePointer.Count > 0)
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        var diff = Math.Abs(GraphCollection[VoltIndex].Voltage - measVolt);


                        // Indices 0 and 1023 take the curve point itself, because no neighbour is
                        // read.
                        if ((VoltIndex < 1023) && VoltIndex > 0)
                        {
                            var y2 = GraphCollection[VoltIndex].Voltage;
                            var y1 = GraphCollection[VoltIndex + 1].Voltage;
                            var x2 = GraphCollection[VoltIndex].Current;
                            var x1 = GraphCollection[VoltIndex + 1].Current;
                            var m = (x2 - x1) / (y2 - y1);
                            var c = x2 - m * y2;
                            var y = m * measVolt + c;

                            SelectedDevice.Module.PVSIMDeviceModel.PvSimVoltgaePointer[0].Voltage = measVolt;
                            if (y > 0)
                                SelectedDevice.Module.PVSIMDeviceModel.PvSimVoltgaePointer[0].Current = y;
                            else
                                SelectedDevice.Module.PVSIMDeviceModel.PvSimVoltgaePointer[0].Current = 0;

                        }
                        else
                        {
                            SelectedDevice.Module.PVSIMDeviceModel.PvSimVoltgaePointer[0].Voltage = GraphCollection[VoltIndex].Voltage;
                            SelectedDevice.Module.PVSIMDeviceModel.PvSimVoltgaePointer[0].Current = GraphCollection[VoltIndex].Current;
                        }
                    });
                else
                {
                    var points = new PvSimSourceGraphParams()
                    {
                        Voltage = GraphCollection[VoltIndex].Voltage,
                        Current = GraphCollection[VoltIndex].Current
                    };

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        SelectedDevice.Module.PVSIMDeviceModel.PvSimVoltgaePointer.Insert(0, points);
                    });
                }


                bool IsPowerIndex = false;
                // Same gate as above, based on the PvSimVoltgaePointer marker. It requires a power
                // mismatch greater than 1, a VoltIndex that is not 0 or 1023, and at least one
                // power crossing.
                if ((Math.Abs(SelectedDevice.Module.PVSIMDeviceModel.PvSimVoltgaePointer[0].Voltage * SelectedDevice.Module.PVSIMDeviceModel.PvSimVoltgaePointer[0].Current / ReferenceIrradiance - measPower) > 1) && VoltIndex != 0 && VoltIndex != 1023 && Indexes.Count > 0)
                {
                    try
                    {
                        bool allEqual = true;
                        var minimumvoltage = Math.Abs(GraphCollection[Indexes[0]].Voltage - measVolt);
                        List<double> minvoltage = new List<double>();
                        for (int i = 0; i < Indexes.Count; i++)
                        {
                            minvoltage.Add(Math.Abs(GraphCollection[Indexes[i]].Voltage - measVolt));
                            if (i >= 1)
                                allEqual &= (minvoltage[i] == minimumvoltage);
                        }
                        // Prefers the first crossing that also brackets measVolt. Otherwise it
                        // takes the crossing whose start voltage is nearest measVolt.
                        if (match)
                            index = Indexes[BoolList.IndexOf(BoolList.Where(x => x).FirstOrDefault())];
                        else
                            index = Indexes[minvoltage.IndexOf(minvoltage.Min())];
                        // When every crossing is equally far from measVolt, the last crossing is
                        // used instead.
                        if (allEqual == true)
                            index = Indexes[Indexes.Count() - 1];
                        IsPowerIndex = true;
                    }

                    catch (Exception ex)
                    {
                        // On failure the error is logged and the power marker follows the voltage
                        // position.
                        Logger.Log(Logger.LogSeverity.Error, "Error calculating power index - " + ex.Message);
                        index = VoltIndex;
                        IsPowerIndex = false;
                    }

                }
                else
                {
                    index = VoltIndex;
                    IsPowerIndex = false;
                }

                if (SelectedDevice.Module.PVSIMDeviceModel.PvSimPowerPointer.Count > 0)
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // A crossing found by power places the marker at measPower, with the
                        // voltage interpolated across that segment.
                        if (IsPowerIndex == true)
                        {
                            if ((index < 1023) && index > 0)
                            {
                                var y2 = GraphCollection[index].Voltage;
                                var y1 = GraphCollection[index + 1].Voltage;
                                var x2 = GraphCollection[index].Power;
                                var x1 = GraphCollection[index + 1].Power;
                                // The divisor is nonzero because a crossing needs measPower
                                // strictly between the two powers.
                                var m = (y2 - y1) / (x2 - x1);
                                var c = y2 - m * x2;
                                var x = m * measPower + c;
                                SelectedDevice.Module.PVSIMDeviceModel.PvSimPowerPointer[0].Voltage = x;
                                SelectedDevice.Module.PVSIMDeviceModel.PvSimPowerPointer[0].Power = measPower;
                            }
                            else
                            {
                                SelectedDevice.Module.PVSIMDeviceModel.PvSimPowerPointer[0].Voltage = GraphCollection[index].Voltage;
                                SelectedDevice.Module.PVSIMDeviceModel.PvSimPowerPointer[0].Power = GraphCollection[index].Power;
                            }
                        }
                        else
                        {

                            // Without a power crossing, the marker voltage is measVolt and the
                            // power is interpolated along the segment at index.
                            if ((index < 1023) && index > 0)
                            {
                                var y2 = GraphCollection[index].Voltage;
                                var y1 = GraphCollection[index + 1].Voltage;
                                var x2 = GraphCollection[index].Power;
                                var x1 = GraphCollection[index + 1].Power;
                                // Example: (voltage 20, power 100) and (19, 90) give m = 10 and c
                                // = -100, so measVolt 19.5 yields power 95. Negative results
                                // become 0.
                                var m = (x2 - x1) / (y2 - y1);
                                var c = x2 - m * y2;
                                var x = m * measVolt + c;
                                SelectedDevice.Module.PVSIMDeviceModel.PvSimPowerPointer[0].Voltage = measVolt;
                                if (x > 0)
                                    SelectedDevice.Module.PVSIMDeviceModel.PvSimPowerPointer[0].Power = x;
                                else
                                    SelectedDevice.Module.PVSIMDeviceModel.PvSimPowerPointer[0].Power = 0;
                            }
                            else
                            {
                                SelectedDevice.Module.PVSIMDeviceModel.PvSimPowerPointer[0].Voltage = GraphCollection[index].Voltage;
                                SelectedDevice.Module.PVSIMDeviceModel.PvSimPowerPointer[0].Power = GraphCollection[index].Power;
                            }
                        }
                    });
                else
                {
                    // The first call inserts the raw curve point at index into PvSimPowerPointer.
                    // Later calls refine it in place.
                    var powerPoints = new PvSimSourceGraphParams()
                    {
                        Voltage = GraphCollection[index].Voltage,
                        Power = GraphCollection[index].Power
                    };

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        SelectedDevice.Module.PVSIMDeviceModel.PvSimPowerPointer.Insert(0, powerPoints);
                    });
                }
            }
        }


    }
}
