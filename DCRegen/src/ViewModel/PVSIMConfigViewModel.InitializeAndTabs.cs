/*
 * Pulls the PVSIM configuration of SelectedDevice into SelectedDevice.Module.PVSIMDeviceModel and
 * this view model, and sends Voc edits back to the device. Initialize reads the operating type and
 * then picks one reader by operating mode and curve type. OnTabChanged and OnArrayTabChanged run
 * the same readers when a tab is shown, wrapped in IsLoadingMessageItem messages sent through
 * WeakReferenceMessenger. ReadSLNCurve fills the curve list and the chosen name, then
 * ReadSLNCurvevlaue loads each value with its range. Device-driven assignments raise IsJustRead
 * before setting Value, which is how Voc_PropertyChanged tells a device read from a user edit; UI
 * collections and the tab control are touched here only inside Dispatcher.Invoke, since readers
 * may run on a worker thread.
 */
using CommunityToolkit.Mvvm.Messaging;
using DCRegen.Models;
using DCRegen.Utility;
using DeviceCommunication.Logging;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Telerik.Windows.Controls.ChartView;
using Telerik.Windows.Controls;
using System.Windows.Controls;
using static DCRegen.Models.DeviceModel;
using static DeviceCommunication.Logging.Logger;
using System.Windows.Forms.Integration;
using System.Windows.Controls.Primitives;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;
using System.Windows.Media.Media3D;
using System.Globalization;
using System.Windows.Documents;
using CommunityToolkit.Mvvm.ComponentModel;

namespace DCRegen.ViewModel
{
    public partial class PVSIMConfigViewModel : ViewModelBase
    {

        #region Function

        /// <summary>
        /// Brings the model in line with the device's current mode. Only the operating type comes
        /// from a device reply; the operating mode and the selected curve types are read from
        /// PVSIMDeviceModel as they already stand, so they must be set before this runs.
        /// </summary>
        public void Initialize()
        {
            try
            {

                string opeartingType = "";
                string opMode = ReadValue.ReadString(SelectedDevice, CommandNames.PvsimTypeSelection);
                // A reply of "0" or "Steady State" in any letter case selects SteadyState; any
                // other reply selects Profiles.
                if (opMode == "0" || opMode.ToLowerInvariant() == "Steady State".ToLowerInvariant())
                {
                    opeartingType = PvSimOperatingTypesEnum.SteadyState.ToString();
                    // SteadyState is found by its enum text and Profiles (below) by the entry's
                    // Name, both by case-insensitive containment; FirstOrDefault leaves
                    // PvSimOperatingType null when nothing matches.
                    SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingType = SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingTypes.FirstOrDefault(x => x.ModeEnum.ToString().ToLowerInvariant().Contains(opeartingType.ToLowerInvariant()));
                }
                else
                {
                    opeartingType = PvSimOperatingTypesEnum.Profiles.ToString();
                    SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingType = SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingTypes.FirstOrDefault(x => x.Name.ToLowerInvariant().Contains(opeartingType.ToLowerInvariant()));
                }


                // Steady state branches first on operating mode: Standard picks a curve reader
                // from PvSimSelectedCurveType, Array reads the array settings, and any other mode
                // reads nothing.
                if (SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingType.ModeEnum == PvSimOperatingTypesEnum.SteadyState)
                {
                    if (SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingMode.ModeEnum == PvSimOperatingModesEnum.Standard)
                    {
                        // SNL is matched on the curve type's Name, while Userdefined and en50530
                        // are matched on the ModeEnum text; all three compare case-insensitively,
                        // so an enum value spelled UserDefined still matches.
                        if (SelectedDevice.Module.PVSIMDeviceModel.PvSimSelectedCurveType.Name.ToLowerInvariant() == "SNL".ToLowerInvariant())
                        {
                            ReadSLNCurve();
                        }
                        else if (SelectedDevice.Module.PVSIMDeviceModel.PvSimSelectedCurveType.ModeEnum.ToString().ToLowerInvariant() == "Userdefined".ToLowerInvariant())
                        {
                            ReadUserdefinedSettings();
                        }

                        else if (SelectedDevice.Module.PVSIMDeviceModel.PvSimSelectedCurveType.ModeEnum.ToString().ToLowerInvariant() == "en50530".ToLowerInvariant())
                        {
                            // On a demo device getDefaultCoefficients runs first, so
                            // ReadENCurveSettings always runs after it.
                            if (SelectedDevice.IsDemoDevice)
                            {
                                getDefaultCoefficients();

                            }
                           
                            ReadENCurveSettings();
                        }

                    }
                    else if (SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingMode.ModeEnum == PvSimOperatingModesEnum.Array)
                    {
                        ReadArraySettings();
                    }
                }

                else if (SelectedDevice.Module.PVSIMDeviceModel.PvSimOperatingType.ModeEnum == PvSimOperatingTypesEnum.Profiles)
                {
                    // Profiles use PvSimProfileSelectedCurveType instead of
                    // PvSimSelectedCurveType, with the same three-way dispatch as the Standard
                    // steady-state path.
                    if (SelectedDevice.Module.PVSIMDeviceModel.PvSimProfileSelectedCurveType.Name.ToLowerInvariant() == "SNL".ToLowerInvariant())
                    {
                        ReadSLNCurve();
                    }
                    else if (SelectedDevice.Module.PVSIMDeviceModel.PvSimProfileSelectedCurveType.ModeEnum.ToString().ToLowerInvariant() == "Userdefined".ToLowerInvariant())
                    {
                        ReadUserdefinedSettings();
                    }

                    else if (SelectedDevice.Module.PVSIMDeviceModel.PvSimProfileSelectedCurveType.ModeEnum.ToString().ToLowerInvariant() == "en50530".ToLowerInvariant())
                    {
                        if (SelectedDevice.IsDemoDevice)
                        {
                            getDefaultCoefficients();

                        }
                        ReadENCurveSettings();
                    }



                    // Views.tabcontrol is a UI element, so its SelectedIndex is read on the
                    // dispatcher thread; irradiance settings are read only when the tab at index 1
                    // is showing, and that read also runs inside the blocking Invoke, so the
                    // caller waits until it finishes.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (Views.tabcontrol.SelectedIndex.ToString().ToLower() == "1".ToLower())
                        {
                            ReadIrradianceSettings();

                        }
                    });
                }


            }
            catch (Exception)
            {
                throw;
            }
        }


        private void ReadStandardCurveSettings()
        {


        }

        /// <summary>
        /// Refreshes the data behind a newly shown tab, matching "curves" or "irradiance" in any
        /// letter case; a null, empty or other name reads nothing. The IsLoading true and false
        /// messages bracket the read synchronously, so false is sent only after the reader returns.
        /// The curves tab always dispatches on PvSimProfileSelectedCurveType, whatever the
        /// operating type.
        /// </summary>
        public void OnTabChanged(string tabName)
        {
            WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem()
            {
                IsLoading = true,
                CanDemoDeviceLoad = false
            });

            if (!string.IsNullOrEmpty(tabName))
            {

                if (tabName.ToLowerInvariant() == "curves".ToLowerInvariant())
                {
                    if (SelectedDevice.Module.PVSIMDeviceModel.PvSimProfileSelectedCurveType.Name.ToLowerInvariant() == "SNL".ToLowerInvariant())
                    {
                        ReadSLNCurve();
                    }
                    else if (SelectedDevice.Module.PVSIMDeviceModel.PvSimProfileSelectedCurveType.ModeEnum.ToString().ToLowerInvariant() == "Userdefined".ToLowerInvariant())
                    {
                        ReadUserdefinedSettings();
                    }
                    else if (SelectedDevice.Module.PVSIMDeviceModel.PvSimProfileSelectedCurveType.ModeEnum.ToString().ToLowerInvariant() == "en50530".ToLowerInvariant())
                    {
                        if (SelectedDevice.IsDemoDevice)
                        {
                            getDefaultCoefficients();

                        }
                        ReadENCurveSettings();
                    }
                }
                else if (tabName.ToLowerInvariant() == "irradiance".ToLowerInvariant())
                {
                    ReadIrradianceSettings();
                }
            }

            WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem()
            {
                IsLoading = false,
                CanDemoDeviceLoad = true
            });



        }


        /// <summary>
        /// Same tab refresh for the array view, but the matched readers ("Array" or "SNl", any
        /// case) run on the thread pool through Task.Run without being awaited. This method sends
        /// its own closing IsLoading false as soon as the task is queued, while each task sends a
        /// separate true/false pair around its read, so a listener may receive the outer false
        /// before the task's pair.
        /// </summary>
        public void OnArrayTabChanged(string tabName)
        {

            WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem()
            {
                IsLoading = true,
                CanDemoDeviceLoad = false
            });
            if (!string.IsNullOrEmpty(tabName))
            {

                if (tabName.ToLowerInvariant() == "Array".ToLowerInvariant())
                {
                    Task.Run(() =>
                    {
                        WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem()
                        {
                            IsLoading = true,
                            CanDemoDeviceLoad = false
                        });
                        ReadArraySettings();
                        WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem()
                        {
                            IsLoading = false,
                            CanDemoDeviceLoad = true
                        });
                    });
                }
                else if (tabName.ToLowerInvariant() == "SNl".ToLowerInvariant())
                {
                    // ReadSLNCurve marshals its list changes through Dispatcher.Invoke, so calling
                    // it from this worker thread still keeps AvailableConfigCurveList updates on
                    // the UI thread.
                    Task.Run(() =>
                    {
                        WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem()
                        {
                            IsLoading = true,
                            CanDemoDeviceLoad = false
                        });
                        ReadSLNCurve();
                        WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem()
                        {
                            IsLoading = false,
                            CanDemoDeviceLoad = true
                        });
                    });
                }

            }

            WeakReferenceMessenger.Default.Send(new IsLoadingMessageItem()
            {
                IsLoading = false,
                CanDemoDeviceLoad = true
            });
        }

        /// <summary>
        /// Reads the SNL curve catalogue and the device's chosen curve. A catalogue reply without
        /// "No SNL curves Found" (any case) is treated as a comma-separated list; the list is
        /// rebuilt from it, and then the selection reply decides whether values are read.
        /// SNLSelected ends true only when the catalogue has curves and a curve is selected;
        /// otherwise it is false, and the list is cleared only when the catalogue reports no
        /// curves.
        /// </summary>
        public void ReadSLNCurve()
        {
            try
            {

                string SNLists = ReadValue.ReadString(SelectedDevice, CommandNames.PvsimSLNCurvecatalogue);
                if (!SNLists.ToLowerInvariant().Contains("No SNL curves Found".ToLowerInvariant()))
                {
                    SNLSelected = true;
                    // Example: "A, B,,C" splits to "A", " B", "" and "C"; the empty piece is
                    // skipped and the others are trimmed, giving A, B and C.
                    var lists = SNLists.Split(',');
                    if (lists != null && lists.Length > 0)
                    {

                        // Clearing comes before adding so a repeated call does not duplicate
                        // entries; each Add is its own Invoke, so the UI can observe the list
                        // partly filled.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            SelectedDevice.Module.PVSIMDeviceModel.AvailableConfigCurveList.Clear();
                        });
                        foreach (var item in lists)
                        {
                            // A piece made only of spaces is not empty by this test, so it is
                            // added as an empty string after Trim.
                            if (!string.IsNullOrEmpty(item))
                            {
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    SelectedDevice.Module.PVSIMDeviceModel.AvailableConfigCurveList.Add(item.Trim());
                                });

                            }
                        }
                    }


                    // The selection query runs after the list is built because the chosen name is
                    // resolved against AvailableConfigCurveList; a reply containing "SNL Curve Not
                    // Selected" (any case) leaves the name untouched and skips the value read.
                    string selectCurve = ReadValue.ReadString(SelectedDevice, CommandNames.PvSimSLNCurveSelect);
                    if (!selectCurve.ToLowerInvariant().Contains("SNL Curve Not Selected".ToLowerInvariant()))
                    {
                        if (selectedCurveType != null)
                        {
                            SNLSelected = true;
                            // A name the user has already chosen takes priority if it equals the
                            // device's answer. Otherwise the device's answer picks the entry.
                            // Matching is case-insensitive: an equal entry wins, else the first
                            // entry holding the name, and Name becomes null if none does.
                            if (selectCurve == selectedCurveType)
                            {
                                SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.IsJustRead = true;
                                SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.Name = SelectedDevice.Module.PVSIMDeviceModel.AvailableConfigCurveList.FirstOrDefault(x => x.Trim().ToLowerInvariant() == selectedCurveType.Trim().ToLowerInvariant()) ?? SelectedDevice.Module.PVSIMDeviceModel.AvailableConfigCurveList.FirstOrDefault(x => x.ToLowerInvariant().Contains(selectedCurveType.ToLowerInvariant()));
                            }
                            else
                            {
                                SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.IsJustRead = true;
                                SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.Name = SelectedDevice.Module.PVSIMDeviceModel.AvailableConfigCurveList.FirstOrDefault(x => x.Trim().ToLowerInvariant() == selectCurve.Trim().ToLowerInvariant()) ?? SelectedDevice.Module.PVSIMDeviceModel.AvailableConfigCurveList.FirstOrDefault(x => x.ToLowerInvariant().Contains(selectCurve.ToLowerInvariant()));
                            }

                        }
                        else
                        {
                            // With no user-chosen name, only the device reply is used; e.g. reply
                            // "mod2" against ["Mod1","MOD2"] takes "MOD2" by equality, while reply
                            // "mod" has no equal entry and takes "Mod1", the first entry
                            // containing it.
                            SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.IsJustRead = true;
                            SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.Name = SelectedDevice.Module.PVSIMDeviceModel.AvailableConfigCurveList.FirstOrDefault(x => x.Trim().ToLowerInvariant() == selectCurve.Trim().ToLowerInvariant()) ?? SelectedDevice.Module.PVSIMDeviceModel.AvailableConfigCurveList.FirstOrDefault(x => x.ToLowerInvariant().Contains(selectCurve.ToLowerInvariant()));
                        }


                        // Values are read only once a curve is selected, and this read ends with
                        // createSNLCurvedata.
                        ReadSLNCurvevlaue();
                    }
                    else
                    {
                        SNLSelected = false;
                    }
                }
                else
                {
                    // With no curves reported, the list is emptied so no names from an earlier
                    // read remain.
                    SNLSelected = false;
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        SelectedDevice.Module.PVSIMDeviceModel.AvailableConfigCurveList.Clear();
                    });
                }
            }
            catch (Exception ex)
            {

                string message1 = ex.Message;
            }
        }

        /// <summary>
        /// Loads each curve parameter in a fixed order: minimum, maximum, then IsJustRead, then
        /// Value, so the value assignment is marked as a device read and Voc_PropertyChanged does
        /// not send it back. Voc, Isc, Vmp and Imp are also copied into the view model's own
        /// properties; the Voc copy is the value Voc_PropertyChanged restores when an edit is
        /// rejected. createSNLCurvedata runs once, after every value is in place.
        /// </summary>
        private void ReadSLNCurvevlaue()
        {

            SelectedDevice.Module.PVSIMDeviceModel.Voc.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveVocMin);
            SelectedDevice.Module.PVSIMDeviceModel.Voc.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveVocMax);
            SelectedDevice.Module.PVSIMDeviceModel.Voc.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.Voc.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveVoc);
            Voc = SelectedDevice.Module.PVSIMDeviceModel.Voc.Value;

            SelectedDevice.Module.PVSIMDeviceModel.Isc.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveIscMin);
            SelectedDevice.Module.PVSIMDeviceModel.Isc.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveIscMax);
            SelectedDevice.Module.PVSIMDeviceModel.Isc.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.Isc.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveIsc);
            Isc = SelectedDevice.Module.PVSIMDeviceModel.Isc.Value;

            SelectedDevice.Module.PVSIMDeviceModel.Vmp.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveVmpMin);
            SelectedDevice.Module.PVSIMDeviceModel.Vmp.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveVmpMax);
            SelectedDevice.Module.PVSIMDeviceModel.Vmp.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.Vmp.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveVmp);
            Vmp = SelectedDevice.Module.PVSIMDeviceModel.Vmp.Value;

            SelectedDevice.Module.PVSIMDeviceModel.Imp.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveImpMin);
            SelectedDevice.Module.PVSIMDeviceModel.Imp.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveImpMax);
            SelectedDevice.Module.PVSIMDeviceModel.Imp.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.Imp.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveImp);
            Imp = SelectedDevice.Module.PVSIMDeviceModel.Imp.Value;

            // The state reply is numeric: exactly 1 turns the fill factor on, and any other value,
            // such as 0 or 2, turns it off. CanUseFillFactor mirrors it and decides in
            // Voc_PropertyChanged whether Vmp is derived from FillFactor or FillFactor from Vmp.
            double value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveFillFactorState);
            SelectedDevice.Module.PVSIMDeviceModel.FillFactorState = value == 1;
            CanUseFillFactor = SelectedDevice.Module.PVSIMDeviceModel.FillFactorState;

            SelectedDevice.Module.PVSIMDeviceModel.FillFactor.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveFillFactorMin);
            SelectedDevice.Module.PVSIMDeviceModel.FillFactor.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveFillFactorMax);
            SelectedDevice.Module.PVSIMDeviceModel.FillFactor.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.FillFactor.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveFillFactor);


            // The βv, βp and irradiance-correction parameters follow the same min, max, flag,
            // value order but get no view-model copy.
            SelectedDevice.Module.PVSIMDeviceModel.βv.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveβvMin);
            SelectedDevice.Module.PVSIMDeviceModel.βv.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveβvMax);
            SelectedDevice.Module.PVSIMDeviceModel.βv.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.βv.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveβv);

            SelectedDevice.Module.PVSIMDeviceModel.βp.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveβpMin);
            SelectedDevice.Module.PVSIMDeviceModel.βp.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveβpMax);
            SelectedDevice.Module.PVSIMDeviceModel.βp.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.βp.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveβp);


            SelectedDevice.Module.PVSIMDeviceModel.IrradianceCorrectionVoltage.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveIrradianceVoltageMin);
            SelectedDevice.Module.PVSIMDeviceModel.IrradianceCorrectionVoltage.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveIrradianceVoltageMax);
            SelectedDevice.Module.PVSIMDeviceModel.IrradianceCorrectionVoltage.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.IrradianceCorrectionVoltage.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveIrradianceVoltage);


            SelectedDevice.Module.PVSIMDeviceModel.IrradianceCorrectionE.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveIrradianceEMin);
            SelectedDevice.Module.PVSIMDeviceModel.IrradianceCorrectionE.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveIrradianceEMax);
            SelectedDevice.Module.PVSIMDeviceModel.IrradianceCorrectionE.IsJustRead = true;
            SelectedDevice.Module.PVSIMDeviceModel.IrradianceCorrectionE.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveIrradianceE);

            createSNLCurvedata();

        }
        /// <summary>
        /// Handles a change to Voc.Value. A change made while IsJustRead is set came from a read
        /// and is skipped; a user edit is either computed locally and then sent (demo device) or
        /// sent and read back from the device (real device). The flag is cleared at the end of
        /// every "Value" change, so the next change counts as an edit.
        /// </summary>
        private void Voc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (SelectedDevice.Module.PVSIMDeviceModel.Voc.IsJustRead == false)
                {
                    try

                    {
                        // On a demo device the dependent values are computed before any write, so
                        // CheckFFError and CheckVmpError run on the updated values; the edit is
                        // sent only if CanPlotGraph holds and VmpError is not set.
                        if (SelectedDevice.IsDemoDevice)
                        {
                            if (CanUseFillFactor)
                            {
                                SelectedDevice.Module.PVSIMDeviceModel.Vmp.IsJustRead = true;

                                // With the fill factor on, Vmp = Voc × √FillFactor; e.g. Voc 40
                                // and FillFactor 0.81 give 40 × 0.9 = 36.
                                SelectedDevice.Module.PVSIMDeviceModel.Vmp.Value = SelectedDevice.Module.PVSIMDeviceModel.Voc.Value * Math.Sqrt(SelectedDevice.Module.PVSIMDeviceModel.FillFactor.Value);
                            }
                            else
                            {
                                SelectedDevice.Module.PVSIMDeviceModel.FillFactor.IsJustRead = true;

                                // With it off, FillFactor = (Imp × Vmp) / (Voc × Isc); e.g. Imp 8,
                                // Vmp 32, Voc 40 and Isc 8 give 256 / 320 = 0.8.
                                SelectedDevice.Module.PVSIMDeviceModel.FillFactor.Value = (SelectedDevice.Module.PVSIMDeviceModel.Imp.Value * SelectedDevice.Module.PVSIMDeviceModel.Vmp.Value) / (SelectedDevice.Module.PVSIMDeviceModel.Voc.Value * SelectedDevice.Module.PVSIMDeviceModel.Isc.Value);
                            }
                            SelectedDevice.Module.PVSIMDeviceModel.IrradianceCorrectionVoltage.IsJustRead = true;

                            // IrradianceCorrectionVoltage = Voc × (1 + 0.3 × (ln E / ln
                            // ReferenceIrradiance − 1)). When IrradianceCorrectionE equals
                            // ReferenceIrradiance the ratio is 1 and the result is Voc; when ln E
                            // is half of ln ReferenceIrradiance the factor is 1 − 0.15 = 0.85.
                            SelectedDevice.Module.PVSIMDeviceModel.IrradianceCorrectionVoltage.Value = SelectedDevice.Module.PVSIMDeviceModel.Voc.Value * (1 + 0.3 * (Math.Log(SelectedDevice.Module.PVSIMDeviceModel.IrradianceCorrectionE.Value) / Math.Log(ReferenceIrradiance) - 1));

                            CheckFFError();
                            CheckVmpError();

                            if (CanPlotGraph && !VmpError)
                            {
                                // The number is formatted with the invariant culture so the device
                                // always gets a period as the decimal separator, e.g. "40.5" even
                                // where the locale would write "40,5"; the value read back then
                                // replaces the typed one.
                                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimSLNCurveVoc, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.PVSIMDeviceModel.Voc.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                                // Raising the flag before reassigning Value means that, if this
                                // handler is attached to Voc, the nested call skips straight to
                                // clearing the flag instead of writing again.
                                SelectedDevice.Module.PVSIMDeviceModel.Voc.IsJustRead = true;
                                var valueRead = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveVoc);
                                SelectedDevice.Module.PVSIMDeviceModel.Voc.Value = valueRead;
                                if (CanUseFillFactor)
                                {

                                    var vmpRead = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveVmp);

                                    SelectedDevice.Module.PVSIMDeviceModel.Vmp.Value = SelectedDevice.Module.PVSIMDeviceModel.Voc.Value * Math.Sqrt(SelectedDevice.Module.PVSIMDeviceModel.FillFactor.Value);
                                }
                                else
                                {

                                    SelectedDevice.Module.PVSIMDeviceModel.FillFactor.Value = (SelectedDevice.Module.PVSIMDeviceModel.Imp.Value * SelectedDevice.Module.PVSIMDeviceModel.Vmp.Value) / (SelectedDevice.Module.PVSIMDeviceModel.Voc.Value * SelectedDevice.Module.PVSIMDeviceModel.Isc.Value);
                                }

                                SelectedDevice.Module.PVSIMDeviceModel.IrradianceCorrectionVoltage.Value = SelectedDevice.Module.PVSIMDeviceModel.Voc.Value * (1 + 0.3 * (Math.Log(SelectedDevice.Module.PVSIMDeviceModel.IrradianceCorrectionE.Value) / Math.Log(ReferenceIrradiance) - 1));

                                // The accepted Voc becomes the cached value that a later rejected
                                // edit falls back to.
                                Voc = SelectedDevice.Module.PVSIMDeviceModel.Voc.Value;

                                createSNLCurvedata();
                            }
                            else
                            {
                                // Rejected edit: Voc returns to the cached view-model Voc, flagged
                                // so no write happens, and the dependent values are recomputed
                                // from it with the same formulas as above.
                                SelectedDevice.Module.PVSIMDeviceModel.Voc.IsJustRead = true;
                                SelectedDevice.Module.PVSIMDeviceModel.Voc.Value = Voc;
                                if (CanUseFillFactor)
                                {
                                    SelectedDevice.Module.PVSIMDeviceModel.Vmp.IsJustRead = true;

                                    SelectedDevice.Module.PVSIMDeviceModel.Vmp.Value = SelectedDevice.Module.PVSIMDeviceModel.Voc.Value * Math.Sqrt(SelectedDevice.Module.PVSIMDeviceModel.FillFactor.Value);
                                }
                                else
                                {
                                    SelectedDevice.Module.PVSIMDeviceModel.FillFactor.IsJustRead = true;

                                    SelectedDevice.Module.PVSIMDeviceModel.FillFactor.Value = (SelectedDevice.Module.PVSIMDeviceModel.Imp.Value * SelectedDevice.Module.PVSIMDeviceModel.Vmp.Value) / (SelectedDevice.Module.PVSIMDeviceModel.Voc.Value * SelectedDevice.Module.PVSIMDeviceModel.Isc.Value);
                                }

                                SelectedDevice.Module.PVSIMDeviceModel.IrradianceCorrectionVoltage.IsJustRead = true;

                                SelectedDevice.Module.PVSIMDeviceModel.IrradianceCorrectionVoltage.Value = SelectedDevice.Module.PVSIMDeviceModel.Voc.Value * (1 + 0.3 * (Math.Log(SelectedDevice.Module.PVSIMDeviceModel.IrradianceCorrectionE.Value) / Math.Log(ReferenceIrradiance) - 1));
                            }

                        }
                        else
                        {
                            // On a real device nothing is computed locally: Voc is written, then
                            // Voc, whichever of Vmp or FillFactor CanUseFillFactor selects, and
                            // IrradianceCorrectionVoltage are read back, each with IsJustRead
                            // raised first.
                            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimSLNCurveVoc, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.PVSIMDeviceModel.Voc.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                            SelectedDevice.Module.PVSIMDeviceModel.Voc.IsJustRead = true;
                            var vocRead = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveVoc);
                            SelectedDevice.Module.PVSIMDeviceModel.Voc.Value = vocRead;


                            if (CanUseFillFactor)
                            {
                                SelectedDevice.Module.PVSIMDeviceModel.Vmp.IsJustRead = true;
                                var vmpRead = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveVmp);
                                SelectedDevice.Module.PVSIMDeviceModel.Vmp.Value = vmpRead;
                            }
                            else
                            {
                                SelectedDevice.Module.PVSIMDeviceModel.FillFactor.IsJustRead = true;
                                double FFRead = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveFillFactor);
                                SelectedDevice.Module.PVSIMDeviceModel.FillFactor.Value = FFRead;
                            }

                            SelectedDevice.Module.PVSIMDeviceModel.IrradianceCorrectionVoltage.IsJustRead = true;
                            var irradianceRead = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvsimSLNCurveIrradianceVoltage);
                            SelectedDevice.Module.PVSIMDeviceModel.IrradianceCorrectionVoltage.Value = irradianceRead;
                            // createSNLCurvedata runs only after every read-back has been
                            // assigned.
                            createSNLCurvedata();
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure in the write, the reads or the formulas is logged and the edit
                        // is not retried; values assigned before the failure stay, and the flag is
                        // still cleared below.
                        Logger.Log(LogSeverity.Error, "Error While Voc Property Changed - " + ex.Message);
                    }
                }
                // Cleared for both skipped and handled changes, so a device read marks only the
                // one assignment that follows it.
                SelectedDevice.Module.PVSIMDeviceModel.Voc.IsJustRead = false;
            }
        }
        #endregion
    }
}
