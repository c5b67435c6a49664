/*
 * Reads PV-simulator state from the selected device over live-update reads and mirrors it into the
 * device's module model and this view model's flags. Each call first refreshes the fast values
 * (MPPT, Pmp and the clipped status). At most every five seconds, unless the device's own status
 * interval is five or more, it also syncs the regulation mode, operating mode, curve type, curve
 * name, curve parameters and curve-load state. It finishes with the graph pointers when a curve is
 * loaded. The curve-load state kept in CurveState and IsCurveLoaded carries from one call to the
 * next, so the order of reads within a call matters.
 */
using System;
using System.Linq;
using System.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Diagrams.Core;
using DCRegen.Models;
using DCRegen.Utility;
using DeviceCommunication.Logging;

namespace DCRegen.ViewModel;

public partial class SteadyStateViewModel : ViewModelBase
{
    #region Methods
    /// <summary>
    /// One polling step, called repeatedly with CancelLiveUpdateToken passed to every read. Any
    /// exception from a read ends the step at that point and is only logged. Steps after the
    /// failing read do not run, including the stopwatch restart, so a failed five-second block is
    /// tried again on the next call.
    /// </summary>
    private void PvSimUpdateStatus()
    {
        try
        {
            // Outside PVSIM operating mode the method does nothing, so the stopwatch and curve
            // state stay as they were.
            if (SelectedDevice.Module.OperatingMode.ModeEnum is OperatingModeEnum.PVSIM)
            {
                // Demo devices keep whatever MPPT value the model already holds; only real devices
                // are read.
                if (!SelectedDevice.IsDemoDevice)
                {
                    // Rounding toward negative infinity at two decimals truncates downward, so
                    // 99.876 becomes 99.87 and -0.001 becomes -0.01.
                    SelectedDevice.Module.PVSIMDeviceModel.Mppt.Value = Math.Round(ReadValue.ReadDoubleLiveUpdate(SelectedDevice,
                                                                                                                  CommandNames.PvSimMeasMppt,
                                                                                                                  CancelLiveUpdateToken),
                                                                                   2, MidpointRounding.ToNegativeInfinity);
                }

                // The measured Pmp is divided by ReferenceIrradiance before rounding to two
                // decimals with the default to-even midpoint rule. For example, a quotient of
                // 0.4567 is stored as 0.46.
                SelectedDevice.Module.PVSIMDeviceModel.Pmp.Value = Math.Round(ReadValue.ReadDoubleLiveUpdate(SelectedDevice,
                                                                                                             CommandNames.PvSimMeasPmp,
                                                                                                             CancelLiveUpdateToken) / ReferenceIrradiance,
                                                                              2);
                // The match is case-insensitive and is a substring test, so any status text
                // containing "clipped" anywhere sets CLIPPED. Any other reply clears the status to
                // an empty string.
                if (ReadValue.ReadStringLiveUpdate(SelectedDevice,
                                                      CommandNames.PvsimStatus,
                                                      CancelLiveUpdateToken).ToLower().Contains("Clipped".ToLower()))
                {
                    SelectedDevice.Module.PVSIMDeviceModel.Status = "CLIPPED";
                }
                else
                {
                    SelectedDevice.Module.PVSIMDeviceModel.Status = "";
                }

                // For demo devices the device-side regulation mode simply follows the selected
                // one, because no device reply is used for it here.
                if (SelectedDevice.IsDemoDevice)
                {
                    SelectedDevice.Module.DeviceRegMode = SelectedDevice.Module.RegMode;
                }
                // The slow block runs when five seconds have passed since the last restart, or on
                // every call if the device's status interval is already five or more. For example,
                // with an interval of 1 and the stopwatch at 3.2 s the block is skipped; at 5.1 s
                // it runs and the stopwatch is restarted at the end.
                if (updateStatusStopWatch.Elapsed.TotalSeconds >= 5 || SelectedDevice.StatusUpdateTimeInterval >= 5)
                {
                    string RegModeResponse = ReadValue.ReadStringLiveUpdate(SelectedDevice,
                                                                            CommandNames.OutputProtectionMode,
                                                                            CancelLiveUpdateToken);

                    // This block runs only when a response arrived, it differs from the current
                    // mode, and some mode name matches it.
                    if (RegModeResponse != null && SelectedDevice.Module.RegMode?.Name.ToUpper() != RegModeResponse.ToUpper()
                        && SelectedDevice.Module.RegModes.Any(x => x.Name.ToString().ToLowerInvariant() == RegModeResponse.ToLowerInvariant()))
                    {
                        // Every regulation mode is flagged IsJustRead before RegMode is replaced
                        // and unflagged right after. The new selection is therefore made while the
                        // flags are set, and they are clear again once the assignment returns.
                        SelectedDevice.Module.RegModes.ForEach(x => x.IsJustRead = true);
                        // FirstOrDefault picks the mode whose name matches the response ignoring
                        // case; the check above ensures one exists.
                        SelectedDevice.Module.RegMode = SelectedDevice.Module.RegModes.FirstOrDefault(x => x.Name.ToString().ToLowerInvariant() == RegModeResponse.ToLowerInvariant());
                        SelectedDevice.Module.RegModes.ForEach(x => x.IsJustRead = false);
                    }

                    // A count above one lets the curve sync run even when steady state is not
                    // active on this module.
                    int deviceCount = ApplicationContext.Instance.MainViewViewModel.SelectedDeviceList.Count();
                    // Repeated after the regulation-mode sync so a demo device's DeviceRegMode
                    // reflects a RegMode that may have just changed.
                    if (SelectedDevice.IsDemoDevice)
                    {
                        SelectedDevice.Module.DeviceRegMode = SelectedDevice.Module.RegMode;
                    }
                    string resPvSimCurveType = ReadValue.ReadStringLiveUpdate(SelectedDevice,
                                                                                   CommandNames.PvsimTypeSelection,
                                                                                   CancelLiveUpdateToken);
                    // The curve-type reply counts as steady state if it equals "steady state" or
                    // "steadystate" ignoring case, or is exactly "0". Any other reply falls
                    // through to the profiles check below.
                    if (resPvSimCurveType.ToLowerInvariant() == "Steady State".ToLowerInvariant()
                        || resPvSimCurveType.ToLowerInvariant() == "SteadyState".ToLowerInvariant()
                        || resPvSimCurveType == "0")
                    {
                        if (SelectedDevice.Module.IsSteadyStateActive || deviceCount > 1)
                        {
                            string resCurveType = ReadValue.ReadStringLiveUpdate(SelectedDevice,
                                                                                 CommandNames.PvsimModeSelection,
                                                                                 CancelLiveUpdateToken);
                            // The first operating mode whose name contains the reply, ignoring
                            // case, is chosen, so list order decides between modes whose names
                            // share the reply text.
                            var operatingMode = SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingModes
                                                              .FirstOrDefault(x => x.Name.ToLowerInvariant()
                                                                                    .Contains(resCurveType.ToLowerInvariant()));
                            // A null Name means no match was found; demo devices never take the
                            // mode from the device here.
                            if (operatingMode.Name != null && !SelectedDevice.IsDemoDevice)
                            {
                                // On the first successful read, when no operating mode is set yet,
                                // the device's mode is adopted directly.
                                if (SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingMode.Name == null)
                                {
                                    SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingMode = operatingMode;
                                }
                                // Afterwards the model is updated only when the device reports a
                                // different mode. The lookup is repeated with the same reply, so
                                // it yields the same mode found above.
                                if (SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingMode.Name != null
                                    && operatingMode != SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingMode)
                                {
                                    SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingMode = SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingModes
                                                                                                                .FirstOrDefault(x => x.Name.ToLowerInvariant()
                                                                                                                                     .Contains(resCurveType.ToLowerInvariant()));
                                }
                            }

                            // The switch uses the model's current operating mode, which for demo
                            // devices is whatever is already set rather than the device reply.
                            switch (SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingMode.ModeEnum)
                            {
                                case PvSimOperatingModesEnum.Standard:
                                    // IsStandardMode also gates the curve-load callback further
                                    // down.
                                    IsStandardMode = true;
                                    break;

                                case PvSimOperatingModesEnum.Array:
                                    IsStandardMode = false;
                                    SelectedDevice.Module.PVSIMDeviceModel.SelectedPowerLevel.IsJustRead = true;
                                    // The chained assignment stores 100 in the selected power
                                    // level and the same value in PvSimPrevPowLevel, so the
                                    // remembered previous level matches the forced full power.
                                    PvSimPrevPowLevel = SelectedDevice.Module.PVSIMDeviceModel.SelectedPowerLevel.Value = 100;
                                    break;
                            }

                            // Assigned from the curve-load reply after the mode-specific work and
                            // compared against the previous cycle's CurveState.
                            bool iSCurveLoad;
                            if (SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingMode.ModeEnum == PvSimOperatingModesEnum.Standard)
                            {
                                // Cleared on every standard-mode pass and set again only when the
                                // device's curve type differs from the selected one in this same
                                // pass.
                                stopSCPI = false;

                                string resCurveTypeSel = ReadValue.ReadStringLiveUpdate(SelectedDevice,
                                                                                        CommandNames.PvsimSelectedCurveType,
                                                                                        CancelLiveUpdateToken);
                                // Selects the first curve type whose name contains the reply,
                                // ignoring case; a null Name means no curve type matched.
                                var selectedCurveTYpe
                                    = SelectedDevice.Module.PVSIMDeviceModel.PvSimCurveTypes.FirstOrDefault(x => x.Name.ToString().ToLowerInvariant()
                                                                                                              .Contains(resCurveTypeSel.ToLowerInvariant()));
                                if (selectedCurveTYpe.Name != null && !SelectedDevice.IsDemoDevice)
                                {
                                    // When no curve type has been selected yet, it is flagged as
                                    // just read and the device's type is adopted without setting
                                    // stopSCPI.
                                    if (SelectedDevice.Module.PVSIMDeviceModel.PvSimSelectedCurveType.Name == null)
                                    {
                                        SelectedDevice.Module.PVSIMDeviceModel.PvSimSelectedCurveType.IsJustRead = true;
                                        SelectedDevice.Module.PVSIMDeviceModel.PvSimSelectedCurveType = selectedCurveTYpe;
                                    }
                                    //If Not Equal Stop Previous SCPI
                                    if (SelectedDevice.Module.PVSIMDeviceModel.PvSimSelectedCurveType.Name != null)
                                    {
                                        // A difference in name, ignoring case, sets stopSCPI. All
                                        // curve types are then flagged as just read and the
                                        // matching entry is selected by a second containment
                                        // lookup on the found name.
                                        if (selectedCurveTYpe.Name.ToString().ToLowerInvariant() != SelectedDevice.Module.PVSIMDeviceModel.PvSimSelectedCurveType.Name.ToLowerInvariant())
                                        {
                                            stopSCPI = true;
                                            SelectedDevice.Module.PVSIMDeviceModel.PvSimCurveTypes.ForEach(x => x.IsJustRead = true);
                                            SelectedDevice.Module.PVSIMDeviceModel.PvSimSelectedCurveType = SelectedDevice.Module.PVSIMDeviceModel.PvSimCurveTypes
                                            .FirstOrDefault(x => x.Name.ToString().ToLowerInvariant().Contains(selectedCurveTYpe.Name.ToString().ToLowerInvariant()));
                                        }
                                        else
                                        {
                                            stopSCPI = false;
                                        }
                                    }
                                }

                                // The curve name reply is matched by substring, ignoring case,
                                // against the available curve list; curve stays null when nothing
                                // matches.
                                string resCurve = ReadValue.ReadStringLiveUpdate(SelectedDevice,
                                                                                 CommandNames.PvsimCurveSelection,
                                                                                 CancelLiveUpdateToken);
                                var curve = SelectedDevice.Module.PVSIMDeviceModel.AvailableCurveList
                                                          .FirstOrDefault(x => x.ToLowerInvariant()
                                                                               .Contains(resCurve.ToLowerInvariant()));
                                if (curve != null && !SelectedDevice.IsDemoDevice)
                                {
                                    // The curve name is written when none is set yet, or when it
                                    // differs ignoring case. A difference only in letter case
                                    // leaves the stored name alone.
                                    if (SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedCurveType.Name == null)
                                    {
                                        SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedCurveType.Name = curve;
                                    }
                                    if (SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedCurveType.Name != null && curve.ToLowerInvariant()
                                        != SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedCurveType.Name.ToLowerInvariant())
                                    {
                                        SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedCurveType.Name = curve;
                                    }
                                }
                                // The switch uses the selected curve type after the sync above;
                                // other curve types do no extra work here.
                                switch (SelectedDevice.Module.PVSIMDeviceModel.PvSimSelectedCurveType.ModeEnum)
                                {
                                    // SNL curves always run at full power. The irradiance and
                                    // temperature read from the device are copied into the model
                                    // only when they differ. Each change recomputes the corrected
                                    // points, so both changing in one cycle recomputes them twice.
                                    case PvSimCurveTypeEnum.SNL when curve != null:
                                    {
                                        // Power level and PvSimPrevPowLevel are forced to 100
                                        // together, as in the array branch.
                                        SelectedDevice.Module.PVSIMDeviceModel.SelectedPowerLevel.IsJustRead = true;
                                        PvSimPrevPowLevel = SelectedDevice.Module.PVSIMDeviceModel.SelectedPowerLevel.Value = 100;
                                        double sourceIrradiance = ReadValue.ReadDoubleLiveUpdate(SelectedDevice,
                                                                                                 CommandNames.PvsimSourceIrradiance,
                                                                                                 CancelLiveUpdateToken);
                                        double sourceTemp = ReadValue.ReadDoubleLiveUpdate(SelectedDevice,
                                                                                           CommandNames.PvsimSourceTemp,
                                                                                           CancelLiveUpdateToken);
                                        if (SelectedDevice.Module.PVSIMDeviceModel.CurveIrradiance.Value != sourceIrradiance)
                                        {
                                            SelectedDevice.Module.PVSIMDeviceModel.CurveIrradiance.IsJustRead = true;
                                            SelectedDevice.Module.PVSIMDeviceModel.CurveIrradiance.Value = sourceIrradiance;
                                            getCorrectedSNLPoints();
                                        }
                                        if (SelectedDevice.Module.PVSIMDeviceModel.CurveTemperature.Value != sourceTemp)
                                        {
                                            SelectedDevice.Module.PVSIMDeviceModel.CurveTemperature.IsJustRead = true;
                                            SelectedDevice.Module.PVSIMDeviceModel.CurveTemperature.Value = sourceTemp;
                                            getCorrectedSNLPoints();
                                        }
                                        break;
                                    }

                                    #region Dynamic shown in Curve mode implementation
                                    case PvSimCurveTypeEnum.EN50530:
                                        // Marked as selected on every pass with this curve type.
                                        // The detailed reads below run only if the previous pass
                                        // found the curve loaded, because IsCurveLoaded is updated
                                        // only at the end of this block.
                                        SelectedDevice.Module.PVSIMDeviceModel.SourceCurveSelected = true;
                                        if (SelectedDevice.Module.PVSIMDeviceModel.IsCurveLoaded)
                                        {
                                            string resTech = ReadValue.ReadStringLiveUpdate(SelectedDevice,
                                                                                            CommandNames.PvsimENCurveTechnologyType,
                                                                                            CancelLiveUpdateToken);
                                            string tech = "";
                                            // The technology reply may be a numeric code ("0" or
                                            // "1") or the enum name in any case. Any other reply
                                            // leaves tech empty before the lookup.
                                            if (resTech == "0" || resTech.ToLowerInvariant() == PvSimTechnologyTypeEnum.cSi.ToString().ToLowerInvariant())
                                            {
                                                tech = PvSimTechnologyTypeEnum.cSi.ToString();
                                            }
                                            else if (resTech == "1" || resTech.ToLowerInvariant() == PvSimTechnologyTypeEnum.ThinFilm.ToString().ToLowerInvariant())
                                            {
                                                tech = PvSimTechnologyTypeEnum.ThinFilm.ToString();
                                            }
                                            // The first technology entry whose upper-cased text
                                            // contains tech is taken as the selected name.
                                            SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedTechnologyType.Name = SelectedDevice.Module.PVSIMDeviceModel
                                                          .TechnologyType.FirstOrDefault(x => x.ToUpperInvariant().Contains(tech.ToUpperInvariant()));

                                            string resTestType = ReadValue.ReadStringLiveUpdate(SelectedDevice,
                                                                                                CommandNames.PvSimSourceENCurveTestType,
                                                                                                CancelLiveUpdateToken);
                                            string testType = "";
                                            // The test-type reply is decoded like the technology
                                            // reply: "0" or "STATIC" maps to static, and "1" or
                                            // "DYNAMIC" maps to dynamic, in any case.
                                            if (resTestType == "0" || resTestType.ToLowerInvariant() == PvSimTestTypeEnum.STATIC.ToString().ToLowerInvariant())
                                            {
                                                testType = PvSimTestTypeEnum.STATIC.ToString();
                                            }
                                            else if (resTestType == "1" || resTestType.ToLowerInvariant() == PvSimTestTypeEnum.DYNAMIC.ToString().ToLowerInvariant())
                                            {
                                                testType = PvSimTestTypeEnum.DYNAMIC.ToString();
                                            }
                                            if (testType != null)
                                            {
                                                // The test type is filled in when unset, or replaced
                                                // when the decoded text differs ignoring case, using
                                                // the first TestType entry containing it.
                                                if (SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedTestType.Name == null)
                                                {
                                                    SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedTestType.Name = SelectedDevice.Module.PVSIMDeviceModel
                                                                  .TestType.FirstOrDefault(x => x.ToUpperInvariant().Contains(testType.ToUpperInvariant()));
                                                }
                                                if (SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedTestType.Name != null
                                                    && testType.ToLowerInvariant() != SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedTestType.Name.ToLowerInvariant())
                                                {
                                                    SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedTestType.Name = SelectedDevice.Module.PVSIMDeviceModel
                                                                                     .TestType.FirstOrDefault(x => x.ToUpperInvariant().Contains(testType.ToUpperInvariant()));
                                                }
                                            }

                                            // The flag is raised before the read, so it is already
                                            // set when the rated power value is assigned two lines
                                            // below.
                                            SelectedDevice.Module.PVSIMDeviceModel.SourceRatedPower.IsJustRead = true;
                                            double sourceRatedPower = ReadValue.ReadDoubleLiveUpdate(SelectedDevice,
                                                                                                     CommandNames.PvsimSourceENCurveRatedPower,
                                                                                                     CancelLiveUpdateToken);
                                            SelectedDevice.Module.PVSIMDeviceModel.SourceRatedPower.Value = sourceRatedPower;
                                            // A dynamic test shows the rated power unchanged and
                                            // recomputes the EN50530 curve after each changed
                                            // irradiance or temperature. The curve is recomputed
                                            // twice if both change in one pass.
                                            if (SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedTestType.Name.ToLowerInvariant() == PvSimTestTypeEnum.DYNAMIC.ToString().ToLowerInvariant())
                                            {
                                                SelectedDevice.Module.PVSIMDeviceModel.SourceRatedPowerDisplay.IsJustRead = true;
                                                SelectedDevice.Module.PVSIMDeviceModel.SourceRatedPowerDisplay.Value = sourceRatedPower;
                                                SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.IsJustRead = true;
                                                SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.Value = ReadValue.ReadDoubleLiveUpdate(SelectedDevice,
                                                                                                                  CommandNames.PvsimSourceENCurveRatedVolt,
                                                                                                                  CancelLiveUpdateToken);
                                                double sourceIrradiance = ReadValue.ReadDoubleLiveUpdate(SelectedDevice,
                                                                                                         CommandNames.PvsimSourceIrradiance,
                                                                                                         CancelLiveUpdateToken);
                                                double sourceTemp = ReadValue.ReadDoubleLiveUpdate(SelectedDevice,
                                                                                                   CommandNames.PvsimSourceTemp,
                                                                                                   CancelLiveUpdateToken);
                                                if (SelectedDevice.Module.PVSIMDeviceModel.CurveIrradiance.Value != sourceIrradiance)
                                                {
                                                    SelectedDevice.Module.PVSIMDeviceModel.CurveIrradiance.IsJustRead = true;
                                                    SelectedDevice.Module.PVSIMDeviceModel.CurveIrradiance.Value = sourceIrradiance;
                                                    getEN50530Curve();
                                                }
                                                if (SelectedDevice.Module.PVSIMDeviceModel.CurveTemperature.Value != sourceTemp)
                                                {
                                                    SelectedDevice.Module.PVSIMDeviceModel.CurveTemperature.IsJustRead = true;
                                                    SelectedDevice.Module.PVSIMDeviceModel.CurveTemperature.Value = sourceTemp;
                                                    getEN50530Curve();
                                                }
                                            }
                                            else
                                            {
                                                SelectedDevice.Module.PVSIMDeviceModel.SourceRatedPowerDisplay.IsJustRead = true;
                                                // A static test scales the displayed rated power
                                                // back by the power level percentage. For example,
                                                // 5000 at a 50 % level gives 5000 / 0.5 = 10000. A
                                                // level of 0 divides by zero in double arithmetic
                                                // and yields infinity rather than throwing.
                                                SelectedDevice.Module.PVSIMDeviceModel.SourceRatedPowerDisplay.Value = sourceRatedPower / (SelectedDevice.Module.PVSIMDeviceModel.SelectedPowerLevel.Value / 100);
                                                SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.IsJustRead = true;
                                                SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.Value = ReadValue.ReadDoubleLiveUpdate(SelectedDevice,
                                                                                                                  CommandNames.PvsimSourceENCurveRatedVolt,
                                                                                                                  CancelLiveUpdateToken);
                                                // Only the first checked voltage mode, tried in
                                                // index order 0, 1, 2, receives the source voltage.
                                                // If none is checked, no voltage mode value changes.
                                                if (PvSimVoltageModes[0].IsChecked)
                                                {
                                                    SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.IsJustRead = true;
                                                    PvSimVoltageModes[0].Value = SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.Value;
                                                }
                                                else if (PvSimVoltageModes[1].IsChecked)
                                                {
                                                    SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.IsJustRead = true;
                                                    PvSimVoltageModes[1].Value = SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.Value;
                                                }
                                                else if (PvSimVoltageModes[2].IsChecked)
                                                {
                                                    SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.IsJustRead = true;
                                                    PvSimVoltageModes[2].Value = SelectedDevice.Module.PVSIMDeviceModel.SourceVoltage.Value;
                                                }
                                            }
                                            #endregion
                                        }

                                        break;
                                }
                            }
                            var res = ReadValue.ReadStringLiveUpdate(SelectedDevice,
                                                                     CommandNames.PvsimCurveLoad,
                                                                     CancelLiveUpdateToken);
                            // Only the exact reply "loaded", ignoring case, counts as loaded for
                            // detecting the transition.
                            iSCurveLoad = res.ToLowerInvariant() == "loaded".ToLowerInvariant() ? true : false;
                            // CurveState still holds the previous cycle's value here, so this
                            // fires once on the change from unloaded to loaded and not on every
                            // loaded poll.
                            if (CurveState != iSCurveLoad)
                            {
                                if (iSCurveLoad)
                                {
                                    // Dispatcher.Invoke blocks this thread until OnLoadCurve has
                                    // run on the UI thread, and the curve is loaded only while in
                                    // standard mode.
                                    Application.Current.Dispatcher.Invoke(new Action(() =>
                                    {
                                        if (IsStandardMode)
                                        {
                                            OnLoadCurve();
                                        }
                                    }));
                                }
                            }
                            // Demo devices report the load state as "1", real devices as "loaded".
                            // CurveState is updated only after the transition check above has used
                            // its old value.
                            if (SelectedDevice.IsDemoDevice)
                            {
                                CurveState = res.ToLowerInvariant() == "1".ToLowerInvariant() ? true : false;
                            }
                            else
                            {
                                CurveState = res.ToLowerInvariant() == "loaded".ToLowerInvariant() ? true : false;
                            }
                            // IsCurveLoaded is read on the next pass by the EN50530 branch and, in
                            // this call, by the pointer update after the slow block.
                            SelectedDevice.Module.PVSIMDeviceModel.IsCurveLoaded = CurveState;
                            // On demo devices the profile time grows by Speed on each slow-block
                            // pass while plotting is allowed. It stops once it reaches 50000, so
                            // 49990 with a speed of 20 becomes 50010 and then stays there.
                            if (canPlotLiveTime && SelectedDevice.IsDemoDevice && SelectedDevice.Module.PVSIMDeviceModel.CurrentProfileTime.Value < 50000)
                            {
                                SelectedDevice.Module.PVSIMDeviceModel.CurrentProfileTime.Value = SelectedDevice.Module.PVSIMDeviceModel.CurrentProfileTime.Value
                                                                                                  + SelectedDevice.Module.PVSIMDeviceModel.Speed
                                                                                                                  .Value;
                            }
                        }
                    }
                    //Dynamic and Profile should be shown always even it mode is standard mode or profile.uses in Default and Pvsim both cases
                    else if (SelectedDevice.Module.PVSIMDeviceModel.SourceSelectedTestType.Name.ToLowerInvariant() == "dynamic".ToLowerInvariant()
                             && resPvSimCurveType.ToLowerInvariant() == "profiles".ToLowerInvariant())
                    {
                        SelectedDevice.Module.PVSIMDeviceModel.SelectedPowerLevel.IsJustRead = true;
                        PvSimPrevPowLevel = SelectedDevice.Module.PVSIMDeviceModel.SelectedPowerLevel.Value = 100;
                    }
                    // Restarted only after the whole slow block completes, so the next full sync
                    // is at least five seconds away unless the status interval bypasses the check.
                    updateStatusStopWatch.Restart();
                }
                // Unlike the slow block, this runs on every call while steady state is active and
                // a curve is loaded, using the IsCurveLoaded value set above when the slow block
                // ran.
                if (SelectedDevice.Module.IsSteadyStateActive && SelectedDevice.Module.PVSIMDeviceModel.IsCurveLoaded)
                {
                    ReadValue.GetPVSIMPointerData(SelectedDevice,
                                                  SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollection,
                                                  DisplayVmp,
                                                  DisplayPmp,
                                                  DisplayVoc);

                    // The pointer copies come after GetPVSIMPointerData, so they take whatever the
                    // model's voltage and power pointers hold once that call returns.
                    SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphParamsCollectionPointer
                        = SelectedDevice.Module.PVSIMDeviceModel.PvSimVoltgaePointer;
                    SelectedDevice.Module.PVSIMDeviceModel.PvSimSourceGraphPowerPointer
                        = SelectedDevice.Module.PVSIMDeviceModel.PvSimPowerPointer;
                }
            }
        }
        catch (Exception sb)
        {
            // Only the message is logged and nothing is rethrown, so the caller keeps polling and
            // the next call starts from the top.
            Logger.Log(Logger.LogSeverity.Error, sb.Message);
        }
    }
    #endregion
}
