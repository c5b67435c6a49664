/*
 * UpdateValue takes the device's reply to one query command and applies it to the PoNS settings of
 * the selected device. Each region runs only when the command equals its own CommandNames member.
 * It maps the reply, either a numeric code or text, to an enum value, and then makes the list
 * entry carrying that value the current selection, with IsJustRead raised on the entries before
 * the assignment and cleared after it. Some regions start further reads from the device: a
 * non-parallel chassis calls ReadSettings, regulation mode reads its mode-specific limits through
 * ReadValue.ReadDouble, and programming type picks the slew commands and then calls getSlewData
 * and loadData. The remote inhibit state reply is read using the remote inhibit type already
 * stored, so the type must be applied first.
 */
using DCRegen.Models;
using DeviceCommunication;
using System;
using System.Linq;
using System.Threading.Tasks;
using Telerik.Windows.Diagrams.Core;

namespace DCRegen.ViewModel
{
    /// <summary>
    /// Perform operations on <see cref="SelectedDevice.Module.Pons"/>.
    /// </summary>
    partial class PonsConfigurationViewModel : Telerik.Windows.Controls.ViewModelBase
    {
        /// <summary>
        /// Used for updating values when PoNS module is detected.
        /// </summary>
        /// <param name="response">Command response.</param>
        /// <param name="command">Command.</param>
        private void UpdateValue(string response, CommandNames command)
        {
            // Each local holds the value a region falls back to when the reply matches none of its
            // options, because the lookup below the parsing always uses it. For example, a
            // PonsoutputSense reply of "2" leaves sense at LOCAL, so LOCAL is selected.
            OutputSenseEnum sense = OutputSenseEnum.LOCAL;
            ACInputEnum acinput = ACInputEnum.HIGHLINE;
            ExtRefModeEnum extRefMode = ExtRefModeEnum.Int;
            ExtRefSourceEnum extRefSour = ExtRefSourceEnum.Volt;
            RemoteInhibitModeEnum remoteMode = RemoteInhibitModeEnum.LIVE;
            RemoteInhibitTypeEnum remoteType = RemoteInhibitTypeEnum.ACTIVESOURCE;
            RemoteInhibitStateEnum remoteState = RemoteInhibitStateEnum.LOW;
            PolarityEnum polRelay = PolarityEnum.NORMAL;
            IsolationRelayEnum isoRelay = IsolationRelayEnum.DISABLE;
            ParallelOperatingModeEnum parOperMode = ParallelOperatingModeEnum.MaxPower;
            ChassisTypeEnum chassisType = ChassisTypeEnum.PARALLEL;
            SeriesModeEnum seriesMode = SeriesModeEnum.NONGROUNDED;


            #region OutputSense
            // The regions are separate if statements, not an else-if chain, so control passes
            // through every test and runs only the bodies whose command matches.
            if (command == CommandNames.PonsoutputSense)
            {
                // The numeric code must match exactly, with no trimming, while text is upper-cased
                // and trimmed first. So " remote " selects REMOTE, but " 1" matches neither test
                // and falls back to LOCAL.
                if (response == "0" || response.ToUpper().Trim() == "LOCAL")
                {
                    sense = OutputSenseEnum.LOCAL;

                }
                else if (response == "1" || response.ToUpper().Trim() == "REMOTE")
                {
                    sense = OutputSenseEnum.REMOTE;
                }
                // The same three-step pattern recurs in the regions below: raise IsJustRead on
                // every option, assign the matching option as the selection, then clear the flag
                // on every option. If no option carries the parsed enum, FirstOrDefault yields
                // null, and that null is assigned.
                SelectedDevice.Module.Pons.OutputSenses.ForEach(x => x.IsJustRead = true);
                SelectedDevice.Module.Pons.OutputSense = SelectedDevice.Module.Pons.OutputSenses.FirstOrDefault(x => x.ModeEnum == sense);
                SelectedDevice.Module.Pons.OutputSenses.ForEach(x => x.IsJustRead = false);
            }
            #endregion

            #region ACInput
            if (command == CommandNames.PonsACInputConfig)
            {
                // Text is matched by substring, so "HIGHLINE" and "HIGH LINE" both give HIGHLINE.
                // HIGH is tested first, so a reply containing both words is taken as high line.
                if (response == "0" || response.ToUpper().Contains("HIGH".ToUpper()))
                {
                    acinput = ACInputEnum.HIGHLINE;

                }
                else if (response == "1" || response.ToUpper().Contains("LOW".ToUpper()))
                {
                    acinput = ACInputEnum.LOWLINE;
                }
                SelectedDevice.Module.Pons.ACInput.IsJustRead = true;
                SelectedDevice.Module.Pons.ACInputs.ForEach(x => x.IsJustRead = true);
                SelectedDevice.Module.Pons.ACInput = SelectedDevice.Module.Pons.ACInputs.FirstOrDefault(x => x.ModeEnum == acinput);
                SelectedDevice.Module.Pons.ACInputs.ForEach(x => x.IsJustRead = false);
                SelectedDevice.Module.Pons.ACInput.IsJustRead = false;
            }
            #endregion

            #region Chassis Type
            if (command == CommandNames.PONSChassisType)
            {
                // These comparisons upper-case the reply but don't trim it. Split phase is
                // accepted both with and without spaces, as "SERIESSPLITPHASE" or "SERIES SPLIT
                // PHASE".
                if (response == "0" || response.ToUpper() == "PARALLEL")
                {
                    chassisType = ChassisTypeEnum.PARALLEL;

                }
                else if (response == "1" || response.ToUpper() == "SERIES")
                {
                    chassisType = ChassisTypeEnum.SERIES;

                }
                else if (response == "2" || response.ToUpper() == "SERIESSPLITPHASE" || response.ToUpper() == "SERIES SPLIT PHASE")
                {
                    chassisType = ChassisTypeEnum.SERIESSPLITPHASE;

                }
                SelectedDevice.Module.Pons.ChassisTypes.ForEach(x => x.IsJustRead = true);
                SelectedDevice.Module.Pons.ChassisType = SelectedDevice.Module.Pons.ChassisTypes.FirstOrDefault(x => x.ModeEnum == chassisType);
                SelectedDevice.Module.Pons.ChassisTypes.ForEach(x => x.IsJustRead = false);
                // The test reads the selection that was just assigned, not the parsed local.
                // Series and series split phase both clear IsParallelType and call ReadSettings to
                // read the settings again, while parallel only sets the flag.
                if (SelectedDevice.Module.Pons.ChassisType.ModeEnum != ChassisTypeEnum.PARALLEL)
                {
                    IsParallelType = false;
                    ReadSettings();
                }
                else
                {
                    IsParallelType = true;
                }
            }
            #endregion

            #region Series Mode
            if (command == CommandNames.PONSSeriesMode)
            {
                // Both spellings of the non-grounded name are accepted, with or without the
                // hyphen. Any unmatched reply keeps the NONGROUNDED default.
                if (response == "0" || response.ToUpper() == "NONGROUNDED" || response.ToUpper() == "NON-GROUNDED")
                {
                    seriesMode = SeriesModeEnum.NONGROUNDED;

                }
                else if (response == "1" || response.ToUpper() == "GROUNDED")
                {
                    seriesMode = SeriesModeEnum.GROUNDED;

                }
                SelectedDevice.Module.Pons.SeriesModes.ForEach(x => x.IsJustRead = true);
                SelectedDevice.Module.Pons.SeriesMode = SelectedDevice.Module.Pons.SeriesModes.FirstOrDefault(x => x.ModeEnum == seriesMode);
                SelectedDevice.Module.Pons.SeriesModes.ForEach(x => x.IsJustRead = false);
            }
            #endregion
            #region Parallel Operating Mode 
            if (command == CommandNames.PONSSystemParallelMode)
            {
                // MAX POWER and MAX CURRENT are accepted with or without the space, as are the
                // codes 0 and 1. Anything else keeps MaxPower.
                if (response == "0" || response.ToUpper() == "MAXPOWER" || response.ToUpper() == "MAX POWER")
                {
                    parOperMode = ParallelOperatingModeEnum.MaxPower;

                }
                else if (response == "1" || response.ToUpper() == "MAXCURRENT" || response.ToUpper() == "MAX CURRENT")
                {
                    parOperMode = ParallelOperatingModeEnum.MaxCurrent;

                }
                SelectedDevice.Module.Pons.ParOperModes.ForEach(x => x.IsJustRead = true);
                SelectedDevice.Module.Pons.ParallelOperatingMode = SelectedDevice.Module.Pons.ParOperModes.FirstOrDefault(x => x.ModeEnum == parOperMode);
                SelectedDevice.Module.Pons.ParOperModes.ForEach(x => x.IsJustRead = false);
            }
            #endregion

            #region ExtVoltMode
            // Mode replies are matched by substring after upper-casing and trimming, so "INTERNAL"
            // gives Int and "EXTERNAL" gives Ext. INT is tested first, and a reply containing
            // neither keeps Int.
            if (command == CommandNames.PonsVoltProgMode)
            {
                extRefMode = ExtRefModeEnum.Int;
                if (response.ToUpper().Trim().Contains("INT"))
                {
                    extRefMode = ExtRefModeEnum.Int;
                }
                else if (response.ToUpper().Trim().Contains("EXT"))
                {
                    extRefMode = ExtRefModeEnum.Ext;
                }
                // The option with the parsed mode is flagged a second time on the next line, on
                // top of the whole-list flag. All flags are then cleared after the assignment.
                SelectedDevice.Module.Pons.ExtRef.VoltExtRefModes.ForEach(x => x.IsJustRead = true);
                SelectedDevice.Module.Pons.ExtRef.VoltExtRefModes.FirstOrDefault(x => x.ModeEnum == extRefMode).IsJustRead = true;
                SelectedDevice.Module.Pons.ExtRef.VoltExtRefMode = SelectedDevice.Module.Pons.ExtRef.VoltExtRefModes.FirstOrDefault(x => x.ModeEnum == extRefMode);
                SelectedDevice.Module.Pons.ExtRef.VoltExtRefModes.ForEach(x => x.IsJustRead = false);
            }
            #endregion

            #region ExtCurrentMode
            // This region does not set extRefMode before parsing. On a reply containing neither
            // INT nor EXT, the lookup uses extRefMode as it stands, which is Int from its
            // declaration.
            if (command == CommandNames.PonsCurrentProgMode)
            {
                if (response.ToUpper().Trim().Contains("INT"))
                {
                    extRefMode = ExtRefModeEnum.Int;
                }
                else if (response.ToUpper().Trim().Contains("EXT"))
                {
                    extRefMode = ExtRefModeEnum.Ext;
                }
                SelectedDevice.Module.Pons.ExtRef.CurrExtRefModes.ForEach(x => x.IsJustRead = true);
                SelectedDevice.Module.Pons.ExtRef.CurrExtRefMode = SelectedDevice.Module.Pons.ExtRef.CurrExtRefModes.FirstOrDefault(x => x.ModeEnum == extRefMode);
                SelectedDevice.Module.Pons.ExtRef.CurrExtRefModes.ForEach(x => x.IsJustRead = false);
            }
            #endregion
            #region ExtVoltProt
            // This region handles the overvoltage protection reference mode, with the same
            // INT-before-EXT substring rule and the same Int default as the voltage mode region.
            if (command == CommandNames.PonsVoltProtProgMode)
            {
                extRefMode = ExtRefModeEnum.Int;
                if (response.ToUpper().Trim().Contains("INT"))
                {
                    extRefMode = ExtRefModeEnum.Int;
                }
                else if (response.ToUpper().Trim().Contains("EXT"))
                {
                    extRefMode = ExtRefModeEnum.Ext;
                }
                SelectedDevice.Module.Pons.ExtRef.OVPExtRefModes.ForEach(x => x.IsJustRead = true);
                SelectedDevice.Module.Pons.ExtRef.OVPExtRefMode = SelectedDevice.Module.Pons.ExtRef.OVPExtRefModes.FirstOrDefault(x => x.ModeEnum == extRefMode);
                SelectedDevice.Module.Pons.ExtRef.OVPExtRefModes.ForEach(x => x.IsJustRead = false);
            }
            #endregion

            #region PonsVoltProgSource
            // The reference source is chosen by substring: VOLT is tested before CURR, so
            // "VOLTAGE" gives Volt and "CURRENT" gives Curr. A reply containing neither keeps
            // Volt.
            if (command == CommandNames.PonsVoltProgSource)
            {
                extRefSour = ExtRefSourceEnum.Volt;
                if (response.ToUpper().Trim().Contains("VOLT"))
                {
                    extRefSour = ExtRefSourceEnum.Volt;
                }
                else if (response.ToUpper().Trim().Contains("CURR"))
                {
                    extRefSour = ExtRefSourceEnum.Curr;
                }
                SelectedDevice.Module.Pons.ExtRef.VoltExtRefSources.ForEach(x => x.IsJustRead = true);
                SelectedDevice.Module.Pons.ExtRef.VoltExtRefSource = SelectedDevice.Module.Pons.ExtRef.VoltExtRefSources.FirstOrDefault(x => x.ModeEnum == extRefSour);
                SelectedDevice.Module.Pons.ExtRef.VoltExtRefSources.ForEach(x => x.IsJustRead = false);
            }
            #endregion
            #region PonsCurrentProgSource
            // This is the current reference source, parsed by the same VOLT-before-CURR rule as
            // the voltage source above. It writes to CurrExtRefSource instead of VoltExtRefSource.
            if (command == CommandNames.PonsCurrentProgSource)
            {
                extRefSour = ExtRefSourceEnum.Volt;
                if (response.ToUpper().Trim().Contains("VOLT"))
                {
                    extRefSour = ExtRefSourceEnum.Volt;
                }
                else if (response.ToUpper().Trim().Contains("CURR"))
                {
                    extRefSour = ExtRefSourceEnum.Curr;
                }
                SelectedDevice.Module.Pons.ExtRef.CurrExtRefSources.ForEach(x => x.IsJustRead = true);
                SelectedDevice.Module.Pons.ExtRef.CurrExtRefSource = SelectedDevice.Module.Pons.ExtRef.CurrExtRefSources.FirstOrDefault(x => x.ModeEnum == extRefSour);
                SelectedDevice.Module.Pons.ExtRef.CurrExtRefSources.ForEach(x => x.IsJustRead = false);
            }
            #endregion
            #region RemoteInhibitMode
            // The codes run 2 = latching, 1 = live, 0 = off, and text is trimmed and upper-cased
            // before comparing. An unmatched reply keeps the LIVE default.
            if (command == CommandNames.PonsRemoteInhibitMode)
            {
                if (response == "2" || response.ToUpper().Trim() == "LATCHING")
                {
                    remoteMode = RemoteInhibitModeEnum.LATCHING;
                }
                else if (response == "1" || response.ToUpper().Trim() == "LIVE")
                {
                    remoteMode = RemoteInhibitModeEnum.LIVE;
                }
                else if (response == "0" || response.ToUpper().Trim() == "OFF")
                {
                    remoteMode = RemoteInhibitModeEnum.OFF;
                }
                // The outgoing selection is flagged together with the list before the new mode is
                // assigned. The list-wide clear that follows covers the new selection.
                SelectedDevice.Module.Pons.RemoteInhibitMode.IsJustRead = true;
                SelectedDevice.Module.Pons.RemoteInhibitModes.ForEach(x => x.IsJustRead = true);
                SelectedDevice.Module.Pons.RemoteInhibitMode = SelectedDevice.Module.Pons.RemoteInhibitModes.FirstOrDefault(x => x.ModeEnum == remoteMode);
                SelectedDevice.Module.Pons.RemoteInhibitModes.ForEach(x => x.IsJustRead = false);
            }
            #endregion
            #region RemoteInhibitType
            if (command == CommandNames.PonsRemoteInhibitType)
            {
                // Code 1 means active source and 0 means contact closure. Text is upper-cased but
                // not trimmed, and must include the space, as in "ACTIVE SOURCE". An unmatched
                // reply keeps ACTIVESOURCE.
                if (response == "1" || response.ToUpper() == "ACTIVE SOURCE")
                {
                    remoteType = RemoteInhibitTypeEnum.ACTIVESOURCE;
                }
                else if (response == "0" || response.ToUpper() == "CONTACT CLOSURE")
                {
                    remoteType = RemoteInhibitTypeEnum.CONTACTCLOSURE;
                }
                SelectedDevice.Module.RemoteInhibitType.IsJustRead = true;
                // Here only the list entry matching the parsed type is flagged and cleared around
                // the assignment, not the whole list.
                SelectedDevice.Module.Pons.RemoteInhibitTypes.FirstOrDefault(x => x.ModeEnum == remoteType).IsJustRead = true;
                SelectedDevice.Module.Pons.RemoteInhibitType = SelectedDevice.Module.Pons.RemoteInhibitTypes.FirstOrDefault(x => x.ModeEnum == remoteType);
                SelectedDevice.Module.Pons.RemoteInhibitTypes.FirstOrDefault(x => x.ModeEnum == remoteType).IsJustRead = false;
                SelectedDevice.Module.Pons.RemoteInhibitType.IsJustRead = false;
                // The new type decides which remote inhibit states are applicable. Active source
                // enables HIGH and LOW and disables the others, while contact closure enables OPEN
                // and CLOSE and disables the others. The flags are recomputed for every state on
                // each read of the type.
                if (SelectedDevice.Module.Pons.RemoteInhibitType.ModeEnum == RemoteInhibitTypeEnum.ACTIVESOURCE)
                {
                    SelectedDevice.Module.Pons.RemoteInhibitStates.ForEach(x =>
                    {
                        if (x.ModeEnum == RemoteInhibitStateEnum.HIGH || x.ModeEnum == RemoteInhibitStateEnum.LOW)
                        {
                            x.IsApplicable = true;
                        }
                        else
                        {
                            x.IsApplicable = false;
                        }
                    });
                }
                else
                {
                    SelectedDevice.Module.Pons.RemoteInhibitStates.ForEach(x =>
                    {
                        if (x.ModeEnum == RemoteInhibitStateEnum.OPEN || x.ModeEnum == RemoteInhibitStateEnum.CLOSE)
                        {
                            x.IsApplicable = true;
                        }
                        else
                        {
                            x.IsApplicable = false;
                        }
                    });
                }
            }
            #endregion
            #region RemoteInhibitState
            if (command == CommandNames.PonsRemoteInhibitState)
            {
                // The same reply code means different states depending on the stored inhibit type,
                // so the type must be read before the state. For example, "1" gives HIGH under
                // active source but CLOSE under contact closure, and "0" gives LOW or OPEN. A
                // reply matching nothing keeps LOW, even when the type is contact closure.
                if (SelectedDevice.Module.Pons.RemoteInhibitType.ModeEnum == RemoteInhibitTypeEnum.ACTIVESOURCE)
                {
                    // Text is matched by substring after upper-casing, so "HIGH LEVEL" gives HIGH,
                    // and the same substring rule applies in the contact closure branch below.
                    if (response == "1" || response.ToUpper().Contains("HIGH"))
                    {
                        remoteState = RemoteInhibitStateEnum.HIGH;
                    }
                    else if (response == "0" || response.ToUpper().Contains("LOW"))
                    {
                        remoteState = RemoteInhibitStateEnum.LOW;
                    }
                }
                else
                {
                    if (response == "1" || response.ToUpper().Contains("CLOSE"))
                    {
                        remoteState = RemoteInhibitStateEnum.CLOSE;
                    }
                    else if (response == "0" || response.ToUpper().Contains("OPEN"))
                    {
                        remoteState = RemoteInhibitStateEnum.OPEN;
                    }
                }
                SelectedDevice.Module.Pons.RemoteInhibitStates.ForEach(x => x.IsJustRead = true);
                SelectedDevice.Module.Pons.RemoteInhibitState = SelectedDevice.Module.Pons.RemoteInhibitStates.FirstOrDefault(x => x.ModeEnum == remoteState);
                SelectedDevice.Module.Pons.RemoteInhibitStates.ForEach(x => x.IsJustRead = false);
            }
            #endregion
            #region PolarityState
            if (command == CommandNames.PonsPolarityRelay)
            {
                polRelay = PolarityEnum.NORMAL;
                // Polarity is matched by substring: "NORMAL" contains NORM and gives NORMAL,
                // "INVERTED" contains INVE and gives INVERT. A reply containing neither stays
                // NORMAL.
                if (response.ToUpper().Trim().Contains("NORM"))
                {
                    polRelay = PolarityEnum.NORMAL;
                }
                else if (response.ToUpper().Trim().Contains("INVE"))
                {
                    polRelay = PolarityEnum.INVERT;
                }
                SelectedDevice.Module.Pons.PolarityStates.ForEach(x => x.IsJustRead = true);
                SelectedDevice.Module.Pons.PolarityState = SelectedDevice.Module.Pons.PolarityStates.FirstOrDefault(x => x.ModeEnum == polRelay);
                SelectedDevice.Module.Pons.PolarityStates.ForEach(x => x.IsJustRead = false);
            }
            #endregion
            #region RelayIsolation
            if (command == CommandNames.PonsIsolationRelay)
            {
                // "ENABLE" is tested first, as a prefix, because "DISABLE" contains "ENABLE" as a
                // substring.
                if (response == "1" || response.ToUpper().StartsWith("ENABLE".ToUpper()))
                {
                    isoRelay = IsolationRelayEnum.ENABLE;

                }
                else if (response == "0" || response.ToUpper().Contains("DISABLE".ToUpper()))
                {
                    isoRelay = IsolationRelayEnum.DISABLE;
                }
                SelectedDevice.Module.Pons.IsolationRelayStates.ForEach(x => x.IsJustRead = true);
                SelectedDevice.Module.Pons.IsolationRelayState = SelectedDevice.Module.Pons.IsolationRelayStates.FirstOrDefault(x => x.ModeEnum == isoRelay);
                SelectedDevice.Module.Pons.IsolationRelayStates.ForEach(x => x.IsJustRead = false);
            }
            #endregion
            #region RegulationMode
            // Regulation mode is found by comparing each option's Name text with the whole reply,
            // case-insensitively and without trimming. There is no enum parse here, so the reply
            // has to equal a name exactly apart from letter case. The chosen mode then decides
            // which extra values are queried from the device below.
            if (command == CommandNames.PonsoutputProtFold)
            {
                SelectedDevice.Module.Pons.RegModes.ForEach(x => x.IsJustRead = true);
                SelectedDevice.Module.Pons.RegMode = SelectedDevice.Module.Pons.RegModes.FirstOrDefault(x => x.Name.ToString().ToLower() == response.ToLower());
                SelectedDevice.Module.Pons.RegModes.ForEach(x => x.IsJustRead = false);
                // Each ReadValue.ReadDouble call is a separate query to the device for the given
                // command. In series-resistance mode the series resistance value is read first,
                // then its range, then the high voltage limit's maximum, and then both voltage
                // limits.
                if (SelectedDevice.Module.Pons.RegMode.ModeEnum == RegulationModeEnum.CVSerResistance)
                {
                    SelectedDevice.Module.Pons.SeriesResistance.IsJustRead = true;
                    SelectedDevice.Module.Pons.SeriesResistance.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsSeriesResistance);
                    SelectedDevice.Module.Pons.SeriesResistance.IsJustRead = false;
                    SelectedDevice.Module.Pons.SeriesResistance.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsSeriesResistanceMax);
                    SelectedDevice.Module.Pons.SeriesResistance.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsSeriesResistanceMin);
                    SelectedDevice.Module.Pons.VoltHighLim.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageHighLimMax);
                    // The low voltage limit's minimum is fixed at 0 here instead of being read
                    // from the device.
                    SelectedDevice.Module.Pons.VoltLowLim.MinValue = 0;

                    // Each value is read with its IsJustRead raised and cleared straight
                    // afterwards, so the flag is set only while the read value is being assigned.
                    SelectedDevice.Module.Pons.VoltHighLim.IsJustRead = true;
                    SelectedDevice.Module.Pons.VoltHighLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltageHighLim);
                    SelectedDevice.Module.Pons.VoltHighLim.IsJustRead = false;

                    SelectedDevice.Module.Pons.VoltLowLim.IsJustRead = true;
                    SelectedDevice.Module.Pons.VoltLowLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltageLowLim);
                    SelectedDevice.Module.Pons.VoltLowLim.IsJustRead = false;
                }
                else if (SelectedDevice.Module.Pons.RegMode.ModeEnum == RegulationModeEnum.CPCC || SelectedDevice.Module.Pons.RegMode.ModeEnum == RegulationModeEnum.CPCV)
                {
                    SelectedDevice.Module.Pons.PowerSoftLimitHigh.IsJustRead = true;
                    SelectedDevice.Module.Pons.PowerSoftLimitHigh.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsPowerSoftLimitHigh);
                    SelectedDevice.Module.Pons.PowerSoftLimitHigh.IsJustRead = false;

                    SelectedDevice.Module.Pons.PowerSoftLimitLow.IsJustRead = true;
                    SelectedDevice.Module.Pons.PowerSoftLimitLow.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsPowerSoftLimitLow);
                    SelectedDevice.Module.Pons.PowerSoftLimitLow.IsJustRead = false;

                    SelectedDevice.Module.Pons.Power.IsJustRead = true;
                    SelectedDevice.Module.Pons.Power.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsPower);
                    SelectedDevice.Module.Pons.Power.IsJustRead = false;

                    // For the positive current limit, the range is set before the value is
                    // assigned, whereas for series resistance above the value is assigned before
                    // the range.
                    SelectedDevice.Module.Pons.CurrPositiveLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentPositiveLimitMin);
                    SelectedDevice.Module.Pons.CurrPositiveLim.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentPositiveLimitMax);
                    SelectedDevice.Module.Pons.CurrPositiveLim.IsJustRead = true;
                    SelectedDevice.Module.Pons.CurrPositiveLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentPositiveLimit);
                    SelectedDevice.Module.Pons.CurrPositiveLim.IsJustRead = false;

                    SelectedDevice.Module.Pons.VoltHighLim.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageHighLimMax);
                    // In this branch the voltage limit flags are raised for each read and cleared
                    // after it.
                    SelectedDevice.Module.Pons.VoltHighLim.IsJustRead = true;
                    SelectedDevice.Module.Pons.VoltHighLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltageHighLim);
                    SelectedDevice.Module.Pons.VoltHighLim.IsJustRead = false;

                    SelectedDevice.Module.Pons.VoltLowLim.IsJustRead = true;
                    SelectedDevice.Module.Pons.VoltLowLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltageLowLim);
                    SelectedDevice.Module.Pons.VoltLowLim.IsJustRead = false;

                    // These lines tie the two voltage limits to each other. If the low limit reads
                    // 10 and the high limit's maximum reads 100, the high limit may range from 10
                    // to 100 and the low limit from 0 to 100.
                    SelectedDevice.Module.Pons.VoltHighLim.MinValue = SelectedDevice.Module.Pons.VoltLowLim.Value;
                    SelectedDevice.Module.Pons.VoltLowLim.MaxValue = SelectedDevice.Module.Pons.VoltHighLim.MaxValue;
                    SelectedDevice.Module.Pons.VoltLowLim.MinValue = 0;
                }
                else if (SelectedDevice.Module.Pons.RegMode.ModeEnum == RegulationModeEnum.CRCV || SelectedDevice.Module.Pons.RegMode.ModeEnum == RegulationModeEnum.CRCC)
                {
                    SelectedDevice.Module.Pons.VoltHighLim.IsJustRead = true;
                    SelectedDevice.Module.Pons.VoltHighLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltageHighLim);
                    SelectedDevice.Module.Pons.VoltHighLim.IsJustRead = false;

                    SelectedDevice.Module.Pons.VoltLowLim.IsJustRead = true;
                    SelectedDevice.Module.Pons.VoltLowLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsVoltageLowLim);
                    SelectedDevice.Module.Pons.VoltLowLim.IsJustRead = false;

                    SelectedDevice.Module.Pons.SinkResistance.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.SinkResistanceMin);
                    SelectedDevice.Module.Pons.SinkResistance.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.SinkResistanceMax);
                    SelectedDevice.Module.Pons.SinkResistance.IsJustRead = true;
                    SelectedDevice.Module.Pons.SinkResistance.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsSinkResistance);
                    SelectedDevice.Module.Pons.SinkResistance.IsJustRead = false;

                    SelectedDevice.Module.Pons.CurrNegativeLim.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentNegativeLimitMin);
                    SelectedDevice.Module.Pons.CurrNegativeLim.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentNegativeLimitMax);
                    SelectedDevice.Module.Pons.CurrNegativeLim.IsJustRead = true;
                    SelectedDevice.Module.Pons.CurrNegativeLim.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PonsCurrentNegativeLimit);
                    SelectedDevice.Module.Pons.CurrNegativeLim.IsJustRead = false;

                    // The high limit's maximum is queried here after both voltage values have been
                    // read. Its result is then copied into the low limit's maximum.
                    SelectedDevice.Module.Pons.VoltHighLim.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.VoltageHighLimMax);
                    SelectedDevice.Module.Pons.VoltHighLim.MinValue = SelectedDevice.Module.Pons.VoltLowLim.Value;
                    SelectedDevice.Module.Pons.VoltLowLim.MaxValue = SelectedDevice.Module.Pons.VoltHighLim.MaxValue;
                    SelectedDevice.Module.Pons.VoltLowLim.MinValue = 0;
                }
                else
                {
                    // Any other regulation mode hands its follow-up reads to
                    // ReadRegulationMOdeData.
                    ReadRegulationMOdeData();
                }
            }
            #endregion
            #region OutputProgType
            // The programming type is the first option whose lower-cased enum name contains the
            // lower-cased reply, so "volt" or "VOLTAGE" both select VOLTAGE. The result is
            // dereferenced straight away, so the reply is expected to match an option.
            if (command == CommandNames.PonsOutputProgType)
            {
                SelectedDevice.Module.Pons.ProgrammingTypes.ForEach(x => x.IsJustRead = true);
                // UpdateRegulationSettings receives the new enum before ProgrammingType is
                // assigned on the next line. The same lookup is simply run twice.
                UpdateRegulationSettings(SelectedDevice.Module.Pons.ProgrammingTypes.FirstOrDefault(x => x.ModeEnum.ToString().ToLower().Contains(response.ToLower())).ModeEnum);
                SelectedDevice.Module.Pons.ProgrammingType = SelectedDevice.Module.Pons.ProgrammingTypes.FirstOrDefault(x => x.ModeEnum.ToString().ToLower().Contains(response.ToLower()));
                SelectedDevice.Module.Pons.ProgrammingTypes.ForEach(x => x.IsJustRead = false);
                // The programming type decides which commands the slew fields hold, along with the
                // heading and unit text shown for them. A type other than voltage or current
                // leaves these fields unchanged, unless the constant-power block below sets them.
                if (SelectedDevice.Module.Pons.ProgrammingType.ModeEnum == ProgrammingTypeEnum.VOLTAGE)
                {
                    SlewModeCommand = CommandNames.PonsVoltSlewMode;
                    Slewtypecommand = CommandNames.PonsVoltSlewType;
                    SlewCommand = CommandNames.PonsVoltSlew;
                    // Because && binds tighter than ||, this reads as (controller at least 5.073
                    // and firmware at least 4.104) or a demo device. The version strings are
                    // parsed as plain doubles, so firmware 4.10 fails the check while 4.2 passes
                    // it. When the condition fails, the generic slew rate limit commands are used
                    // instead of the PoNS-specific ones.
                    if (Convert.ToDouble(SelectedDevice.DeviceInfo.CommunicationController) >= 5.073 && Convert.ToDouble(SelectedDevice.DeviceInfo.FirmWareRevision) >= 4.104 || SelectedDevice.IsDemoDevice)
                    {
                        SlewrateMax = CommandNames.PonsVoltSlewRateMax;
                        SlewrateMin = CommandNames.PonsVoltSlewRateMin;
                    }
                    else
                    {
                        SlewrateMax = CommandNames.VoltSlewRateMax;
                        SlewrateMin = CommandNames.VoltSlewRateMin;
                    }
                    SlewHeading = "Voltage Slew Settings";
                    SlewUnits = "(V/ms)";
                }
                else if (SelectedDevice.Module.Pons.ProgrammingType.ModeEnum == ProgrammingTypeEnum.CURRENT)
                {
                    SlewModeCommand = CommandNames.PonsCurrSlewMode;
                    Slewtypecommand = CommandNames.PonsCurrSlewType;
                    SlewCommand = CommandNames.PonsCurrSlew;
                    // The same version gate as for voltage chooses between the PoNS-specific and
                    // the generic current slew rate limit commands.
                    if (Convert.ToDouble(SelectedDevice.DeviceInfo.CommunicationController) >= 5.073 && Convert.ToDouble(SelectedDevice.DeviceInfo.FirmWareRevision) >= 4.104 || SelectedDevice.IsDemoDevice)
                    {
                        SlewrateMax = CommandNames.PonsCurrSlewRateMax;
                        SlewrateMin = CommandNames.PonsCurrSlewRateMin;
                    }
                    else
                    {
                        SlewrateMax = CommandNames.CurrSlewRateMax;
                        SlewrateMin = CommandNames.CurrSlewRateMin;
                    }
                    SlewHeading = "Current Slew Settings";
                    SlewUnits = "(A/ms)";

                }
                // This is a separate if and not part of the chain above, so in constant-power mode
                // the power slew commands, heading and units replace whatever the voltage or
                // current branch just set. Power uses the same version gate to choose its rate
                // limit commands.
                if (SelectedDevice.Module.Pons.IsCPMode)
                {
                    SlewModeCommand = CommandNames.PonsPowSlewMode;
                    Slewtypecommand = CommandNames.PonsPowSlewType;
                    SlewCommand = CommandNames.PonsPowSlew;
                    if (Convert.ToDouble(SelectedDevice.DeviceInfo.CommunicationController) >= 5.073 && Convert.ToDouble(SelectedDevice.DeviceInfo.FirmWareRevision) >= 4.104 || SelectedDevice.IsDemoDevice)
                    {
                        SlewrateMax = CommandNames.PonsPowSlewRateMax;
                        SlewrateMin = CommandNames.PonsPowSlewRateMin;
                    }
                    else
                    {
                        SlewrateMax = CommandNames.PowSlewRateMax;
                        SlewrateMin = CommandNames.PowSlewRateMin;
                    }
                    SlewHeading = "Power Slew Settings";
                    SlewUnits = "(kW/ms)";

                }
                // getSlewData is called only after all the slew command fields above have been
                // assigned. loadData is then called with the new programming type, but only while
                // check is false.
                getSlewData();
                if (!check)
                {
                    loadData(SelectedDevice.Module.Pons.ProgrammingType);
                }
            }
            #endregion

        }
    }
}
