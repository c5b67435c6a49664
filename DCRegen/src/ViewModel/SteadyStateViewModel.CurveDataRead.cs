/*
 * Pulls PV-simulator source-curve settings (SNL, EN50530, user-defined and array configuration)
 * from the device into the selected device's PVSIMDeviceModel and the voltage-mode options, and
 * sends edited setpoints back to the device from property-changed handlers. The read methods fetch
 * each range's minimum and maximum before its value and raise IsJustRead ahead of the assignments,
 * then rebuild curve data only when CurveState is set. Each handler reacts only to a "Value"
 * change: unless IsBackgroundUpdate is set it writes the new value as a SCPI command, reads the
 * device's value back through BackgroundUpdateValue and logs any failure, then clears
 * IsBackgroundUpdate.
 */
using DeviceCommunication;
using DeviceCommunication.Logging;
using DCRegen.Controls;
using DCRegen.Models;
using DCRegen.Utility;
using SimpleTCP;
using System;
using System.ComponentModel;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows.Forms;
using Telerik.Windows.Controls;

namespace DCRegen.ViewModel
{
    public partial class SteadyStateViewModel : ViewModelBase
    {

        /// <summary>
        /// Read the SNL data from DSP when device selects "SNL CURVE"
        /// </summary>
        public void ReadSNLData()
        {
            // Failures from any device read are caught and rethrown with a bare throw, which keeps
            // the original stack trace, so the caller sees the first failing read and every
            // assignment after it is skipped; model fields set before that point keep their new
            // values.
            try
            {
                // Nothing is read unless a source curve is selected; otherwise the call returns
                // without touching the model or the device.
                if (SelectedDevice.Module.PVSIMDeviceModel.SourceCurveSelected)
                {
                    // UpdateIsJustRead runs before any read, ahead of the per-property IsJustRead
                    // flags set below.
                    UpdateIsJustRead();
                    // Irradiance bounds are stored before the irradiance value, so the value is
                    // assigned only after its range has been refreshed from the device;
                    // temperature follows the same order.
                    double Irradiance_Min = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSourceIrradianceMin);
                    double Irradiance_Max = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSourceIrradianceMax);
                    SelectedDevice.Module.PVSIMDeviceModel.CurveIrradiance.MinValue = Irradiance_Min;
                    SelectedDevice.Module.PVSIMDeviceModel.CurveIrradiance.MaxValue = Irradiance_Max;
                    // IsJustRead is raised immediately before each Value assignment that comes
                    // from the device here, and that pairing is repeated for the range-checked
                    // values throughout the file.
                    SelectedDevice.Module.PVSIMDeviceModel.CurveIrradiance.IsJustRead = true;
                    SelectedDevice.Module.PVSIMDeviceModel.CurveIrradiance.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSourceIrradiance);

                    double Temperature_Min = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSourceTempMin);
                    double Temperature_Max = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSourceTempMax);
                    SelectedDevice.Module.PVSIMDeviceModel.CurveTemperature.MinValue = Temperature_Min;
                    SelectedDevice.Module.PVSIMDeviceModel.CurveTemperature.MaxValue = Temperature_Max;
                    SelectedDevice.Module.PVSIMDeviceModel.CurveTemperature.IsJustRead = true;
                    SelectedDevice.Module.PVSIMDeviceModel.CurveTemperature.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSourceTemp);


                    // The curve parameters are copied into the model with no range step, one
                    // device query each, so these ten lines make ten separate round trips.
                    SelectedDevice.Module.PVSIMDeviceModel.Voc.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveVoc);
                    SelectedDevice.Module.PVSIMDeviceModel.Isc.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveIsc);
                    SelectedDevice.Module.PVSIMDeviceModel.Vmp.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveVmp);
                    SelectedDevice.Module.PVSIMDeviceModel.Imp.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveImp);
                    SelectedDevice.Module.PVSIMDeviceModel.Pmp.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvSimMeasPmp);
                    SelectedDevice.Module.PVSIMDeviceModel.βv.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveβv);
                    SelectedDevice.Module.PVSIMDeviceModel.βp.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveβp);
                    SelectedDevice.Module.PVSIMDeviceModel.VoltageMultiplier.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvSimVoltageMultiplier);
                    SelectedDevice.Module.PVSIMDeviceModel.CurrentMultiplier.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvSimCurrentMultiplier);
                    SelectedDevice.Module.PVSIMDeviceModel.Mppt.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvSimMeasMppt);


                    // Curve points are rebuilt only when CurveState is set, and only after every
                    // parameter above is in the model; createSNLCurvedata runs before
                    // getCorrectedSNLPoints.
                    if (CurveState)
                    {
                        createSNLCurvedata();
                        getCorrectedSNLPoints();
                    }

                }
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Read the EN50530 data when a source curve is in EN50530
        /// </summary>
        private void getEn50530Data()
        {
            // Refreshes the full EN50530 parameter set: power, voltage, irradiance and temperature
            // ranges, their current values, the three voltage options, and then the curve and MPPT
            // setup. Index 1 of PvSimVoltageModes is checked before anything is read.
            SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.IsJustRead = true;
            PvSimVoltageModes[1].IsChecked = true;

            // Rated power gets only its range here; its value is read further down together with
            // the display value.
            double Power_Min = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSourceENCurveRatedPowerMin);
            double Power_Max = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSourceENCurveRatedPowerMax);
            SelectedDevice.Module.PVSIMDeviceModel.SourceRatedPower.MinValue = Power_Min;
            SelectedDevice.Module.PVSIMDeviceModel.SourceRatedPower.MaxValue = Power_Max;

            double Voltage_Min = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSourceENCurveRatedVoltMin);
            // The voltage ceiling is not read directly but derived: the device's hard voltage
            // limit times FFU.Value, e.g. a hard limit of 600 and an FFU.Value of 2 give a maximum
            // of 1200. The minimum comes from its own EN50530 command.
            double Voltage_Max = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageHardLimitMax) * SelectedDevice.Module.PVSIMDeviceModel.FFU.Value;
            SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.MinValue = Voltage_Min;
            SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.MaxValue = Voltage_Max;

            double Irradiance_Min = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSourceIrradianceMin);
            double Irradiance_Max = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSourceIrradianceMax);
            SelectedDevice.Module.PVSIMDeviceModel.CurveIrradiance.MinValue = Irradiance_Min;
            SelectedDevice.Module.PVSIMDeviceModel.CurveIrradiance.MaxValue = Irradiance_Max;
            // Unlike the power and voltage ranges, irradiance and temperature also get their
            // current values here, each preceded by IsJustRead.
            SelectedDevice.Module.PVSIMDeviceModel.CurveIrradiance.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.CurveIrradiance.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSourceIrradiance);

            double Temperature_Min = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSourceTempMin);
            double Temperature_Max = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSourceTempMax);
            SelectedDevice.Module.PVSIMDeviceModel.CurveTemperature.MinValue = Temperature_Min;
            SelectedDevice.Module.PVSIMDeviceModel.CurveTemperature.MaxValue = Temperature_Max;
            SelectedDevice.Module.PVSIMDeviceModel.CurveTemperature.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.CurveTemperature.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSourceTemp);

            // RatedPower holds the raw device value; the display value scales it by the selected
            // power level in percent, e.g. 5000 at a level of 50 gives 5000 / 0.5 = 10000, and at
            // 100 the two are equal. A level of 0 makes the double division yield infinity (NaN if
            // RatedPower is also 0) rather than throw.
            RatedPower = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSourceENCurveRatedPower);
            SelectedDevice.Module.PVSIMDeviceModel.SourceRatedPower.Value = RatedPower;
            SelectedDevice.Module.PVSIMDeviceModel.SourceRatedPowerDisplay.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.SourceRatedPowerDisplay.Value = (RatedPower / (SelectedDevice.Module.PVSIMDeviceModel.SelectedPowerLevel.Value / 100d));


            // The rated voltage is read after SourceVoltage's range was set above, so the options
            // built next can copy value, minimum and maximum from it.
            SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSourceENCurveRatedVolt);


            //voltage radiobutton options udpate
            //Max
            if (SelectedDevice.Module.PVSIMDeviceModel.EN50530MaxVolt.Value != 0d)
            {
                // Option 0 (Max) takes EN50530MaxVolt when it is non-zero and otherwise falls back
                // to SourceVoltage.MaxValue, e.g. with EN50530MaxVolt at 0 and a derived maximum
                // of 1200 the option shows 1200. A stored value of exactly 0 is therefore never
                // shown here.
                SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.IsJustRead = true;
                PvSimVoltageModes[0].Value = SelectedDevice.Module.PVSIMDeviceModel.EN50530MaxVolt.Value;
            }
            else
            {
                SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.IsJustRead = true;
                PvSimVoltageModes[0].Value = SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.MaxValue;
            }
            SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.IsJustRead = true;
            // Each option gets the same bounds as SourceVoltage, so all three are limited by the
            // range read above whichever value they show.
            this.PvSimVoltageModes[0].MaxValue = SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.MaxValue;
            SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.IsJustRead = true;
            this.PvSimVoltageModes[0].MinValue = SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.MinValue;

            //Typ
            SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.IsJustRead = true;
            // Option 1 (Typ) mirrors the rated voltage just read from the device, with no
            // fallback.
            this.PvSimVoltageModes[1].Value = SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.Value;
            SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.IsJustRead = true;
            this.PvSimVoltageModes[1].MaxValue = SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.MaxValue;
            SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.IsJustRead = true;
            this.PvSimVoltageModes[1].MinValue = SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.MinValue;

            //Min
            if (SelectedDevice.Module.PVSIMDeviceModel.EN50530MinVolt.Value != 0d)
            {
                // Option 2 (Min) follows the Max logic: EN50530MinVolt when non-zero, else
                // SourceVoltage.MinValue.
                SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.IsJustRead = true;
                PvSimVoltageModes[2].Value = SelectedDevice.Module.PVSIMDeviceModel.EN50530MinVolt.Value;
            }
            else
            {
                SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.IsJustRead = true;
                PvSimVoltageModes[2].Value = SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.MinValue;
            }
            SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.IsJustRead = true;
            this.PvSimVoltageModes[2].MaxValue = SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.MaxValue;
            SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.IsJustRead = true;
            this.PvSimVoltageModes[2].MinValue = SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.MinValue;


            // The EN50530 curve is fetched only when CurveState is set, after all three options
            // are in place.
            if (CurveState)
            {
                getEN50530Curve();
            }
            // InitMPPTTest runs only while MPPTInstanceCreated is false, and only after the curve
            // step.
            if (!MPPTInstanceCreated)
            {
                InitMPPTTest();
            }

        }

        /// <summary>
        /// Load the EN50530 data corresponding to current data file selected in DSP
        /// </summary>
        private void getSavedEN50530Data()
        {
            // Restores the EN50530 values for the data file currently active on the device without
            // re-reading any range: it refreshes coefficients, forces the power level to 100 and
            // reads rated power, rated voltage, irradiance and temperature. Only voltage option 1
            // is updated; options 0 and 2 keep what they had.
            UpdateIsJustRead();
            getStandardCoefficients();
            SelectedDevice.Module.PVSIMDeviceModel.SelectedPowerLevel.IsJustRead = true;
            // The power level is reset to 100 in both the model and PvSimPrevPowLevel by one
            // chained assignment, so the display value computed below equals RatedPower, e.g. 5000
            // / (100 / 100) = 5000.
            PvSimPrevPowLevel = SelectedDevice.Module.PVSIMDeviceModel.SelectedPowerLevel.Value = 100d;

            RatedPower = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSourceENCurveRatedPower);
            SelectedDevice.Module.PVSIMDeviceModel.SourceRatedPower.Value = RatedPower;
            SelectedDevice.Module.PVSIMDeviceModel.SourceRatedPowerDisplay.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.SourceRatedPowerDisplay.Value = (RatedPower / (SelectedDevice.Module.PVSIMDeviceModel.SelectedPowerLevel.Value / 100d));


            SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSourceENCurveRatedVolt);

            SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.IsJustRead = true;
            this.PvSimVoltageModes[1].Value = SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.Value;

            SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.IsJustRead = true;
            // Option 1's bounds are copied from SourceVoltage's existing range, which this method
            // does not read from the device.
            this.PvSimVoltageModes[1].MaxValue = SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.MaxValue;

            SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.IsJustRead = true;
            this.PvSimVoltageModes[1].MinValue = SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.MinValue;

            SelectedDevice.Module.PVSIMDeviceModel.CurveIrradiance.IsJustRead = true;
            // Irradiance and temperature values are refreshed without their ranges, which stay as
            // last read.
            SelectedDevice.Module.PVSIMDeviceModel.CurveIrradiance.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSourceIrradiance);

            SelectedDevice.Module.PVSIMDeviceModel.CurveTemperature.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.CurveTemperature.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSourceTemp);

        }

        /// <summary>
        /// Read the EN50530 data which is specific to source curve test type
        /// </summary>
        private void getEN50530TestTypeParameters()
        {
            try
            {
                // Refreshes the EN50530 parameters tied to the source-curve test type:
                // coefficients first, then the power, voltage, irradiance and temperature ranges,
                // rated power and its display value, the three voltage options, and finally
                // irradiance and temperature values. Unlike getEn50530Data it checks no voltage
                // option and builds no curve or MPPT setup.
                getStandardCoefficients();
                double Power_Min = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSourceENCurveRatedPowerMin);
                double Power_Max = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSourceENCurveRatedPowerMax);
                SelectedDevice.Module.PVSIMDeviceModel.SourceRatedPower.MinValue = Power_Min;
                SelectedDevice.Module.PVSIMDeviceModel.SourceRatedPower.MaxValue = Power_Max;

                double Voltage_Min = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSourceENCurveRatedVoltMin);
                // Same derived ceiling as in getEn50530Data: hard voltage limit times FFU.Value.
                double Voltage_Max = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageHardLimitMax) * SelectedDevice.Module.PVSIMDeviceModel.FFU.Value;
                SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.MinValue = Voltage_Min;
                SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.MaxValue = Voltage_Max;

                double Irradiance_Min = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSourceIrradianceMin);
                double Irradiance_Max = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSourceIrradianceMax);
                SelectedDevice.Module.PVSIMDeviceModel.CurveIrradiance.MinValue = Irradiance_Min;
                SelectedDevice.Module.PVSIMDeviceModel.CurveIrradiance.MaxValue = Irradiance_Max;

                double Temperature_Min = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSourceTempMin);
                double Temperature_Max = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSourceTempMax);
                SelectedDevice.Module.PVSIMDeviceModel.CurveTemperature.MinValue = Temperature_Min;
                SelectedDevice.Module.PVSIMDeviceModel.CurveTemperature.MaxValue = Temperature_Max;

                // SourceRatedPower gets IsJustRead before its value here, and the display value
                // uses the current power level rather than forcing it to 100.
                SelectedDevice.Module.PVSIMDeviceModel.SourceRatedPower.IsJustRead = true;
                RatedPower = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSourceENCurveRatedPower);
                SelectedDevice.Module.PVSIMDeviceModel.SourceRatedPower.Value = RatedPower;
                SelectedDevice.Module.PVSIMDeviceModel.SourceRatedPowerDisplay.IsJustRead = true;
                SelectedDevice.Module.PVSIMDeviceModel.SourceRatedPowerDisplay.Value = (RatedPower / (SelectedDevice.Module.PVSIMDeviceModel.SelectedPowerLevel.Value / 100d));


                SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.IsJustRead = true;
                SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSourceENCurveRatedVolt);


                //voltage radiobutton options udpate
                //Max
                if (SelectedDevice.Module.PVSIMDeviceModel.EN50530MaxVolt.Value != 0d)
                {
                    // Voltage options are filled exactly as in getEn50530Data, with the same
                    // non-zero fallback for Max and Min.
                    SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.IsJustRead = true;
                    PvSimVoltageModes[0].Value = SelectedDevice.Module.PVSIMDeviceModel.EN50530MaxVolt.Value;
                }
                else
                {
                    SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.IsJustRead = true;
                    PvSimVoltageModes[0].Value = SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.MaxValue;
                }
                SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.IsJustRead = true;
                this.PvSimVoltageModes[0].MaxValue = SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.MaxValue;
                SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.IsJustRead = true;
                this.PvSimVoltageModes[0].MinValue = SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.MinValue;

                //Typ
                SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.IsJustRead = true;
                this.PvSimVoltageModes[1].Value = SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.Value;
                SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.IsJustRead = true;
                this.PvSimVoltageModes[1].MaxValue = SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.MaxValue;
                SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.IsJustRead = true;
                this.PvSimVoltageModes[1].MinValue = SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.MinValue;

                //Min
                if (SelectedDevice.Module.PVSIMDeviceModel.EN50530MinVolt.Value != 0d)
                {
                    SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.IsJustRead = true;
                    PvSimVoltageModes[2].Value = SelectedDevice.Module.PVSIMDeviceModel.EN50530MinVolt.Value;
                }
                else
                {
                    SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.IsJustRead = true;
                    PvSimVoltageModes[2].Value = SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.MinValue;
                }
                SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.IsJustRead = true;
                this.PvSimVoltageModes[2].MaxValue = SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.MaxValue;
                SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.IsJustRead = true;
                this.PvSimVoltageModes[2].MinValue = SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.MinValue;

                // Irradiance and temperature values are read last, after their ranges were set at
                // the top of the method.
                SelectedDevice.Module.PVSIMDeviceModel.CurveIrradiance.IsJustRead = true;
                SelectedDevice.Module.PVSIMDeviceModel.CurveIrradiance.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSourceIrradiance);

                SelectedDevice.Module.PVSIMDeviceModel.CurveTemperature.IsJustRead = true;
                SelectedDevice.Module.PVSIMDeviceModel.CurveTemperature.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSourceTemp);
            }
            catch (Exception)
            {
                // Rethrown unchanged, so a failure part way through leaves earlier fields updated
                // and later ones as they were.
                throw;
            }
        }

        /// <summary>
        /// Read the user defined curve data when a source curve is selected 
        /// </summary>
        public void ReadUserDefinedCurveData()
        {
            // Only re-reads user-defined curve points, and only when a source curve is selected
            // and CurveState is set; any exception is rethrown unchanged.
            try
            {
                if (SelectedDevice.Module.PVSIMDeviceModel.SourceCurveSelected)
                {
                    if (CurveState)
                    {
                        getUserdefinedCurveDataPoints();
                    }
                }
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Read the array configuration anytime the array configuration data in DSP is changed
        /// </summary>
        public void ReadArrayConfiguration()
        {
            // Dispatcher.Invoke runs the load synchronously on the UI thread, so a caller on a
            // background thread blocks until it finishes; the array type's Name is passed to
            // GetDataFromFileCommand.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                GetDataFromFileCommand(SelectedDevice.Module.PVSIMDeviceModel.SourceArrayType.Name);
            }));
        }

        private void Volt_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Writes the voltage setpoint to the device when the model's Value changes, then
            // stores the device's read-back value; changes to other property names are ignored.
            if (e.PropertyName == "Value")
            {
                // A change flagged as a background update is not written back to the device; the
                // flag is cleared below either way, so only the change it was set for is skipped.
                if (!SelectedDevice.Module.Volt.IsBackgroundUpdate)
                {
                    try
                    {
                        // SetSCPICommand builds the command from the device parameters and chassis
                        // address, followed by a space and the value in invariant culture, so 12.5
                        // is sent as 12.5 even on a locale that writes 12,5.
                        SelectedDevice.CommunicationService.Write($"{SCPICommandNames.SetSCPICommand(CommandNames.Voltage, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress)} {SelectedDevice.Module.Volt.Value.ToString(CultureInfo.InvariantCulture)}");
                        // The value is read back from the device instead of keeping the one sent,
                        // so the model ends up with what the device reports after the write.
                        SelectedDevice.Module.Volt.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.Voltage));
                    }
                    catch (Exception ex)
                    {
                        // On a write or read failure the error is only logged; the model keeps the
                        // value the user entered.
                        DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, "Error While Voltage Property Changed - " + ex.Message);
                    }
                }
                // Cleared on both branches so the next user edit is written to the device.
                SelectedDevice.Module.Volt.IsBackgroundUpdate = false;
            }
        }

        private void Volt1_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Writes output 1's voltage with a fixed "sour:volt1" command instead of
            // SetSCPICommand, then reads the combined voltage reply as text.
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.Volt1.IsBackgroundUpdate)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write($"sour:volt1 {SelectedDevice.Module.Volt1.Value.ToString(CultureInfo.InvariantCulture)}");
                        // The reply is split on commas and field 0 is parsed with invariant
                        // culture, e.g. "12.5,24.0" gives 12.5; a non-numeric field throws
                        // FormatException, which is caught and logged.
                        SelectedDevice.Module.Volt1.BackgroundUpdateValue(Convert.ToDouble(ReadValue.ReadString(SelectedDevice, CommandNames.Voltage).ToString().Split(",")[0], CultureInfo.InvariantCulture));
                    }
                    catch (Exception ex)
                    {
                        DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, "Error While Voltage Property Changed - " + ex.Message);
                    }
                }
                SelectedDevice.Module.Volt1.IsBackgroundUpdate = false;
            }
        }


        private void Volt2_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.Volt2.IsBackgroundUpdate)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write($"sour:volt2 {SelectedDevice.Module.Volt2.Value.ToString(CultureInfo.InvariantCulture)}");
                        // Field 1 of the same comma-separated reply is used, e.g. "12.5,24.0"
                        // gives 24.0; a reply with no comma makes the index throw, which the catch
                        // below logs.
                        SelectedDevice.Module.Volt2.BackgroundUpdateValue(Convert.ToDouble(ReadValue.ReadString(SelectedDevice, CommandNames.Voltage).ToString().Split(",")[1], CultureInfo.InvariantCulture));

                    }
                    catch (Exception ex)
                    {
                        DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, "Error While Voltage Property Changed - " + ex.Message);
                    }
                }
                SelectedDevice.Module.Volt2.IsBackgroundUpdate = false;
            }
        }


        private void VoltLimitHigh_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Same write-then-read-back pattern as the voltage handler, applied to the high
            // voltage limit.
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.VoltHighLim.IsBackgroundUpdate)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write($"{SCPICommandNames.SetSCPICommand(CommandNames.VoltageHighLim, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress)} {SelectedDevice.Module.VoltHighLim.Value.ToString(CultureInfo.InvariantCulture)}");
                        SelectedDevice.Module.VoltHighLim.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageHighLim));
                    }
                    catch (Exception ex)
                    {
                        DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, "Error While Voltage Limit High Property Changed - " + ex.Message);
                    }
                }
                SelectedDevice.Module.VoltHighLim.IsBackgroundUpdate = false;
            }
        }

        private void VoltLimitLow_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Same write-then-read-back pattern, applied to the low voltage limit.
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.VoltLowLim.IsBackgroundUpdate)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write($"{SCPICommandNames.SetSCPICommand(CommandNames.VoltageLowLim, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress)} {SelectedDevice.Module.VoltLowLim.Value.ToString(CultureInfo.InvariantCulture)}");
                        SelectedDevice.Module.VoltLowLim.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageLowLim));
                    }
                    catch (Exception ex)
                    {
                        DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, "Error While Voltage Property Changed - " + ex.Message);
                    }
                }
                SelectedDevice.Module.VoltLowLim.IsBackgroundUpdate = false;
            }
        }

        private void Curr_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Same write-then-read-back pattern, applied to the current setpoint.
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.Curr.IsBackgroundUpdate)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write($"{SCPICommandNames.SetSCPICommand(CommandNames.Current, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress)} {SelectedDevice.Module.Curr.Value.ToString(CultureInfo.InvariantCulture)}");
                        SelectedDevice.Module.Curr.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.Current));
                    }
                    catch (Exception ex)
                    {
                        DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, "Error While Current Property Changed - " + ex.Message);
                    }
                }
                SelectedDevice.Module.Curr.IsBackgroundUpdate = false;

            }
        }

        private void CurrPositive_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Same write-then-read-back pattern, applied to the positive current limit.
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.CurrPositiveLim.IsBackgroundUpdate)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write($"{SCPICommandNames.SetSCPICommand(CommandNames.CurrentPositiveLimit, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress)} {SelectedDevice.Module.CurrPositiveLim.Value.ToString(CultureInfo.InvariantCulture)}");
                        SelectedDevice.Module.CurrPositiveLim.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentPositiveLimit));
                    }
                    catch (Exception ex)
                    {
                        DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, "Error While Current Positive Property Changed - " + ex.Message);
                    }
                }
                SelectedDevice.Module.CurrPositiveLim.IsBackgroundUpdate = false;
            }
        }

        private void CurrNeg_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Same write-then-read-back pattern, applied to the negative current limit; the value
            // is sent as formatted, so a negative number keeps its minus sign.
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.CurrNegativeLim.IsBackgroundUpdate)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write($"{SCPICommandNames.SetSCPICommand(CommandNames.CurrentNegativeLimit, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress)} {SelectedDevice.Module.CurrNegativeLim.Value.ToString(CultureInfo.InvariantCulture)}");
                        SelectedDevice.Module.CurrNegativeLim.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.CurrentNegativeLimit));
                    }
                    catch (Exception ex)
                    {
                        DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, "Error While Current Negative Property Changed - " + ex.Message);
                    }
                }
                SelectedDevice.Module.CurrNegativeLim.IsBackgroundUpdate = false;

            }
        }


        private void OVP_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Same write-then-read-back pattern, applied to the voltage protection level.
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.OVP.IsBackgroundUpdate)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write($"{SCPICommandNames.SetSCPICommand(CommandNames.VoltageProtection, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress)} {SelectedDevice.Module.OVP.Value.ToString(CultureInfo.InvariantCulture)}");
                        SelectedDevice.Module.OVP.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageProtection));
                    }
                    catch (Exception ex)
                    {
                        DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, "Error While Voltage Protection Property Changed - " + ex.Message);
                    }
                }
                SelectedDevice.Module.OVP.IsBackgroundUpdate = false;

            }
        }

        private void OVP1_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Writes protection level 1 with a fixed "sour:volt:prot1" command, then reads the
            // combined protection reply and keeps its first comma-separated field, as the Volt1
            // handler does for voltage.
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.OVP1.IsBackgroundUpdate)
                {
                    try
                    {
                        SelectedDevice.CommunicationService.Write($"sour:volt:prot1 {SelectedDevice.Module.OVP1.Value.ToString(CultureInfo.InvariantCulture)}");
                        SelectedDevice.Module.OVP1.BackgroundUpdateValue(Convert.ToDouble(ReadValue.ReadString(SelectedDevice, CommandNames.VoltageProtection).ToString().Split(",")[0], CultureInfo.InvariantCulture));

                    }
                    catch (Exception ex)
                    {
                        DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, "Error While Voltage1 Protection Property Changed - " + ex.Message);
                    }
                }
                SelectedDevice.Module.OVP1.IsBackgroundUpdate = false;

            }
        }


    }
}
