/*
 * Keeps each SNL curve parameter of the selected device's PVSIM model in step with the instrument.
 * Each handler reacts to a "Value" notification from its parameter object. It sends a SCPI set
 * command with the value in invariant culture, reads the value back with ReadDouble, and stores
 * the read-back with IsJustRead raised, so the notification that follows skips the write and only
 * clears the flag. For demo devices, Isc, Vmp, Imp and the correction voltage are first checked
 * locally; a rejected value is replaced by the cached Isc, Vmp, Imp or VocCorrection.
 * CanUseFillFactor, set by getUseFillFactorDetails, decides whether the fill factor drives Imp and
 * Vmp or is derived from them.
 */
using CommunityToolkit.Mvvm.Input;
using DCRegen.Models;
using DCRegen.Utility;
using DeviceCommunication.Logging;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Telerik.Windows.Controls;

namespace DCRegen.ViewModel
{
    /// <summary>
    /// This viewmodel class is used to control PVSIM_Config_View
    /// </summary>
    public partial class PVSIMConfigViewModel : ViewModelBase
    {
        //================================[Event Handlers]========================================

        /// <summary>
        /// To set SLN Isc
        /// </summary>
        private void Isc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property names are ignored. When IsJustRead is set, the value came from this
            // class, either as a device read-back or a local recalculation. In that case nothing
            // is sent to the instrument and only the trailing reset runs.
            if (e.PropertyName == "Value" && !SelectedDevice.Module.PVSIMDeviceModel.Isc.IsJustRead)
            {
                try
                {
                    // Demo devices get the dependent value computed and validated locally before
                    // anything is written. Real devices compute it themselves, and it is read back
                    // in the else branch.
                    if (SelectedDevice.IsDemoDevice)
                    {
                        // With fill factor in use, Imp follows Isc as Imp = Isc·√FF; for example,
                        // Isc 8.5 A and FF 0.81 give 8.5 × 0.9 = 7.65 A. The flag is raised first
                        // so that the Imp assignment is not sent to the device by Imp's own
                        // handler.
                        if (CanUseFillFactor)
                        {
                            SelectedDevice.Module.PVSIMDeviceModel.Imp.IsJustRead = true;
                            SelectedDevice.Module.PVSIMDeviceModel.Imp.Value = (SelectedDevice.Module.PVSIMDeviceModel.Isc.Value * Math.Sqrt(SelectedDevice.Module.PVSIMDeviceModel.FillFactor.Value));
                        }
                        else
                        {
                            // Without fill factor, FF is derived as (Imp·Vmp)/(Voc·Isc); for
                            // example, 8 A × 30 V / (37.5 V × 8.5 A) ≈ 0.753. A zero Voc or Isc
                            // gives Infinity or NaN rather than an exception, and CheckFFError
                            // then rejects it.
                            SelectedDevice.Module.PVSIMDeviceModel.FillFactor.IsJustRead = true;
                            SelectedDevice.Module.PVSIMDeviceModel.FillFactor.Value = (SelectedDevice.Module.PVSIMDeviceModel.Imp.Value * SelectedDevice.Module.PVSIMDeviceModel.Vmp.Value) / (SelectedDevice.Module.PVSIMDeviceModel.Voc.Value * SelectedDevice.Module.PVSIMDeviceModel.Isc.Value);
                        }
                        // Sets CanPlotGraph and ErrorMeassage from the fill factor just computed,
                        // and this decides whether the new Isc is accepted or rolled back.
                        CheckFFError();

                        if (CanPlotGraph)
                        {
                            // Accepted: the value goes to the instrument, and the read-back, which
                            // can differ from what was typed, replaces it in the model.
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimSLNCurveIsc, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.PVSIMDeviceModel.Isc.Value.ToString(CultureInfo.InvariantCulture));
                            SelectedDevice.Module.PVSIMDeviceModel.Isc.IsJustRead = true;
                            var data = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveIsc);
                            SelectedDevice.Module.PVSIMDeviceModel.Isc.Value = data;
                            // The dependent value is recomputed from the read-back Isc, because
                            // the first calculation used the value as typed.
                            if (CanUseFillFactor)
                            {
                                SelectedDevice.Module.PVSIMDeviceModel.Imp.Value = (SelectedDevice.Module.PVSIMDeviceModel.Isc.Value * Math.Sqrt(SelectedDevice.Module.PVSIMDeviceModel.FillFactor.Value));
                            }
                            else
                            {
                                SelectedDevice.Module.PVSIMDeviceModel.FillFactor.Value = (SelectedDevice.Module.PVSIMDeviceModel.Imp.Value * SelectedDevice.Module.PVSIMDeviceModel.Vmp.Value) / (SelectedDevice.Module.PVSIMDeviceModel.Voc.Value * SelectedDevice.Module.PVSIMDeviceModel.Isc.Value);
                            }
                            // Caches the accepted Isc; the rejection branch restores the model
                            // from this cache on a later invalid edit.
                            Isc = SelectedDevice.Module.PVSIMDeviceModel.Isc.Value;
                            // Rebuilds the plotted curve data from the updated model parameters.
                            createSNLCurvedata();
                        }
                        else
                        {
                            // Rejected: the model goes back to the last accepted Isc, and the
                            // dependent value is recomputed from it so that it no longer reflects
                            // the rejected input.
                            SelectedDevice.Module.PVSIMDeviceModel.Isc.IsJustRead = true;
                            SelectedDevice.Module.PVSIMDeviceModel.Isc.Value = Isc;
                            if (CanUseFillFactor)
                            {
                                SelectedDevice.Module.PVSIMDeviceModel.Imp.IsJustRead = true;
                                SelectedDevice.Module.PVSIMDeviceModel.Imp.Value = (SelectedDevice.Module.PVSIMDeviceModel.Isc.Value * Math.Sqrt(SelectedDevice.Module.PVSIMDeviceModel.FillFactor.Value));
                            }
                            else
                            {
                                SelectedDevice.Module.PVSIMDeviceModel.FillFactor.IsJustRead = true;
                                SelectedDevice.Module.PVSIMDeviceModel.FillFactor.Value = (SelectedDevice.Module.PVSIMDeviceModel.Imp.Value * SelectedDevice.Module.PVSIMDeviceModel.Vmp.Value) / (SelectedDevice.Module.PVSIMDeviceModel.Voc.Value * SelectedDevice.Module.PVSIMDeviceModel.Isc.Value);
                            }
                        }
                    }
                    else
                    {
                        // Real device: there is no local check. The instrument gets the value, and
                        // the read-back Isc replaces it in the model. The device's own recomputed
                        // Imp or fill factor is then read back as well.
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimSLNCurveIsc, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.PVSIMDeviceModel.Isc.Value.ToString(CultureInfo.InvariantCulture));
                        SelectedDevice.Module.PVSIMDeviceModel.Isc.IsJustRead = true;
                        var data = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveIsc);
                        SelectedDevice.Module.PVSIMDeviceModel.Isc.Value = Convert.ToDouble(data);
                        if (CanUseFillFactor)
                        {
                            SelectedDevice.Module.PVSIMDeviceModel.Imp.IsJustRead = true;
                            var data1 = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveImp);
                            SelectedDevice.Module.PVSIMDeviceModel.Imp.Value = Convert.ToDouble(data1);
                        }
                        else
                        {
                            SelectedDevice.Module.PVSIMDeviceModel.FillFactor.IsJustRead = true;
                            SelectedDevice.Module.PVSIMDeviceModel.FillFactor.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveFillFactor);
                        }
                        createSNLCurvedata();
                    }
                }
                catch (Exception error)
                {

                    // Write or read failures are only logged. The model keeps whatever was
                    // assigned before the exception.
                    Logger.Log(Logger.LogSeverity.ERROR, "Error While Isc Property Changed - " + error.Message);
                }
            }
            // Runs for every Value notification, including the nested one raised by a read-back
            // assignment. This also clears the flag when the try block threw after raising it.
            if (e.PropertyName == "Value")
            {
                SelectedDevice.Module.PVSIMDeviceModel.Isc.IsJustRead = false;
            }
        }

        /// <summary>
        /// To set SLN Vmp
        /// </summary>
        private void Vmp_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Uses the same guard and write/read-back pattern as the Isc handler.
            if (e.PropertyName == "Value" && !SelectedDevice.Module.PVSIMDeviceModel.Vmp.IsJustRead)
            {
                try
                {
                    if (SelectedDevice.IsDemoDevice)
                    {
                        // With fill factor in use, nothing is derived from Vmp here. Otherwise FF
                        // is recomputed as (Imp·Vmp)/(Voc·Isc) with the new Vmp.
                        if (!CanUseFillFactor)
                        {
                            SelectedDevice.Module.PVSIMDeviceModel.FillFactor.IsJustRead = true;
                            SelectedDevice.Module.PVSIMDeviceModel.FillFactor.Value = (SelectedDevice.Module.PVSIMDeviceModel.Imp.Value * SelectedDevice.Module.PVSIMDeviceModel.Vmp.Value) / (SelectedDevice.Module.PVSIMDeviceModel.Voc.Value * SelectedDevice.Module.PVSIMDeviceModel.Isc.Value);
                        }
                        // Only the fill factor range decides whether the Vmp change is sent or
                        // rolled back.
                        CheckFFError();
                        if (CanPlotGraph)
                        {

                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimSLNCurveVmp, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.PVSIMDeviceModel.Vmp.Value.ToString(CultureInfo.InvariantCulture));
                            SelectedDevice.Module.PVSIMDeviceModel.Vmp.IsJustRead = true;
                            var data = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveVmp);
                            SelectedDevice.Module.PVSIMDeviceModel.Vmp.Value = data;
                            if (!CanUseFillFactor)
                            {
                                SelectedDevice.Module.PVSIMDeviceModel.FillFactor.Value = (SelectedDevice.Module.PVSIMDeviceModel.Imp.Value * SelectedDevice.Module.PVSIMDeviceModel.Vmp.Value) / (SelectedDevice.Module.PVSIMDeviceModel.Voc.Value * SelectedDevice.Module.PVSIMDeviceModel.Isc.Value);
                            }
                            // Caches the accepted Vmp for the rollback in the else branch.
                            Vmp = SelectedDevice.Module.PVSIMDeviceModel.Vmp.Value;
                            createSNLCurvedata();

                        }
                        else
                        {
                            // Rejected: the model returns to the cached Vmp, and the derived fill
                            // factor is recomputed from it.
                            SelectedDevice.Module.PVSIMDeviceModel.Vmp.IsJustRead = true;
                            SelectedDevice.Module.PVSIMDeviceModel.Vmp.Value = Vmp;
                            if (!CanUseFillFactor)
                            {
                                SelectedDevice.Module.PVSIMDeviceModel.FillFactor.IsJustRead = true;
                                SelectedDevice.Module.PVSIMDeviceModel.FillFactor.Value = (SelectedDevice.Module.PVSIMDeviceModel.Imp.Value * SelectedDevice.Module.PVSIMDeviceModel.Vmp.Value) / (SelectedDevice.Module.PVSIMDeviceModel.Voc.Value * SelectedDevice.Module.PVSIMDeviceModel.Isc.Value);
                            }
                        }
                    }
                    else
                    {

                        // Real device: the fill factor is read back only when it is derived. In
                        // fill factor mode, the FF in the model is left as it is.
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimSLNCurveVmp, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.PVSIMDeviceModel.Vmp.Value.ToString(CultureInfo.InvariantCulture));
                        SelectedDevice.Module.PVSIMDeviceModel.Vmp.IsJustRead = true;
                        var data = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveVmp);
                        SelectedDevice.Module.PVSIMDeviceModel.Vmp.Value = Convert.ToDouble(data);
                        if (!CanUseFillFactor)
                        {
                            SelectedDevice.Module.PVSIMDeviceModel.FillFactor.IsJustRead = true;
                            SelectedDevice.Module.PVSIMDeviceModel.FillFactor.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveFillFactor);
                        }
                        createSNLCurvedata();
                    }
                }
                catch (Exception error)
                {

                    Logger.Log(Logger.LogSeverity.ERROR, "Error While Vmp Property Changed - " + error.Message);
                }
            }
            // Clears the flag for both the outer notification and the nested one raised by the
            // read-back.
            if (e.PropertyName == "Value")
            {
                SelectedDevice.Module.PVSIMDeviceModel.Vmp.IsJustRead = false;
            }
        }

        /// <summary>
        /// To set SLN Imp
        /// </summary>
        private void Imp_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Uses the same guard pattern as the Isc and Vmp handlers.
            if (e.PropertyName == "Value" && !SelectedDevice.Module.PVSIMDeviceModel.Imp.IsJustRead)
            {
                try
                {
                    if (SelectedDevice.IsDemoDevice)
                    {
                        if (!CanUseFillFactor)
                        {
                            SelectedDevice.Module.PVSIMDeviceModel.FillFactor.IsJustRead = true;
                            SelectedDevice.Module.PVSIMDeviceModel.FillFactor.Value = (SelectedDevice.Module.PVSIMDeviceModel.Imp.Value * SelectedDevice.Module.PVSIMDeviceModel.Vmp.Value) / (SelectedDevice.Module.PVSIMDeviceModel.Voc.Value * SelectedDevice.Module.PVSIMDeviceModel.Isc.Value);
                        }
                        CheckFFError();
                        // Checks Imp ≤ √FFmax · Isc. It runs after CheckFFError and always
                        // rewrites ErrorMeassage, so the displayed message reflects the Imp check.
                        // CanPlotGraph still carries the fill factor result.
                        CheckImpError();
                        // Both the fill factor range and the Imp limit must pass before the value
                        // reaches the device. Otherwise the model is restored from the cached Imp.
                        if (CanPlotGraph && (!ImpError))
                        {
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimSLNCurveImp, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.PVSIMDeviceModel.Imp.Value.ToString(CultureInfo.InvariantCulture));
                            SelectedDevice.Module.PVSIMDeviceModel.Imp.IsJustRead = true;
                            var data = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveImp);
                            SelectedDevice.Module.PVSIMDeviceModel.Imp.Value = data;
                            if (!CanUseFillFactor)
                            {
                                SelectedDevice.Module.PVSIMDeviceModel.FillFactor.Value = (SelectedDevice.Module.PVSIMDeviceModel.Imp.Value * SelectedDevice.Module.PVSIMDeviceModel.Vmp.Value) / (SelectedDevice.Module.PVSIMDeviceModel.Voc.Value * SelectedDevice.Module.PVSIMDeviceModel.Isc.Value);
                            }
                            // Caches the accepted Imp for the rollback in the else branch.
                            Imp = SelectedDevice.Module.PVSIMDeviceModel.Imp.Value;
                            createSNLCurvedata();

                        }
                        else
                        {
                            // Rejected: the model returns to the cached Imp, and the derived fill
                            // factor is recomputed from it.
                            SelectedDevice.Module.PVSIMDeviceModel.Imp.IsJustRead = true;
                            SelectedDevice.Module.PVSIMDeviceModel.Imp.Value = Imp;
                            if (!CanUseFillFactor)
                            {
                                SelectedDevice.Module.PVSIMDeviceModel.FillFactor.IsJustRead = true;
                                SelectedDevice.Module.PVSIMDeviceModel.FillFactor.Value = (SelectedDevice.Module.PVSIMDeviceModel.Imp.Value * SelectedDevice.Module.PVSIMDeviceModel.Vmp.Value) / (SelectedDevice.Module.PVSIMDeviceModel.Voc.Value * SelectedDevice.Module.PVSIMDeviceModel.Isc.Value);
                            }
                        }
                    }
                    else
                    {
                        // Real device: the value is sent without the local limit checks, and the
                        // device's answer replaces it. The fill factor is read back only when it
                        // is derived.
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimSLNCurveImp, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.PVSIMDeviceModel.Imp.Value.ToString(CultureInfo.InvariantCulture));
                        SelectedDevice.Module.PVSIMDeviceModel.Imp.IsJustRead = true;
                        var data = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveImp);
                        SelectedDevice.Module.PVSIMDeviceModel.Imp.Value = Convert.ToDouble(data);
                        if (!CanUseFillFactor)
                        {
                            SelectedDevice.Module.PVSIMDeviceModel.FillFactor.IsJustRead = true;
                            SelectedDevice.Module.PVSIMDeviceModel.FillFactor.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveFillFactor);
                        }
                        createSNLCurvedata();
                    }
                }
                catch (Exception error)
                {

                    Logger.Log(Logger.LogSeverity.ERROR, "Error While Imp Property Changed - " + error.Message);
                }
            }
            if (e.PropertyName == "Value")
            {
                SelectedDevice.Module.PVSIMDeviceModel.Imp.IsJustRead = false;
            }
        }
        /// <summary>
        /// To set SLN fillfactorstate
        /// </summary>

        public void getUseFillFactorDetails(bool? isChecked)
        {
            // Null and false both send 0; only true sends 1.
            if (isChecked == true)
            {

                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimSLNCurveFillFactorState, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + 1.ToString());
            }
            else
            {
                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimSLNCurveFillFactorState, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + 0.ToString());
            }
            // The state is taken from the device's answer, not from the checkbox. Only an exact 1
            // counts as on, so any other reply turns fill factor use off. CanUseFillFactor then
            // switches how the Isc, Vmp and Imp handlers treat the fill factor.
            var data = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveFillFactorState);
            SelectedDevice.Module.PVSIMDeviceModel.FillFactorState = (data == 1);//converting value from double to bool
            CanUseFillFactor = SelectedDevice.Module.PVSIMDeviceModel.FillFactorState;
        }

        /// <summary>
        /// To set SLN fill Factor
        /// </summary>
        private void FillFactor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The flag guard works as in the other handlers, so read-back assignments made by the
            // Isc, Vmp and Imp handlers do not reach this write.
            if (e.PropertyName == "Value" && !SelectedDevice.Module.PVSIMDeviceModel.FillFactor.IsJustRead)
            {
                try
                {
                    // No demo check or range check runs here; a user edit is always written and
                    // read back, even on a demo device.
                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimSLNCurveFillFactor, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.PVSIMDeviceModel.FillFactor.Value.ToString(CultureInfo.InvariantCulture));
                    SelectedDevice.Module.PVSIMDeviceModel.FillFactor.IsJustRead = true;
                    var data = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveFillFactor);
                    SelectedDevice.Module.PVSIMDeviceModel.FillFactor.Value = Convert.ToDouble(data);
                    // Vmp and Imp change only when the fill factor drives the curve. Otherwise the
                    // new FF is stored without a curve rebuild.
                    if (CanUseFillFactor)
                    {
                        // Demo: Vmp = Voc·√FF and Imp = Isc·√FF; for example, FF 0.81, Voc 37.5 V
                        // and Isc 8.5 A give 33.75 V and 7.65 A. A negative FF makes Math.Sqrt
                        // return NaN. The flags are raised so these values are not written back.
                        if (SelectedDevice.IsDemoDevice)
                        {
                            SelectedDevice.Module.PVSIMDeviceModel.Vmp.IsJustRead = true;
                            SelectedDevice.Module.PVSIMDeviceModel.Vmp.Value = (SelectedDevice.Module.PVSIMDeviceModel.Voc.Value * Math.Sqrt(SelectedDevice.Module.PVSIMDeviceModel.FillFactor.Value));
                            SelectedDevice.Module.PVSIMDeviceModel.Imp.IsJustRead = true;
                            SelectedDevice.Module.PVSIMDeviceModel.Imp.Value = (SelectedDevice.Module.PVSIMDeviceModel.Isc.Value * Math.Sqrt(SelectedDevice.Module.PVSIMDeviceModel.FillFactor.Value));
                        }
                        else
                        {
                            // Real device: Vmp and Imp are read back as the device recomputed them
                            // from the new fill factor.
                            SelectedDevice.Module.PVSIMDeviceModel.Vmp.IsJustRead = true;
                            var data1 = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveVmp);
                            SelectedDevice.Module.PVSIMDeviceModel.Vmp.Value = Convert.ToDouble(data1);
                            SelectedDevice.Module.PVSIMDeviceModel.Imp.IsJustRead = true;
                            var data2 = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveImp);
                            SelectedDevice.Module.PVSIMDeviceModel.Imp.Value = Convert.ToDouble(data2);
                        }
                        // Rebuilds the curve once, after both Vmp and Imp reflect the new fill
                        // factor.
                        createSNLCurvedata();
                    }

                }
                catch (Exception error)
                {

                    Logger.Log(Logger.LogSeverity.ERROR, "Error While FillFactor Property Changed - " + error.Message);
                }
            }
            if (e.PropertyName == "Value")
            {
                SelectedDevice.Module.PVSIMDeviceModel.FillFactor.IsJustRead = false;
            }
        }

        /// <summary>
        /// To set SLN βp
        /// </summary>
        private void βp_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // This is a plain write and read-back, with no demo branch, range check or curve
            // rebuild.
            if (e.PropertyName == "Value" && !SelectedDevice.Module.PVSIMDeviceModel.βp.IsJustRead)
            {
                try
                {
                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimSLNCurveβp, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.PVSIMDeviceModel.βp.Value.ToString(CultureInfo.InvariantCulture));
                    SelectedDevice.Module.PVSIMDeviceModel.βp.IsJustRead = true;
                    var data = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveβp);
                    SelectedDevice.Module.PVSIMDeviceModel.βp.Value = Convert.ToDouble(data);

                }
                catch (Exception error)
                {

                    Logger.Log(Logger.LogSeverity.ERROR, "Error While βp Property Changed - " + error.Message);
                }
            }
            if (e.PropertyName == "Value")
            {
                // Clears the flag after the nested read-back notification and after a failed
                // write.
                SelectedDevice.Module.PVSIMDeviceModel.βp.IsJustRead = false;
            }
        }

        /// <summary>
        /// To set SLN βv
        /// </summary>
        private void βv_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Follows the same write and read-back pattern as the βp handler, again with no range
            // check or curve rebuild.
            if (e.PropertyName == "Value" && !SelectedDevice.Module.PVSIMDeviceModel.βv.IsJustRead)
            {
                try
                {
                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimSLNCurveβv, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.PVSIMDeviceModel.βv.Value.ToString(CultureInfo.InvariantCulture));
                    SelectedDevice.Module.PVSIMDeviceModel.βv.IsJustRead = true;
                    var data = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveβv);
                    SelectedDevice.Module.PVSIMDeviceModel.βv.Value = Convert.ToDouble(data);

                }
                catch (Exception error)
                {

                    Logger.Log(Logger.LogSeverity.ERROR, "Error While βv Property Changed - " + error.Message);
                }
            }
            if (e.PropertyName == "Value")
            {
                // Clears the flag after the nested read-back notification and after a failed
                // write.
                SelectedDevice.Module.PVSIMDeviceModel.βv.IsJustRead = false;
            }
        }

        /// <summary>
        /// To set SLN irradiance correction voltage
        /// </summary>
        private void IrradianceVoltage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value" && !SelectedDevice.Module.PVSIMDeviceModel.IrradianceCorrectionVoltage.IsJustRead)
            {
                try
                {
                    // Demo devices validate through Kcoeff before writing. Real devices get the
                    // value directly, and no curve rebuild follows.
                    if (SelectedDevice.IsDemoDevice)
                    {
                        CheckCorrectionVocError();
                        // Accepts only when Kcoeff is within 0 to 1 inclusive. A zero Voc, or an E
                        // equal to ReferenceIrradiance, yields NaN or Infinity, which fails this
                        // range.
                        if (Kcoeff >= 0 && Kcoeff <= 1)
                        {
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimSLNCurveIrradianceVoltage, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.PVSIMDeviceModel.IrradianceCorrectionVoltage.Value.ToString(CultureInfo.InvariantCulture));
                            SelectedDevice.Module.PVSIMDeviceModel.IrradianceCorrectionVoltage.IsJustRead = true;
                            var data = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveIrradianceVoltage);
                            SelectedDevice.Module.PVSIMDeviceModel.IrradianceCorrectionVoltage.Value = Convert.ToDouble(data);
                            // Caches the accepted voltage for the rollback in the else branch.
                            VocCorrection = SelectedDevice.Module.PVSIMDeviceModel.IrradianceCorrectionVoltage.Value;
                            createSNLCurvedata();
                        }
                        else
                        {
                            // Rejected: the model returns to the last accepted voltage, and a
                            // modal alert owned by the main window reports it.
                            SelectedDevice.Module.PVSIMDeviceModel.IrradianceCorrectionVoltage.IsJustRead = true;
                            SelectedDevice.Module.PVSIMDeviceModel.IrradianceCorrectionVoltage.Value = VocCorrection;
                            RadWindow.Alert(new DialogParameters() { Content = "Irradiance correction voltage is Out Of Range", Owner = System.Windows.Application.Current.MainWindow });
                        }
                    }
                    else
                    {
                        // Real device: the value is written and the read-back is stored, with no
                        // Kcoeff check.
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimSLNCurveIrradianceVoltage, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.PVSIMDeviceModel.IrradianceCorrectionVoltage.Value.ToString(CultureInfo.InvariantCulture));
                        SelectedDevice.Module.PVSIMDeviceModel.IrradianceCorrectionVoltage.IsJustRead = true;
                        var data = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveIrradianceVoltage);
                        SelectedDevice.Module.PVSIMDeviceModel.IrradianceCorrectionVoltage.Value = Convert.ToDouble(data);
                    }
                }
                catch (Exception error)
                {

                    Logger.Log(Logger.LogSeverity.ERROR, "Error While IrradianceVoltage Property Changed - " + error.Message);
                }
            }
            if (e.PropertyName == "Value")
            {
                // Clears the flag after the nested read-back notification and after a failed
                // write.
                SelectedDevice.Module.PVSIMDeviceModel.IrradianceCorrectionVoltage.IsJustRead = false;
            }
        }

        /// <summary>
        /// To set SLN irradiance correction E
        /// </summary>
        private void IrradianceE_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // E enters the Kcoeff calculation, but changing it here runs no Kcoeff check; only the
            // correction voltage handler runs that check.
            if (e.PropertyName == "Value" && !SelectedDevice.Module.PVSIMDeviceModel.IrradianceCorrectionE.IsJustRead)
            {
                try
                {
                    // Sends E, then stores the device's read-back under the flag so that it is not
                    // sent again.
                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimSLNCurveIrradianceE, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.PVSIMDeviceModel.IrradianceCorrectionE.Value.ToString(CultureInfo.InvariantCulture));
                    SelectedDevice.Module.PVSIMDeviceModel.IrradianceCorrectionE.IsJustRead = true;
                    var data = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveIrradianceE);
                    SelectedDevice.Module.PVSIMDeviceModel.IrradianceCorrectionE.Value = Convert.ToDouble(data);

                }
                catch (Exception error)
                {

                    Logger.Log(Logger.LogSeverity.ERROR, "Error While IrradianceE Property Changed - " + error.Message);
                }
            }
            if (e.PropertyName == "Value")
            {
                // Clears the flag after the nested read-back notification and after a failed
                // write.
                SelectedDevice.Module.PVSIMDeviceModel.IrradianceCorrectionE.IsJustRead = false;
            }
        }
        /// <summary>
        /// Fill factor error checking method
        /// </summary>
        private void CheckFFError()
        {
            // Bounds are exclusive, so a fill factor equal to MinValue or MaxValue is out of
            // range. NaN fails both comparisons and lands in the else branch. CanPlotGraph set
            // here gates the device write in the Isc, Vmp and Imp demo branches.
            if ((SelectedDevice.Module.PVSIMDeviceModel.FillFactor.Value > SelectedDevice.Module.PVSIMDeviceModel.FillFactor.MinValue) && (SelectedDevice.Module.PVSIMDeviceModel.FillFactor.Value < SelectedDevice.Module.PVSIMDeviceModel.FillFactor.MaxValue))
            {
                CanPlotGraph = true;
                ErrorMeassage = "";
            }
            else
            {
                CanPlotGraph = false;
                ErrorMeassage = "Fill Factor is Out Of Range";
            }

        }

        /// <summary>
        /// Vmp error checking method
        /// </summary>
        private void CheckVmpError()
        {
            // The limit is √FFmax · Voc, using the same square-root split the handlers use; for
            // example, FFmax 0.81 and Voc 40 V allow up to 36 V, and equal passes.
            if (SelectedDevice.Module.PVSIMDeviceModel.Vmp.Value <= Math.Sqrt(SelectedDevice.Module.PVSIMDeviceModel.FillFactor.MaxValue) * SelectedDevice.Module.PVSIMDeviceModel.Voc.Value)
            {
                VmpError = false;
                // The message is cleared only when CanPlotGraph is set, so a pending fill factor
                // message survives a passing Vmp.
                if (CanPlotGraph)
                {
                    ErrorMeassage = "";
                }
            }
            else
            {
                VmpError = true;
                ErrorMeassage = "Vmp Out Of Range";
            }
        }

        /// <summary>
        /// Imp error checking method
        /// </summary>
        private void CheckImpError()
        {
            // The limit is √FFmax · Isc; for example, FFmax 0.81 and Isc 8.5 A allow up to 7.65 A,
            // and equal passes. Unlike CheckVmpError, a pass clears ErrorMeassage unconditionally.
            if (SelectedDevice.Module.PVSIMDeviceModel.Imp.Value <= Math.Sqrt(SelectedDevice.Module.PVSIMDeviceModel.FillFactor.MaxValue) * SelectedDevice.Module.PVSIMDeviceModel.Isc.Value)
            {
                ImpError = false;
                ErrorMeassage = "";
            }
            else
            {
                ImpError = true;
                ErrorMeassage = "Imp Out Of Range";
            }
        }
        /// <summary>
        /// Irradiance correction voltage error checking method
        /// </summary>
        private void CheckCorrectionVocError()
        {
            // Kcoeff = ((Vcorr − Voc)/Voc) · ln(Gref)/(ln E − ln Gref), where Gref is
            // ReferenceIrradiance. For example, Voc 40 V, Vcorr 38 V, a reference of 1000 and E
            // 200 give −0.05 × 6.908/(−1.609) ≈ 0.215, which is inside 0 to 1. This method only
            // computes the value; the caller does the range test.
            Kcoeff = ((SelectedDevice.Module.PVSIMDeviceModel.IrradianceCorrectionVoltage.Value - SelectedDevice.Module.PVSIMDeviceModel.Voc.Value) / SelectedDevice.Module.PVSIMDeviceModel.Voc.Value) * (Math.Log(ReferenceIrradiance) / (Math.Log(SelectedDevice.Module.PVSIMDeviceModel.IrradianceCorrectionE.Value) - Math.Log(ReferenceIrradiance)));
        }
    }
}
