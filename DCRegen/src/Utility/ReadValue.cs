/*
 * Reads values from an instrument by turning a CommandNames value into a query string with
 * SCPICommandNames.GetSCPICommand, sending it through the device's CommunicationService and
 * parsing the reply as double, decimal, int or string. Each type has a plain read that goes
 * through Read. Most types also have a live-update read that goes through
 * ReadWithoutUpdatingBusMonitor, checks a cancellation token first and copies the raw reply into
 * the matching entry of the device's LiveSCPICommandsCollection. Failures are thrown as general
 * Exceptions whose message names the command. GetPVSIMPointerData places the voltage and power
 * markers on a PV simulator curve, either from a random demo efficiency or by interpolating live
 * measurements, and changes the marker collections on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DCRegen.Models;
using DeviceCommunication;
using System.Globalization;
using DCRegen.Controls;

namespace DCRegen.Utility
{
    /// <summary>
    /// Keeps no device state of its own; every read works on the DeviceModel passed in, so one
    /// instance can serve several devices.
    /// </summary>
    public class ReadValue
    {
        #region Data

        /// <summary>
        /// Backing store for LiveSCPICommandsCollection; the constructor fills it with an empty
        /// collection and the setter accepts any value, null included.
        /// </summary>
        private ObservableCollection<string> liveSCPICommands;

        #endregion Data

        #region Constructor

        public ReadValue()
        {
            this.LiveSCPICommandsCollection = new ObservableCollection<string>();
        }

        #endregion Constructor

        #region Public Property

        /// <summary>
        /// Collection of live SCPI commands
        /// </summary>
        public ObservableCollection<string> LiveSCPICommandsCollection
        {
            get
            {
                return liveSCPICommands;
            }
            set
            {
                liveSCPICommands = value;
            }
        }

        #endregion Public Property

        #region Public Methods

        /// <summary>
        /// Polling read: the raw reply is stored in the first live entry whose CommandName equals
        /// the enum name, with no flag filter, and is only then parsed. An unparseable reply is
        /// therefore still stored and flagged as updated before the exception is thrown.
        /// </summary>
        public double ReadDoubleLiveUpdate(DeviceModel SelectedDevice, CommandNames command, CancellationToken token)
        {
            // Cancellation is reported as a general Exception with this message, not as
            // OperationCanceledException, so callers have to catch it by type Exception.
            if (token.IsCancellationRequested)
                throw new Exception("Initiated Read Settings");

            double ReadValue = 0;
            string SCPICommand = "";
            SCPICommand = SCPICommandNames.GetSCPICommand(command, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress);
            // An empty result from the lookup means the command has no query for this device's
            // parameters, so nothing is sent.
            if (SCPICommand == "")
                throw new Exception("Unable to find SCPI command - " + command.ToString());

            DeviceCommunication.Exceptions.ReadOperationResult readOperationResult = null;

            // Goes through the read that leaves the bus monitor untouched, so repeated polling
            // does not flood that log.
            readOperationResult = SelectedDevice.CommunicationService.ReadWithoutUpdatingBusMonitor(SCPICommand);

            foreach (SCPIValueParams scpiValueParams in SelectedDevice.LiveSCPICommandsCollection)
            {
                if (scpiValueParams.CommandName == command.ToString())
                {
                    scpiValueParams.Value = readOperationResult.DeviceValue;
                    scpiValueParams.IsValueUpdated = true;
                    break;
                }
            }

            // NumberStyles.Any with the invariant culture accepts signs, exponents and group
            // separators, so "+1.50E+01" gives 15 regardless of the PC's regional settings.
            if (!(double.TryParse(readOperationResult.DeviceValue, NumberStyles.Any, CultureInfo.InvariantCulture, out ReadValue)))
                throw new Exception("Invalid dataformat - " + command.ToString());

            return ReadValue;
        }

        /// <summary>
        /// One-off read that reports progress through DeviceStatus. Status goes back to "Ready"
        /// only after a successful parse; an exception leaves the "Getting ..." text in place.
        /// </summary>
        public double ReadDouble(DeviceModel SelectedDevice, CommandNames command)
        {
            double ReadValue = 0;
            string SCPICommand = "";
            SCPICommand = SCPICommandNames.GetSCPICommand(command, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress);
            // The status is set before the empty-command check, so even an unknown command shows
            // the "Getting" message.
            SelectedDevice.DeviceStatus = "Getting " + command.ToString() + " from device";
            if (SCPICommand == "")
                throw new Exception("Unable to find SCPI command - " + command.ToString());
            if (!(double.TryParse(SelectedDevice.CommunicationService.Read(SCPICommand).DeviceValue, NumberStyles.Any, CultureInfo.InvariantCulture, out ReadValue)))
                throw new Exception("Invalid dataformat - " + command.ToString());
            SelectedDevice.DeviceStatus = "Ready";
            return ReadValue;
        }

        /// <summary>
        /// Works like ReadDoubleLiveUpdate, but the live entry is only updated when it has at least
        /// one of the datalog, table, live or graph flags set. Otherwise the value is returned
        /// without being stored.
        /// </summary>
        public decimal ReadDecimalLiveUpdate(DeviceModel SelectedDevice, CommandNames command, CancellationToken token)
        {
            if (token.IsCancellationRequested)
                throw new Exception("Initiated Read Settings");
            decimal ReadValue;
            ReadValue = 0;
            string SCPICommand = "";
            SCPICommand = SCPICommandNames.GetSCPICommand(command, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress);
            if (SCPICommand == "")
                throw new Exception("Unable to find SCPI command - " + command.ToString());

            DeviceCommunication.Exceptions.ReadOperationResult readOperationResult = null;

            readOperationResult = SelectedDevice.CommunicationService.ReadWithoutUpdatingBusMonitor(SCPICommand);

            foreach (SCPIValueParams scpiValueParams in SelectedDevice.LiveSCPICommandsCollection)
            {
                // Non-short-circuit | is used on bools; any one of the four flags set is enough.
                if ((scpiValueParams.CommandName == command.ToString()) && (scpiValueParams.IsDatalog | scpiValueParams.IsTableUpdate| scpiValueParams.IsLiveUpdate| scpiValueParams.IsGraphUpdate))
                {
                    scpiValueParams.Value = readOperationResult.DeviceValue;
                    scpiValueParams.IsValueUpdated = true;
                    break;
                }
            }


            if (!(decimal.TryParse(readOperationResult.DeviceValue, NumberStyles.Any, CultureInfo.InvariantCulture, out ReadValue)))
                throw new Exception("Invalid dataformat - " + command.ToString());
            return ReadValue;
        }

        /// <summary>
        /// Plain decimal read; unlike ReadDouble it does not touch DeviceStatus.
        /// </summary>
        public decimal ReadDecimal(DeviceModel SelectedDevice, CommandNames command)
        {
            decimal ReadValue;
            ReadValue = 0;
            string SCPICommand = "";
            SCPICommand = SCPICommandNames.GetSCPICommand(command, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress);
            if (SCPICommand == "")
                throw new Exception("Unable to find SCPI command - " + command.ToString());
            if (!(decimal.TryParse(SelectedDevice.CommunicationService.Read(SCPICommand).DeviceValue, NumberStyles.Any, CultureInfo.InvariantCulture, out ReadValue)))
                throw new Exception("Invalid dataformat - " + command.ToString());
            return ReadValue;
        }

        /// <summary>
        /// Live int read with the same four-flag filter on the live entry as ReadDecimalLiveUpdate.
        /// </summary>
        public int ReadIntLiveUpdate(DeviceModel SelectedDevice, CommandNames command, CancellationToken token)
        {
            if (token.IsCancellationRequested)
                throw new Exception("Initiated Read Settings");

            int ReadValue = 0;
            string SCPICommand = "";
            SCPICommand = SCPICommandNames.GetSCPICommand(command, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress);
            if (SCPICommand == "")
                throw new Exception("Unable to find SCPI command - " + command.ToString());

            DeviceCommunication.Exceptions.ReadOperationResult readOperationResult = null;

            readOperationResult = SelectedDevice.CommunicationService.ReadWithoutUpdatingBusMonitor(SCPICommand);

            foreach (SCPIValueParams scpiValueParams in SelectedDevice.LiveSCPICommandsCollection)
            {
                if ((scpiValueParams.CommandName == command.ToString()) && (scpiValueParams.IsDatalog | scpiValueParams.IsTableUpdate| scpiValueParams.IsLiveUpdate| scpiValueParams.IsGraphUpdate))
                {
                    scpiValueParams.Value = readOperationResult.DeviceValue;
                    scpiValueParams.IsValueUpdated = true;
                    break;
                }
            }

            // With NumberStyles.Any, a reply such as "1.00E+01" or "10.0" parses to 10, but "10.5"
            // fails because the fractional part is not zero.
            if (!(int.TryParse(readOperationResult.DeviceValue, NumberStyles.Any, CultureInfo.InvariantCulture, out ReadValue)))
                throw new Exception("Invalid dataformat - " + command.ToString());

            return ReadValue;
        }

        /// <summary>
        /// Plain int read; a reply with a nonzero fraction throws the dataformat exception.
        /// </summary>
        public int ReadInt(DeviceModel SelectedDevice, CommandNames command)
        {
            int ReadValue = 0;
            string SCPICommand = "";
            SCPICommand = SCPICommandNames.GetSCPICommand(command, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress);
            if (SCPICommand == "")
                throw new Exception("Unable to find SCPI command - " + command.ToString());
            if (!(int.TryParse(SelectedDevice.CommunicationService.Read(SCPICommand).DeviceValue, NumberStyles.Any, CultureInfo.InvariantCulture, out ReadValue)))
                throw new Exception("Invalid dataformat - " + command.ToString());
            return ReadValue;
        }

        /// <summary>
        /// Live string read; like the double version it matches the live entry by name alone.
        /// </summary>
        public string ReadStringLiveUpdate(DeviceModel SelectedDevice, CommandNames command, CancellationToken token)
        {
            if (token.IsCancellationRequested)
                throw new Exception("Initiated Read Settings");

            string ReadValue = "";
            string SCPICommand = "";
            SCPICommand = SCPICommandNames.GetSCPICommand(command, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress);
            if (SCPICommand == "")
                throw new Exception("Unable to find SCPI command - " + command.ToString());

            DeviceCommunication.Exceptions.ReadOperationResult readOperationResult = null;

            readOperationResult = SelectedDevice.CommunicationService.ReadWithoutUpdatingBusMonitor(SCPICommand);

            ReadValue = readOperationResult.DeviceValue;

            foreach (SCPIValueParams scpiValueParams in SelectedDevice.LiveSCPICommandsCollection)
            {
                if (scpiValueParams.CommandName == command.ToString())
                {
                    scpiValueParams.Value = readOperationResult.DeviceValue;
                    scpiValueParams.IsValueUpdated = true;
                    break;
                }
            }

            // Only an empty or null reply counts as bad format; any other text is returned as is.
            if (string.IsNullOrEmpty(ReadValue))
                throw new Exception("Invalid dataformat - " + command.ToString());

            return ReadValue;
        }

        /// <summary>
        /// Plain string read. For a few selection and load commands an empty reply is not an error:
        /// the error message carried by the result is returned instead, so callers get the device's
        /// explanation as text.
        /// </summary>
        public string ReadString(DeviceModel SelectedDevice, CommandNames command)
        {
            string ReadValue = "";
            string SCPICommand = "";
            SCPICommand = SCPICommandNames.GetSCPICommand(command, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress);
            if (SCPICommand == "")
                throw new Exception("Unable to find SCPI command - " + command.ToString());

            DeviceCommunication.Exceptions.ReadOperationResult readOperationResult = null;

            readOperationResult = SelectedDevice.CommunicationService.Read(SCPICommand);

            ReadValue = readOperationResult.DeviceValue;

            // Fallback order: PvsimCurveSelection (real devices only), then PvsimCurveLoad or
            // ListSelect, then BatteryTestProfileSelect; every other command throws.
            if (string.IsNullOrEmpty(ReadValue))
            {
                if((command == CommandNames.PvsimCurveSelection) && (!SelectedDevice.IsDemoDevice))
                {
                    // The direct cast assumes the read result is a SimpleOperationResult; any
                    // other type throws InvalidCastException. The returned message may itself be
                    // empty.
                    ReadValue = ((DeviceCommunication.Exceptions.SimpleOperationResult)readOperationResult).ErrorMessage;
                }
                else if ((command == CommandNames.PvsimCurveLoad) || (command == CommandNames.ListSelect))
                {
                    ReadValue = ((DeviceCommunication.Exceptions.SimpleOperationResult)readOperationResult).ErrorMessage;
                }
                else if ((command == CommandNames.BatteryTestProfileSelect) || (command == CommandNames.ListSelect))
                {
                    ReadValue = ((DeviceCommunication.Exceptions.SimpleOperationResult)readOperationResult).ErrorMessage;
                }
                else
                {
                    throw new Exception("Invalid dataformat - " + command.ToString());
                }
            }

            return ReadValue;
        }

        /// <summary>
        /// Same fallback rules as ReadString, but the query is built for the chassis address passed
        /// in rather than the device's own, so a caller can address another unit on the chassis.
        /// </summary>
        public string ReadErrorString(DeviceModel SelectedDevice, CommandNames command, int ChassisAddress)
        {
            string ReadValue = "";
            string SCPICommand = "";
            SCPICommand = SCPICommandNames.GetSCPICommand(command, SelectedDevice.DeviceParam, ChassisAddress);
            if (SCPICommand == "")
                throw new Exception("Unable to find SCPI command - " + command.ToString());

            DeviceCommunication.Exceptions.ReadOperationResult readOperationResult = null;

            readOperationResult = SelectedDevice.CommunicationService.Read(SCPICommand);

            ReadValue = readOperationResult.DeviceValue;

            if (string.IsNullOrEmpty(ReadValue))
            {
                if ((command == CommandNames.PvsimCurveSelection) && (!SelectedDevice.IsDemoDevice))
                {
                    ReadValue = ((DeviceCommunication.Exceptions.SimpleOperationResult)readOperationResult).ErrorMessage;
                }
                else if ((command == CommandNames.PvsimCurveLoad) || (command == CommandNames.ListSelect))
                {
                    ReadValue = ((DeviceCommunication.Exceptions.SimpleOperationResult)readOperationResult).ErrorMessage;
                }
                else if ((command == CommandNames.BatteryTestProfileSelect) || (command == CommandNames.ListSelect))
                {
                    ReadValue = ((DeviceCommunication.Exceptions.SimpleOperationResult)readOperationResult).ErrorMessage;
                }
                else
                {
                    throw new Exception("Invalid dataformat - " + command.ToString());
                }
            }

            return ReadValue;
        }

        /// <summary>
        /// Like ReadString, but extra text is appended to the query before sending.
        /// BatteryTestProfileSelect is not in this fallback list, so an empty reply to it throws
        /// here.
        /// </summary>
        public string ReadStringCommandAppend(DeviceModel SelectedDevice, CommandNames command, string commandappend)
        {
            string ReadValue = "";
            string SCPICommand = "";
            SCPICommand = SCPICommandNames.GetSCPICommand(command, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress);
            if (SCPICommand == "")
                throw new Exception("Unable to find SCPI command - " + command.ToString());

            DeviceCommunication.Exceptions.ReadOperationResult readOperationResult = null;

            // Plain concatenation with no separator; the caller must include any space or
            // punctuation that the instrument needs.
            readOperationResult = SelectedDevice.CommunicationService.Read(SCPICommand + commandappend);

            ReadValue = readOperationResult.DeviceValue;

            if (string.IsNullOrEmpty(ReadValue))
            {
                if ((command == CommandNames.PvsimCurveSelection) && (!SelectedDevice.IsDemoDevice))
                {
                    ReadValue = ((DeviceCommunication.Exceptions.SimpleOperationResult)readOperationResult).ErrorMessage;
                }
                else if ((command == CommandNames.PvsimCurveLoad) || (command == CommandNames.ListSelect))
                {
                    ReadValue = ((DeviceCommunication.Exceptions.SimpleOperationResult)readOperationResult).ErrorMessage;
                }
                else
                {
                    throw new Exception("Invalid dataformat - " + command.ToString());
                }
            }

            return ReadValue;
        }

        #endregion Public Methods

        #region Public Pvism Methods

        /// <summary>
        /// Positions marker element 0 of the voltage and power pointer collections on a PV curve.
        /// GraphCollection holds the curve points (Voltage, Current, Power). A demo device uses a
        /// simulated efficiency against the display maximum-power values; a real device uses the
        /// measured voltage and power. A marker collection that is still empty gets a new point
        /// inserted instead of being updated.
        /// </summary>
        public void GetPVSIMPointerData(DeviceModel SelectedDevice, ObservableCollectionEx<PvSimSourceGraphParams> GraphCollection, double DisplayVmp, double DisplayPmp, double DisplayVoc)
        {
            // In demo mode the marker is placed where a tracker would sit if it reached a random
            // fraction of the maximum-power point.
            if (SelectedDevice.IsDemoDevice)
            {
                double mpptEfficiency = 0;
                Random randomMPPT = new Random();
                if (SelectedDevice.Module.OutputState.Value)
                {
                    // With output on, efficiency is 98.5 plus a value in [0, 1), rounded to two
                    // places, so it lies from 98.5 to 99.5; with output off it stays 0.
                    mpptEfficiency = Math.Round(98.5 + randomMPPT.NextDouble(), 2);
                }
                // Example: DisplayVmp 30 and efficiency 99.0 give Vmpp 29.7. With efficiency 0
                // both targets become 0.
                double Vmpp = DisplayVmp * (mpptEfficiency / 100);
                double Pmpp = DisplayPmp * (mpptEfficiency / 100);

                if (SelectedDevice.Module.OutputState.Value)
                {
                    if (mpptEfficiency > 100)
                    {
                        SelectedDevice.Module.PVSIMDeviceModel.Mppt.Value = 100.00;
                    }
                    else
                    {
                        SelectedDevice.Module.PVSIMDeviceModel.Mppt.Value = mpptEfficiency;
                    }
                }
                else
                {
                    SelectedDevice.Module.PVSIMDeviceModel.Mppt.Value = 0.00;
                }

                double diffPower = 100;
                double diffVoltage = 1;

                int vindex = 0;

                for (int i = 0; i < GraphCollection.Count; i++)
                {
                    if (Math.Abs(GraphCollection[i].Power - Pmpp) < diffPower)
                    {
                        diffPower = Math.Abs(GraphCollection[i].Power - Pmpp);
                    }
                }

                // Picks the curve point whose voltage is closest to Vmpp. Only points within 1 V
                // are considered, so if none is that close, vindex stays 0 and the first curve
                // point is used.
                for (int i = 0; i < GraphCollection.Count; i++)
                {
                    if (Math.Abs(GraphCollection[i].Voltage - Vmpp) < diffVoltage)
                    {
                        diffVoltage = Math.Abs(GraphCollection[i].Voltage - Vmpp);
                        vindex = i;
                    }
                }

                // Marker collections are changed on the UI thread through Dispatcher.Invoke, which
                // blocks until done, so the marker exists before later lines read it.
                if (SelectedDevice.Module.PVSIMDeviceModel.PvSimVoltgaePointer.Count > 0)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        SelectedDevice.Module.PVSIMDeviceModel.PvSimVoltgaePointer[0].Voltage = GraphCollection[vindex].Voltage;
                        SelectedDevice.Module.PVSIMDeviceModel.PvSimVoltgaePointer[0].Current = GraphCollection[vindex].Current;

                        // Mirrors the marker into the simulation parameters named Voltage and
                        // Current as text; ToArray()[0] throws if no parameter has that name.
                        SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.Voltage.ToString()).ToArray()[0].Value = SelectedDevice.Module.PVSIMDeviceModel.PvSimVoltgaePointer[0].Voltage.ToString();
                        SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.Current.ToString()).ToArray()[0].Value = SelectedDevice.Module.PVSIMDeviceModel.PvSimVoltgaePointer[0].Current.ToString();
                    });

                }
                else
                {
                    // First call: the marker collection is empty, so a new point is created from
                    // the chosen curve point.
                    PvSimSourceGraphParams points = new PvSimSourceGraphParams();
                    points.Voltage = GraphCollection[vindex].Voltage;
                    points.Current = GraphCollection[vindex].Current;
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        SelectedDevice.Module.PVSIMDeviceModel.PvSimVoltgaePointer.Insert(0, points);
                    });
                }

                if (SelectedDevice.Module.PVSIMDeviceModel.PvSimPowerPointer.Count > 0)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        SelectedDevice.Module.PVSIMDeviceModel.PvSimPowerPointer[0].Voltage = GraphCollection[vindex].Voltage;
                        SelectedDevice.Module.PVSIMDeviceModel.PvSimPowerPointer[0].Power = GraphCollection[vindex].Power;
                    });

                }
                else
                {

                    PvSimSourceGraphParams powerPoints = new PvSimSourceGraphParams();
                    powerPoints.Voltage = GraphCollection[vindex].Voltage;
                    powerPoints.Power = GraphCollection[vindex].Power;

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        SelectedDevice.Module.PVSIMDeviceModel.PvSimPowerPointer.Insert(0, powerPoints);
                    });
                }
            }
            else
            {



                // Live mode: the markers follow the measured operating point, interpolated between
                // neighbouring curve points.
                double measVolt = SelectedDevice.Module.Volt.Measurement;
                double measPower = SelectedDevice.Module.Power.Measurement;

                double diffVoltage = DisplayVoc / 1024;

                int index = 0;
                int VoltIndex = 0;
                bool VmppFound = false;
                List<int> PowerIndex = new List<int>();
                List<bool> VmppIndex = new List<bool>();
                List<double> PowerDiff = new List<double>();

                // One pass gathers three things: VoltIndex is the last index whose voltage is
                // above measVolt (0 if none), PowerIndex lists segments whose power crosses
                // measPower, and PowerDiff lists the power steps between neighbours.
                for (int i = 0; i < GraphCollection.Count; i++)
                {
                    if (GraphCollection[i].Voltage > measVolt)
                    {
                        VoltIndex = i;
                    }

                    // Stopping at 1023 keeps i + 1 within a 1024-point curve; a curve shorter than
                    // that makes GraphCollection[i + 1] throw.
                    if (i < 1023)
                    {
                        // A crossing needs one endpoint strictly above measPower and the other
                        // strictly below; a point exactly equal to measPower does not count.
                        if (((GraphCollection[i].Power > measPower) && (GraphCollection[i + 1].Power < measPower)) || ((GraphCollection[i].Power < measPower) && (GraphCollection[i + 1].Power > measPower)))
                        {
                            PowerIndex.Add(i);
                            // Records whether measVolt lies strictly between this segment's
                            // voltages, with the higher voltage at i; VmppFound becomes true if
                            // any crossing segment does.
                            bool volt = (measVolt < GraphCollection[i].Voltage) && (measVolt > GraphCollection[i + 1].Voltage);
                            VmppFound |= volt;
                            VmppIndex.Add(volt);
                        }

                        PowerDiff.Add(Math.Abs(GraphCollection[i].Power - GraphCollection[i + 1].Power));
                    }
                }

                // Min throws InvalidOperationException when PowerDiff is empty, which happens for
                // an empty curve.
                double min = PowerDiff.Min();

                if (SelectedDevice.Module.PVSIMDeviceModel.PvSimVoltgaePointer.Count > 0)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        double diff1 = Math.Abs(GraphCollection[VoltIndex].Voltage - measVolt);
                        // Interior points are interpolated linearly; at index 0 or 1023 the marker
                        // snaps to the curve point, because no usable neighbour pair exists there.
                        if ((VoltIndex < 1023) && (VoltIndex > 0))
                        {
                            double firstVoltage = GraphCollection[VoltIndex].Voltage;
                            double secondPVoltage = GraphCollection[VoltIndex + 1].Voltage;

                            double firstCurrent = GraphCollection[VoltIndex].Current;
                            double secondCurrent = GraphCollection[VoltIndex + 1].Current;

                            // Straight line through the two points gives the current at measVolt.
                            // Example: (30 V, 5 A) and (31 V, 4 A) give slope -1 and constant 35,
                            // so measVolt 30.4 gives 4.6 A.
                            double slope = (firstCurrent - secondCurrent) / (firstVoltage - secondPVoltage);
                            double constValue = firstCurrent - (slope) * firstVoltage;

                            double Iout = (slope) * measVolt + constValue;

                            SelectedDevice.Module.PVSIMDeviceModel.PvSimVoltgaePointer[0].Voltage = measVolt;

                            // Negative interpolated current is clamped to 0 so the marker stays on
                            // or above the axis.
                            if (Iout > 0)
                            {
                                SelectedDevice.Module.PVSIMDeviceModel.PvSimVoltgaePointer[0].Current = Iout;
                            }
                            else
                            {
                                SelectedDevice.Module.PVSIMDeviceModel.PvSimVoltgaePointer[0].Current = 0;
                            }
                        }
                        else
                        {
                            SelectedDevice.Module.PVSIMDeviceModel.PvSimVoltgaePointer[0].Voltage = GraphCollection[VoltIndex].Voltage;
                            SelectedDevice.Module.PVSIMDeviceModel.PvSimVoltgaePointer[0].Current = GraphCollection[VoltIndex].Current;
                        }

                    });
                }
                else
                {
                    // First call inserts the curve point at VoltIndex without interpolation.
                    PvSimSourceGraphParams points = new PvSimSourceGraphParams();
                    points.Voltage = GraphCollection[VoltIndex].Voltage;
                    points.Current = GraphCollection[VoltIndex].Current;
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        SelectedDevice.Module.PVSIMDeviceModel.PvSimVoltgaePointer.Insert(0, points);
                    });
                }

                bool IsPowerIndex = false;
                // The power marker uses a power-crossing segment only when the voltage marker's V
                // times I, divided by 1000, misses measPower by more than 1. VoltIndex must also
                // be interior and at least one crossing must exist; otherwise it reuses VoltIndex.
                if ((Math.Abs((SelectedDevice.Module.PVSIMDeviceModel.PvSimVoltgaePointer[0].Voltage * SelectedDevice.Module.PVSIMDeviceModel.PvSimVoltgaePointer[0].Current) / 1000 - measPower) > 1) && (VoltIndex != 0) && (VoltIndex != 1023) && (PowerIndex.Count > 0))
                {
                    try
                    {
                        bool PowerCondition = true;
                        // pdiff holds each crossing's voltage distance from measVolt;
                        // PowerCondition stays true only when all distances equal the first one,
                        // which is always the case with a single crossing.
                        double initialDiff = Math.Abs(GraphCollection[PowerIndex[0]].Voltage - measVolt);
                        List<double> pdiff = new List<double>();
                        for (int i = 0; i < PowerIndex.Count; i++)
                        {

                            pdiff.Add(Math.Abs(GraphCollection[PowerIndex[i]].Voltage - measVolt));
                            if (i >= 1)
                            {
                                PowerCondition &= pdiff[i] == initialDiff;
                            }
                        }

                        // A crossing segment that brackets measVolt wins; IndexOf on the first
                        // true finds its position. Otherwise the crossing nearest in voltage is
                        // taken.
                        if (VmppFound)
                        {
                            index = PowerIndex[VmppIndex.IndexOf(VmppIndex.FirstOrDefault(x => x))];
                        }
                        else
                        {
                            index = PowerIndex[pdiff.IndexOf(pdiff.Min())];
                        }

                        // When all crossings are equally far, or there is only one, the last
                        // crossing overrides the choice made above.
                        if (PowerCondition)
                        {
                            index = PowerIndex[PowerIndex.Count() - 1];
                        }

                        IsPowerIndex = true;
                    }
                    catch (Exception)
                    {
                        // Any exception while choosing a crossing falls back to the voltage-based
                        // index.
                        index = VoltIndex;
                        IsPowerIndex = false;
                    }
                }
                else
                {
                    index = VoltIndex;
                    IsPowerIndex = false;
                }

                // When a crossing was chosen, voltage is interpolated from power at measPower;
                // otherwise power is interpolated from voltage at measVolt.
                if (SelectedDevice.Module.PVSIMDeviceModel.PvSimPowerPointer.Count > 0)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (IsPowerIndex)
                        {
                            if ((index < 1023) && (index > 0))
                            {
                                double firstVoltage = GraphCollection[index].Voltage;
                                double secondPVoltage = GraphCollection[index + 1].Voltage;

                                double firstPower = GraphCollection[index].Power;
                                double secondPower = GraphCollection[index + 1].Power;

                                // Voltage as a linear function of power. Example: (30 V, 150) and
                                // (31 V, 140) give slope -0.1 and constant 45, so measPower 145
                                // gives 30.5 V.
                                double slope = (firstVoltage - secondPVoltage) / (firstPower - secondPower);
                                double constValue = firstVoltage - (slope) * firstPower;

                                double vout = (slope) * measPower + constValue;

                                SelectedDevice.Module.PVSIMDeviceModel.PvSimPowerPointer[0].Voltage = vout;
                                SelectedDevice.Module.PVSIMDeviceModel.PvSimPowerPointer[0].Power = measPower;
                            }
                            else
                            {
                                SelectedDevice.Module.PVSIMDeviceModel.PvSimPowerPointer[0].Voltage = GraphCollection[index].Voltage;
                                SelectedDevice.Module.PVSIMDeviceModel.PvSimPowerPointer[0].Power = GraphCollection[index].Power;
                                // Returns only from the dispatched lambda; the method continues
                                // normally afterwards.
                                return;
                            }
                        }
                        else
                        {
                            if ((index < 1023) && (index > 0))
                            {
                                double firstVoltage = GraphCollection[index].Voltage;
                                double secondPVoltage = GraphCollection[index + 1].Voltage;

                                double firstPower = GraphCollection[index].Power;
                                double secondPower = GraphCollection[index + 1].Power;

                                // Power as a linear function of voltage, clamped at 0 below.
                                // Example: (30 V, 150) and (31 V, 140) give slope -10 and constant
                                // 450, so measVolt 30.5 gives 145.
                                double slope = (firstPower - secondPower) / (firstVoltage - secondPVoltage);
                                double constValue = firstPower - (slope) * firstVoltage;

                                double Iout = (slope) * measVolt + constValue;

                                SelectedDevice.Module.PVSIMDeviceModel.PvSimPowerPointer[0].Voltage = measVolt;

                                if (Iout > 0)
                                {
                                    SelectedDevice.Module.PVSIMDeviceModel.PvSimPowerPointer[0].Power = Iout;
                                }
                                else
                                {
                                    SelectedDevice.Module.PVSIMDeviceModel.PvSimPowerPointer[0].Power = 0;
                                }
                            }
                            else
                            {
                                SelectedDevice.Module.PVSIMDeviceModel.PvSimPowerPointer[0].Voltage = GraphCollection[index].Voltage;
                                SelectedDevice.Module.PVSIMDeviceModel.PvSimPowerPointer[0].Power = GraphCollection[index].Power;
                            }
                        }
                    });
                }
                else
                {
                    // First call inserts the curve point at the chosen index without
                    // interpolation.
                    PvSimSourceGraphParams powerPoints = new PvSimSourceGraphParams();
                    powerPoints.Voltage = GraphCollection[index].Voltage;
                    powerPoints.Power = GraphCollection[index].Power;
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        SelectedDevice.Module.PVSIMDeviceModel.PvSimPowerPointer.Insert(0, powerPoints);
                    });
                }
            }
        }
        #endregion Public Pvism Methods
    }
}
