/*
 * Manages the array profile for the selected PV simulator device: which profile is chosen, the
 * grid of per-module rows, and the EN 50530 curve points shown in the chart. Each profile is a
 * ".arr" text file in a folder named after the device serial number under ArrayDirectory, and the
 * last chosen name is kept in "SelectedArrayName.txt" in that folder. ReadArraySettings lists the
 * profiles, picks one, loads the SNL curve catalogue from the device, and then calls
 * GetDataFromFileCommand. That call fills the counts and the grid from the file, or falls back to
 * ReadArrayValue, which reads them from the device. The IsJustRead flag on each selection or value
 * object marks a programmatic change, so the matching change handler skips its work once and then
 * clears the flag. Collections bound to the UI are changed inside Dispatcher.Invoke.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DCRegen.Models;
using DCRegen.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;

namespace DCRegen.ViewModel
{
    public partial class PVSIMConfigViewModel : ViewModelBase
    {
        #region Charts Related Methods

        /// <summary>
        /// Reads the curve's voltage and current lists from the device as comma-separated text, and
        /// rebuilds the chart collection only when the points differ from the ones it already
        /// holds.
        /// </summary>
        private void getEN50530CurveDataPoints()
        {
            // The whole read-and-compare runs on the UI thread, because the collection it clears
            // and refills is bound to the chart.
            App.Current.Dispatcher.Invoke(() =>
            {
                VoltageValue = ReadValue.ReadString(SelectedDevice, CommandNames.PvSimCurveVoltageData).Split(',');
                CurrentValue = ReadValue.ReadString(SelectedDevice, CommandNames.PvSimCurveCurrentData).Split(',');

                var isDataPointsCountChanged = false;
                // If the point counts match, each voltage/current pair is compared with the stored
                // point. The loop keeps scanning after the first difference, and the result is the
                // same either way. A count mismatch marks a rebuild at once.
                if (VoltageValue.Length == SelectedDevice.Module.PVSIMDeviceModel.PvSimENCurveGraphParamsCollection.Count)
                {
                    for (int i = 0; i < SelectedDevice.Module.PVSIMDeviceModel.PvSimENCurveGraphParamsCollection.Count; i++)
                    {
                        // Parsing with the invariant culture reads "30.5" as 30.5 whatever the
                        // machine's locale is, matching the dot-separated text that comes back
                        // from the device.
                        double refVoltage = Convert.ToDouble(VoltageValue[i], System.Globalization.CultureInfo.InvariantCulture);
                        double refCurrent = Convert.ToDouble(CurrentValue[i], System.Globalization.CultureInfo.InvariantCulture);
                        PvSimENCurveGraphParams data = SelectedDevice.Module.PVSIMDeviceModel.PvSimENCurveGraphParamsCollection[i];
                        if (refVoltage != data.ENCurveVoltage || refCurrent != data.ENCurveCurrent)
                        {
                            isDataPointsCountChanged = true;
                        }
                    }
                }
                else
                {
                    isDataPointsCountChanged = true;
                }

                // Nothing is cleared when every point matches, so an unchanged curve is not
                // redrawn.
                if (isDataPointsCountChanged)
                {
                    SelectedDevice.Module.PVSIMDeviceModel.PvSimENCurveGraphParamsCollection.Clear();

                    for (int j = 0; j < VoltageValue.Length; j++)
                    {
                        double ConVoltage = Convert.ToDouble(VoltageValue[j], System.Globalization.CultureInfo.InvariantCulture);
                        double ConCurrent = Convert.ToDouble(CurrentValue[j], System.Globalization.CultureInfo.InvariantCulture);
                        // Power is the product of voltage and current, e.g. 30.5 V × 8 A gives 244
                        // W. PowerValue is overwritten on each pass, so afterwards it holds the
                        // last point's power, formatted in the current culture.
                        double Result = ConVoltage * ConCurrent;
                        PowerValue = Result.ToString();

                        SelectedDevice.Module.PVSIMDeviceModel.PvSimENCurveGraphParamsCollection.Add(new PvSimENCurveGraphParams()
                        {
                            ENCurveVoltage = ConVoltage,
                            ENCurveCurrent = ConCurrent,
                            ENCurvePower = Result
                        });
                    }
                }
            });
        }

        #endregion

        #region  Method

        /// <summary>
        /// Runs the start-up sequence for the array page. It lists the profile files, chooses a
        /// profile name, reloads the curve catalogue, resets the count ranges, and then loads the
        /// chosen profile's data. The profile load comes last because the grid rows need the curve
        /// list and the selected curve name.
        /// </summary>
        private void ReadArraySettings()
        {
            App.Current.Dispatcher.Invoke(() =>
            {
                // getArrayDirectoryData rebuilds AvailableArrayList from the ".arr" files on disk,
                // so every later step here works on the current folder contents.
                getArrayDirectoryData();
            });


            if (SelectedDevice.Module.PVSIMDeviceModel.AvailableArrayList.Count() > 0)
            {
                // With no remembered name in memory, the name is read from
                // "SelectedArrayName.txt". If that file is missing, the read fails, is logged, and
                // yields an empty string.
                if (string.IsNullOrEmpty(SelectedDevice.Module.PVSIMDeviceModel.PreviousSlectedArrayName))
                {
                    SelectedDevice.Module.PVSIMDeviceModel.PreviousSlectedArrayName = this.getSelectedArrayName();
                }

                // Demo devices always take this branch, even when the remembered name is empty. In
                // that case the equality test fails, while Contains("") is true for every name, so
                // the first listed profile is chosen.
                if (SelectedDevice.IsDemoDevice)
                {
                    // IsJustRead is raised so that OnListArraySelectionChanged, which checks it,
                    // does not treat this assignment as a user pick and save or reload it again.
                    SelectedDevice.Module.PVSIMDeviceModel.SelectedArrayType.IsJustRead = true;
                    // Matching is case-insensitive: an equal name wins, else the first name
                    // holding the remembered one.
                    SelectedDevice.Module.PVSIMDeviceModel.SelectedArrayType.Name = SelectedDevice.Module.PVSIMDeviceModel.AvailableArrayList.FirstOrDefault(x => string.Equals(x, SelectedDevice.Module.PVSIMDeviceModel.PreviousSlectedArrayName, StringComparison.OrdinalIgnoreCase)) ?? SelectedDevice.Module.PVSIMDeviceModel.AvailableArrayList.FirstOrDefault(x => x.ToLowerInvariant().Contains(SelectedDevice.Module.PVSIMDeviceModel.PreviousSlectedArrayName.ToLowerInvariant()));
                    SelectedDevice.Module.PVSIMDeviceModel.SelectedArrayType.IsJustRead = false;
                    // Unlike the branch below, this one marks an array as selected even if no
                    // listed name matched.
                    SelectedDevice.Module.PVSIMDeviceModel.ArraySelected = true;
                }
                else if (!string.IsNullOrEmpty(SelectedDevice.Module.PVSIMDeviceModel.PreviousSlectedArrayName))
                {
                    // Same lookup as the demo branch: an exact case-insensitive match first, then
                    // the first name containing the remembered one. For example, remembered "Roof"
                    // with the list ["MainRoof", "Roof2"] gives "MainRoof".
                    SelectedDevice.Module.PVSIMDeviceModel.SelectedArrayType.IsJustRead = true;
                    SelectedDevice.Module.PVSIMDeviceModel.SelectedArrayType.Name = SelectedDevice.Module.PVSIMDeviceModel.AvailableArrayList.FirstOrDefault(x => string.Equals(x, SelectedDevice.Module.PVSIMDeviceModel.PreviousSlectedArrayName, StringComparison.OrdinalIgnoreCase)) ?? SelectedDevice.Module.PVSIMDeviceModel.AvailableArrayList.FirstOrDefault(x => x.ToLowerInvariant().Contains(SelectedDevice.Module.PVSIMDeviceModel.PreviousSlectedArrayName.ToLowerInvariant()));
                    SelectedDevice.Module.PVSIMDeviceModel.SelectedArrayType.IsJustRead = false;
                    // The lookup yields null when no name matches, and ArraySelected then reports
                    // that no array is chosen.
                    if (!string.IsNullOrEmpty(SelectedDevice.Module.PVSIMDeviceModel.SelectedArrayType.Name))
                    {
                        SelectedDevice.Module.PVSIMDeviceModel.ArraySelected = true;
                    }
                    else
                    {
                        SelectedDevice.Module.PVSIMDeviceModel.ArraySelected = false;
                    }
                }
                else
                {
                    // With no remembered name, the first profile on disk is taken.
                    SelectedDevice.Module.PVSIMDeviceModel.SelectedArrayType.IsJustRead = true;
                    SelectedDevice.Module.PVSIMDeviceModel.SelectedArrayType.Name = SelectedDevice.Module.PVSIMDeviceModel.AvailableArrayList.FirstOrDefault();
                    SelectedDevice.Module.PVSIMDeviceModel.ArraySelected = true;
                }
            }
            else
            {
                SelectedDevice.Module.PVSIMDeviceModel.ArraySelected = false;
                App.Current.Dispatcher.Invoke(() =>
                {
                    SelectedDevice.Module.PVSIMDeviceModel.AvailableArrayList.Clear();
                });
            }


            App.Current.Dispatcher.Invoke(() =>
            {
                // The SNL curve catalogue comes from the device as comma-separated names, or as a
                // message saying there are none.
                var csvStr = ReadValue.ReadString(SelectedDevice, CommandNames.PvsimSLNCurvecatalogue);

                // Both sides are lower-cased, so the "no curves" message is recognised whatever
                // its capitalisation.
                if (csvStr.ToLowerInvariant().Contains("No SNL curves Found".ToLowerInvariant()))
                {
                    App.Current.Dispatcher.Invoke(() =>
                    {
                        SelectedDevice.Module.PVSIMDeviceModel.AvailableConfigCurveList.Clear();
                    });
                    SNLSelected = false;
                    // This return only leaves the dispatcher lambda. The rest of ReadArraySettings
                    // still runs, so SelectedCurveType.Name becomes null from the now-empty list.
                    return;
                }

                var resArr = csvStr.Split(',');
                if (resArr.Length > 0)
                {
                    App.Current.Dispatcher.Invoke(() =>
                    {
                        SelectedDevice.Module.PVSIMDeviceModel.AvailableConfigCurveList.Clear();
                    });

                    // Empty entries, such as those from a trailing comma, are skipped, and each
                    // name is trimmed before it is added.
                    foreach (var item in resArr)
                    {
                        if (!string.IsNullOrEmpty(item))
                        {
                            App.Current.Dispatcher.Invoke(() =>
                            {
                                SelectedDevice.Module.PVSIMDeviceModel.AvailableConfigCurveList.Add(item.Trim());
                            });
                        }
                    }
                    // "DefectiveCurve" is always offered, and is appended once only if the device
                    // catalogue did not already list it.
                    if (!SelectedDevice.Module.PVSIMDeviceModel.AvailableConfigCurveList.Contains("DefectiveCurve"))
                    {
                        App.Current.Dispatcher.Invoke(() =>
                        {
                            SelectedDevice.Module.PVSIMDeviceModel.AvailableConfigCurveList.Add(("DefectiveCurve").Trim());
                        });
                    }
                }
            });


            // The flag is raised before the assignment and is not lowered in this method.
            SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.IsJustRead = true;
            // The first catalogue entry becomes the default curve that new grid rows are given.
            SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.Name = SelectedDevice.Module.PVSIMDeviceModel.AvailableConfigCurveList.FirstOrDefault();

            // These 0–100 ranges stand until ReadArrayValue replaces them with the device's own
            // limits, which happens only when no profile file is loaded.
            SelectedDevice.Module.PVSIMDeviceModel.ModPerString.MinValue = 0;
            SelectedDevice.Module.PVSIMDeviceModel.ModPerString.MaxValue = 100;
            SelectedDevice.Module.PVSIMDeviceModel.NumPerString.MinValue = 0;
            SelectedDevice.Module.PVSIMDeviceModel.NumPerString.MaxValue = 100;


            App.Current.Dispatcher.Invoke(() =>
            {
                GetDataFromFileCommand(SelectedDevice.Module.PVSIMDeviceModel.SelectedArrayType.Name); // reading array settings from the selected Array profile //
            });
        }

        /// <summary>
        /// Reads the value and its min/max limits for modules per string, number of strings and
        /// string multiplier from the device, and then rebuilds the grid from the new counts.
        /// UpdateIsJustRead is called before any value is set.
        /// </summary>
        private void ReadArrayValue()
        {
            UpdateIsJustRead();

            SelectedDevice.Module.PVSIMDeviceModel.ModPerString.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvSimArrayModulePerString);
            SelectedDevice.Module.PVSIMDeviceModel.ModPerString.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvSimArrayModulePerStringMin);
            SelectedDevice.Module.PVSIMDeviceModel.ModPerString.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvSimArrayModulePerStringMax);
            SelectedDevice.Module.PVSIMDeviceModel.NumPerString.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvSimArrayNumPerString);
            SelectedDevice.Module.PVSIMDeviceModel.NumPerString.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvSimArrayNumPerStringMin);
            SelectedDevice.Module.PVSIMDeviceModel.NumPerString.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvSimArrayNumPerStringMax);
            SelectedDevice.Module.PVSIMDeviceModel.StringMultiliper.Value = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvSimArrayStringMultiplier);
            SelectedDevice.Module.PVSIMDeviceModel.StringMultiliper.MinValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvSimArrayStringMultiplierMin);
            SelectedDevice.Module.PVSIMDeviceModel.StringMultiliper.MaxValue = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvSimArrayStringMultiplierMax);

            // The grid is rebuilt last, because its row count comes from the two values just read.
            ReadArrayConfiguration();
        }

        /// <summary>
        /// Replaces the grid with one default row per module in every string, in string-major
        /// order. For example, 2 strings × 3 modules gives six rows: (1,1), (1,2), (1,3), (2,1),
        /// (2,2), (2,3).
        /// </summary>
        private void ReadArrayConfiguration()
        {
            App.Current.Dispatcher.Invoke(() =>
            {
                // The counts are doubles while the loop counters are ints, so a fractional count
                // such as 2.5 produces rows for strings 1 and 2 only.
                double strings = SelectedDevice.Module.PVSIMDeviceModel.NumPerString.Value;
                double modules = SelectedDevice.Module.PVSIMDeviceModel.ModPerString.Value;
                SelectedDevice.Module.PVSIMDeviceModel.PvsimArrayConfigurationTable.Clear();
                for (int stringValue = 1; stringValue <= strings; stringValue++)
                {
                    for (int module = 1; module <= modules; module++)
                    {
                        // Every row shares the same AvailableConfigCurveList instance. Rows start
                        // with the selected curve, a forward resistance of 1500, the bypass diode
                        // on, and the reference irradiance and temperature.
                        SelectedDevice.Module.PVSIMDeviceModel.PvsimArrayConfigurationTable.Add(new PvsimArrayConfigurationTable()
                        {
                            StringValue = stringValue,
                            Module = module,
                            AvailableCurveList = SelectedDevice.Module.PVSIMDeviceModel.AvailableConfigCurveList,
                            SelectedCurve = SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.Name,
                            ForwardRes = 1500,
                            BypassDiode = true,
                            Irradiance = ReferenceIrradiance,
                            Temperature = ReferenceTemperature
                        });
                    }
                }
            });
        }


        /// <summary>
        /// Runs on every property change of ModPerString but acts only on "Value". A user edit
        /// revalidates the module count and rebuilds the grid when the count is within the limit.
        /// </summary>
        private void ModPerString_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                // A value set with IsJustRead raised is ignored here, which is how file loads and
                // device reads change the count without resetting the grid.
                if (!SelectedDevice.Module.PVSIMDeviceModel.ModPerString.IsJustRead)
                {
                    try
                    {
                        // The flag is raised while handling, so any Value change made during this
                        // handler is not handled again.
                        SelectedDevice.Module.PVSIMDeviceModel.ModPerString.IsJustRead = true;
                        var modulesPerString = SelectedDevice.Module.PVSIMDeviceModel.ModPerString.Value;
                        checkModulesCount();
                        // When the module count exceeds the limit, the grid is left as it was.
                        // ModuleCountError carries the error state for display.
                        if (!SelectedDevice.Module.PVSIMDeviceModel.ModuleCountError)
                        {
                            ReadArrayConfiguration();
                        }
                    }
                    catch (Exception ex)
                    {
                        DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, $"Error While Modules Per String Property Changed - {ex.Message}");
                    }
                }
                // The flag is cleared for both user and programmatic changes, so one raised flag
                // suppresses exactly one handled change.
                SelectedDevice.Module.PVSIMDeviceModel.ModPerString.IsJustRead = false;
            }
        }

        /// <summary>
        /// Same flow as ModPerString_PropertyChanged, driven by the number of strings.
        /// </summary>
        private void NumPerString_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.PVSIMDeviceModel.NumPerString.IsJustRead)
                {
                    try
                    {
                        SelectedDevice.Module.PVSIMDeviceModel.NumPerString.IsJustRead = true;
                        var number = SelectedDevice.Module.PVSIMDeviceModel.NumPerString.Value;
                        checkModulesCount();
                        if (!SelectedDevice.Module.PVSIMDeviceModel.ModuleCountError)
                        {
                            ReadArrayConfiguration();
                        }
                    }
                    catch (Exception ex)
                    {
                        DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, $"Error While Number Per String Property Changed - {ex.Message}");
                    }
                }
                SelectedDevice.Module.PVSIMDeviceModel.NumPerString.IsJustRead = false;
            }
        }

        /// <summary>
        /// Writes a user-edited string multiplier to the device, then reads it back. The displayed
        /// value then shows what the device holds, which may differ from what was typed.
        /// </summary>
        private void StringMultiliper_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.PVSIMDeviceModel.StringMultiliper.IsJustRead)
                {
                    try
                    {
                        // The SCPI set command is followed by the value formatted with the
                        // invariant culture, so the decimal separator is a dot on any locale.
                        SelectedDevice.CommunicationService.Write($"{SCPICommandNames.SetSCPICommand(CommandNames.PvSimArrayStringMultiplier, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress)} {SelectedDevice.Module.PVSIMDeviceModel.StringMultiliper.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
                        // The flag is raised before the read-back assignment, so setting Value to
                        // the device's answer does not trigger another write.
                        SelectedDevice.Module.PVSIMDeviceModel.StringMultiliper.IsJustRead = true;
                        var val = ReadValue.ReadDouble(SelectedDevice, CommandNames.PvSimArrayStringMultiplier);
                        SelectedDevice.Module.PVSIMDeviceModel.StringMultiliper.Value = val;
                    }
                    catch (Exception ex)
                    {
                        DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, $"Error While String Multiliper Property Changed - {ex.Message}");
                    }
                }
                SelectedDevice.Module.PVSIMDeviceModel.StringMultiliper.IsJustRead = false;
            }
        }

        /// <summary>
        /// Limits the array to 100 modules in total. For example, 10 strings × 10 modules = 100 is
        /// accepted, while 10 × 11 = 110 sets ModuleCountError.
        /// </summary>
        private void checkModulesCount()
        {
            if (SelectedDevice.Module.PVSIMDeviceModel.NumPerString.Value * SelectedDevice.Module.PVSIMDeviceModel.ModPerString.Value > 100)
            {
                SelectedDevice.Module.PVSIMDeviceModel.ModuleCountError = true;
            }
            else
            {
                SelectedDevice.Module.PVSIMDeviceModel.ModuleCountError = false;
            }
        }

        /// <summary>
        /// A user-defined curve picked by the user is remembered and its points are loaded; a
        /// programmatic selection only clears IsJustRead.
        /// </summary>
        public void OnUserdefinedCurveListSelectionChanged()
        {
            if (!SelectedDevice.Module.PVSIMDeviceModel.SelectedUserdefinedCurveType.IsJustRead && SelectedDevice.Module.PVSIMDeviceModel.SelectedUserdefinedCurveType.Name != null)
            {
                try
                {
                    // The picked name is kept in selectedUserdefinedeProfile before its points are
                    // loaded.
                    selectedUserdefinedeProfile = SelectedDevice.Module.PVSIMDeviceModel.SelectedUserdefinedCurveType.Name;
                    loadSelectedUDCurve(selectedUserdefinedeProfile);
                }
                catch (Exception ex)
                {
                    DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, ex.Message);
                }
            }
            // The flag is cleared on every call, so the next selection change is handled as a user
            // pick.
            SelectedDevice.Module.PVSIMDeviceModel.SelectedUserdefinedCurveType.IsJustRead = false;
        }



        public void OnArrayConfigCurveSelectionChanged(string curvename, string stringValue, string module)
        {
        }



        public void OnArrayConfigProfileSelectionChanged(string profilename)
        {
        }



        /// <summary>
        /// Handles a profile chosen from the list. It remembers the choice in memory and on disk,
        /// and then loads that profile's data.
        /// </summary>
        public void OnListArraySelectionChanged()
        {
            if (!SelectedDevice.Module.PVSIMDeviceModel.SelectedArrayType.IsJustRead)
            {
                // The displayed name is swapped for the listed name that equals it,
                // ignoring case.
                SelectedDevice.Module.PVSIMDeviceModel.SelectedArrayType.Name = SelectedDevice.Module.PVSIMDeviceModel.AvailableArrayList.FirstOrDefault(x => string.Equals(x, SelectedDevice.Module.PVSIMDeviceModel.SelectedArrayType.Name, StringComparison.OrdinalIgnoreCase));
                // Without an exact case-insensitive match, the name becomes null.
                // GetDataFromFileCommand then reads the array values from the device instead of a
                // file.
                selectedArrayProfile = SelectedDevice.Module.PVSIMDeviceModel.SelectedArrayType.Name;

                SelectedDevice.Module.PVSIMDeviceModel.PreviousSlectedArrayName = selectedArrayProfile;
                // Saving here means the next ReadArraySettings call restores this profile.
                SaveSelectedArrayName(selectedArrayProfile);

                SelectedDevice.Module.PVSIMDeviceModel.ArraySelected = true;

                Application.Current.Dispatcher.Invoke(() =>
                {
                    GetDataFromFileCommand(SelectedDevice.Module.PVSIMDeviceModel.SelectedArrayType.Name); // reading array settings from the selected Array profile //
                });
            }
            SelectedDevice.Module.PVSIMDeviceModel.SelectedArrayType.IsJustRead = false;
        }

        /// <summary>
        /// Adds a profile name and starts it as a 1 × 1 grid. Nothing is written to disk until the
        /// profile is saved.
        /// </summary>
        private void OnCreateNewArrayCommand()
        {
            if (!string.IsNullOrEmpty(SelectedDevice.Module.PVSIMDeviceModel.NewArrayText))
            {
                // The list is checked for the lower-cased form of the typed text, while the typed
                // text itself is what gets added.
                if (!SelectedDevice.Module.PVSIMDeviceModel.AvailableArrayList.Contains(SelectedDevice.Module.PVSIMDeviceModel.NewArrayText.ToLower()))
                {
                    SelectedDevice.Module.PVSIMDeviceModel.AvailableArrayList.Add(SelectedDevice.Module.PVSIMDeviceModel.NewArrayText);
                }

                // The flag keeps OnListArraySelectionChanged from handling this programmatic
                // selection.
                SelectedDevice.Module.PVSIMDeviceModel.SelectedArrayType.IsJustRead = true;
                SelectedDevice.Module.PVSIMDeviceModel.SelectedArrayType.Name = SelectedDevice.Module.PVSIMDeviceModel.AvailableArrayList.FirstOrDefault(x => string.Equals(x, SelectedDevice.Module.PVSIMDeviceModel.NewArrayText, StringComparison.OrdinalIgnoreCase)) ?? SelectedDevice.Module.PVSIMDeviceModel.AvailableArrayList.FirstOrDefault(x => x.ToLowerInvariant().Contains(SelectedDevice.Module.PVSIMDeviceModel.NewArrayText.ToLowerInvariant()));
                SelectedDevice.Module.PVSIMDeviceModel.SelectedArrayType.IsJustRead = false;

                SelectedDevice.Module.PVSIMDeviceModel.ArraySelected = true;

                SelectedDevice.Module.PVSIMDeviceModel.NewArrayText = string.Empty;
                // Both counts are set to 1 with their flags raised, so their change handlers do
                // not rebuild the grid; it is built directly below instead.
                SelectedDevice.Module.PVSIMDeviceModel.NumPerString.IsJustRead = true;
                SelectedDevice.Module.PVSIMDeviceModel.NumPerString.Value = 1;
                SelectedDevice.Module.PVSIMDeviceModel.NumPerString.IsJustRead = false;
                SelectedDevice.Module.PVSIMDeviceModel.ModPerString.IsJustRead = true;
                SelectedDevice.Module.PVSIMDeviceModel.ModPerString.Value = 1;
                SelectedDevice.Module.PVSIMDeviceModel.ModPerString.IsJustRead = false;


                // With both counts at 1, this produces a single default row: string 1, module 1.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    double strings = SelectedDevice.Module.PVSIMDeviceModel.NumPerString.Value;
                    double modules = SelectedDevice.Module.PVSIMDeviceModel.ModPerString.Value;
                    SelectedDevice.Module.PVSIMDeviceModel.PvsimArrayConfigurationTable.Clear();

                    for (int stringValue = 1; stringValue <= strings; stringValue++)
                    {
                        for (int module = 1; module <= modules; module++)
                        {
                            SelectedDevice.Module.PVSIMDeviceModel.PvsimArrayConfigurationTable.Add(new PvsimArrayConfigurationTable()
                            {
                                StringValue = stringValue,
                                Module = module,
                                AvailableCurveList = SelectedDevice.Module.PVSIMDeviceModel.AvailableConfigCurveList,
                                SelectedCurve = SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.Name,
                                ForwardRes = 1500,
                                BypassDiode = true,
                                Irradiance = ReferenceIrradiance,
                                Temperature = ReferenceTemperature
                            });
                        }
                    }
                });

            }
            else
            {
                // An empty name only raises an alert; the list and the grid are left untouched.
                var dp = new Telerik.Windows.Controls.DialogParameters
                {
                    Content = $" Array Name cannot be empty.",
                    Owner = Application.Current.MainWindow
                };
                Telerik.Windows.Controls.RadWindow.Alert(dp);
            }
        }

        /// <summary>
        /// Asks for confirmation before a profile is deleted. The deletion itself happens in
        /// OnDeleteArrayConfirmationWindowClosed once the dialog closes.
        /// </summary>
        private void OnDeleteSelectedArrayCommand()
        {
            try
            {
                if (SelectedDevice.Module.PVSIMDeviceModel.SelectedArrayType.Name != null)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        var arrconfigconfirmation = new DialogParameters();
                        arrconfigconfirmation.Content = "Do you really want to delete selected array";
                        arrconfigconfirmation.OkButtonContent = "Yes";
                        arrconfigconfirmation.CancelButtonContent = "No";
                        arrconfigconfirmation.Closed += OnDeleteArrayConfirmationWindowClosed;
                        arrconfigconfirmation.Owner = Application.Current.MainWindow;
                        // DispatcherPriority.Send gives the dialog-opening call the highest
                        // dispatcher priority.
                        RadWindow.Confirm(arrconfigconfirmation);
                    }, System.Windows.Threading.DispatcherPriority.Send);
                }
            }
            catch (Exception ex)
            {
                DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Critical, ex.Message);
            }
        }

        /// <summary>
        /// On "Yes", removes the selected profile's file and list entry, then selects the first
        /// remaining profile.
        /// </summary>
        private void OnDeleteArrayConfirmationWindowClosed(object sender, WindowClosedEventArgs e)
        {
            try
            {
                if (e.DialogResult == true)
                {
                    // The flag is raised before the name is changed below and is not lowered in
                    // this handler.
                    SelectedDevice.Module.PVSIMDeviceModel.SelectedArrayType.IsJustRead = true;
                    // The profile's .arr file in the device's folder is deleted and its list
                    // entry removed.
                    var deletedArrayFile = Path.Combine(ArrayDirectory, SelectedDevice.DeviceInfo.SerialNo, $"{SelectedDevice.Module.PVSIMDeviceModel.SelectedArrayType.Name}.arr");
                    if (File.Exists(deletedArrayFile))
                    {
                        File.Delete(deletedArrayFile);
                    }
                    // The list entry is removed even when no file existed for it.
                    SelectedDevice.Module.PVSIMDeviceModel.AvailableArrayList.Remove(SelectedDevice.Module.PVSIMDeviceModel.SelectedArrayType.Name);
                    // When no names remain, Name keeps the deleted profile's name.
                    if (SelectedDevice.Module.PVSIMDeviceModel.AvailableArrayList.Count > 0)
                    {
                        SelectedDevice.Module.PVSIMDeviceModel.SelectedArrayType.Name = SelectedDevice.Module.PVSIMDeviceModel.AvailableArrayList.FirstOrDefault();
                    }
                }
            }
            catch (Exception ex)
            {
                DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Critical, ex.Message);
            }
        }

        #endregion


        #region Save Array Configuration command declarations and methode definations

        /// <summary>
        /// Returns the last line of "SelectedArrayName.txt" in the device's folder, or an empty
        /// string if reading fails.
        /// </summary>
        private string getSelectedArrayName()
        {
            var selectedArrayname = "";
            try
            {
                // A device without a serial number is given "01", so its profiles live in an "01"
                // folder. The same fallback is repeated in the methods below that build this path.
                if (string.IsNullOrEmpty(SelectedDevice.DeviceInfo.SerialNo))
                {
                    SelectedDevice.DeviceInfo.SerialNo = "01";
                }

                Arraypath = Path.Combine(ArrayDirectory, SelectedDevice.DeviceInfo.SerialNo);
                if (!Directory.Exists(Arraypath))
                {
                    Directory.CreateDirectory(Arraypath);
                }
                var lines = File.ReadLines(Path.Combine(Arraypath, "SelectedArrayName.txt"));
                // Every line is read, and each one overwrites the previous, so only the last line
                // counts.
                foreach (var line in lines)
                {
                    selectedArrayname = line.ToString();
                }

                return selectedArrayname;
            }
            catch (Exception ex)
            {
                DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, ex.Message);
            }

            return selectedArrayname;
        }

        /// <summary>
        /// Replaces the content of "SelectedArrayName.txt" with the given name, and leaves the file
        /// marked read-only between writes.
        /// </summary>
        private void SaveSelectedArrayName(string ArrayName)
        {
            try
            {
                if (string.IsNullOrEmpty(SelectedDevice.DeviceInfo.SerialNo))
                {
                    SelectedDevice.DeviceInfo.SerialNo = "01";
                }

                Arraypath = Path.Combine(ArrayDirectory, SelectedDevice.DeviceInfo.SerialNo);
                if (!Directory.Exists(Arraypath))
                {
                    Directory.CreateDirectory(Arraypath);
                }

                var selectArrayName = Path.Combine(Arraypath, "SelectedArrayName.txt");

                FileInfo f1 = new FileInfo(selectArrayName);

                // The read-only attribute set by an earlier save has to be cleared first, or
                // recreating the file below would fail.
                if (File.Exists(selectArrayName))
                {
                    f1.IsReadOnly = false;
                    f1.Refresh();
                }

                // Creating the file truncates it to empty, so the name written next is its only
                // content.
                System.IO.File.Create(selectArrayName).Dispose();
                System.IO.File.WriteAllText(selectArrayName, ArrayName);

                // Refresh reloads the file's attributes after the change.
                f1.IsReadOnly = true;
                f1.Refresh();
            }
            catch (Exception ex)
            {
                DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds AvailableArrayList from the ".arr" files under the device's folder and sets
        /// ArraySelected according to whether any exist.
        /// </summary>
        private void getArrayDirectoryData()
        {
            try
            {
                if (string.IsNullOrEmpty(SelectedDevice.DeviceInfo.SerialNo))
                {
                    SelectedDevice.DeviceInfo.SerialNo = "01";
                }

                Arraypath = Path.Combine(ArrayDirectory, SelectedDevice.DeviceInfo.SerialNo);
                if (!Directory.Exists(Arraypath))
                {
                    Directory.CreateDirectory(Arraypath);
                }

                // The search includes subfolders. Each entry is a bare file name, without its
                // folder.
                string[] filenames = Directory.GetFiles(Arraypath, "*.arr", SearchOption.AllDirectories)
                                                 .Select(path => Path.GetFileName(path))
                                                 .ToArray();


                SelectedDevice.Module.PVSIMDeviceModel.AvailableArrayList.Clear();

                if (filenames.Length > 0)
                {
                    for (int i = 0; i < filenames.Length; i++)
                    {
                        // The profile name is the text before the first dot, so "roof.v2.arr" is
                        // listed as "roof".
                        var curfilename = filenames[i].Split(new char[] { '.' });

                        var filename = curfilename[0];

                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            SelectedDevice.Module.PVSIMDeviceModel.AvailableArrayList.Add(filename);
                        });
                    }
                    SelectedDevice.Module.PVSIMDeviceModel.ArraySelected = true;
                }
                else
                {
                    SelectedDevice.Module.PVSIMDeviceModel.ArraySelected = false;
                }
            }
            catch (Exception ex)
            {
                DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Critical, ex.Message);
            }
        }

        /// <summary>
        /// Saves the current counts and grid to "&lt;profile&gt;.arr". An existing file is
        /// overwritten only after a "Yes" in the confirmation dialog.
        /// </summary>
        private void OnSaveArrayCommand()
        {
            // The selected name is recorded before the null check below, so it is saved even when
            // the profile itself is not.
            SaveSelectedArrayName(SelectedDevice.Module.PVSIMDeviceModel.SelectedArrayType.Name);

            Arraypath = Path.Combine(ArrayDirectory, SelectedDevice.DeviceInfo.SerialNo);
            if (SelectedDevice.Module.PVSIMDeviceModel.SelectedArrayType.Name != null)
            {
                if (!Directory.Exists(Arraypath))
                {
                    Directory.CreateDirectory(Arraypath);
                }

                // The path is kept in the arrayPath field because OnConfirmationArrayDialogResult
                // needs it after the dialog closes.
                arrayPath = Path.Combine(Arraypath, $"{SelectedDevice.Module.PVSIMDeviceModel.SelectedArrayType.Name}.arr");
                if (!File.Exists(arrayPath))
                {
                    // The file does not exist yet, so append mode creates it and writes only the
                    // new content.
                    WriteArrayDataToTextFile(arrayPath, true);
                }
                else
                {
                    var message = $"File already exists. Do you want to replace it.";
                    var dp = new Telerik.Windows.Controls.DialogParameters
                    {
                        Content = message,
                        OkButtonContent = "Yes",
                        CancelButtonContent = "No"
                    };
                    dp.Closed += OnConfirmationArrayDialogResult;
                    dp.Owner = Application.Current.MainWindow;
                    Telerik.Windows.Controls.RadWindow.Confirm(dp);
                }
            }
            else
            {
                var dp = new Telerik.Windows.Controls.DialogParameters
                {
                    Content = $"Add array Name to save",
                    Owner = Application.Current.MainWindow
                };
                Telerik.Windows.Controls.RadWindow.Alert(dp);
            }
        }

        /// <summary>
        /// Loads an .arr file chosen by the user. A file from another folder is copied into the
        /// device's array folder first, so it is listed with the others from then on.
        /// </summary>
        private void OnLoadArrayCommand()
        {
            try
            {
                if (string.IsNullOrEmpty(SelectedDevice.DeviceInfo.SerialNo))
                {
                    SelectedDevice.DeviceInfo.SerialNo = "01";
                }

                // The dialog opens in the device's profile folder, and a chosen file is copied
                // into that folder under the same name.
                Arraypath = Path.Combine(ArrayDirectory, SelectedDevice.DeviceInfo.SerialNo);
                if (!Directory.Exists(Arraypath))
                {
                    Directory.CreateDirectory(Arraypath);
                }

                System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
                openFileDialog.InitialDirectory = Path.GetFullPath(Arraypath);
                openFileDialog.Filter = "Array files (*.arr)|*.arr";
                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    string arrayName = Path.GetFileNameWithoutExtension(openFileDialog.FileName);
                    string arrayFile = Path.Combine(Arraypath, arrayName + ".arr");
                    // Comparing full paths keeps a file that is already in the folder from being
                    // copied onto itself.
                    if (Path.GetFullPath(arrayFile) != Path.GetFullPath(openFileDialog.FileName))
                    {
                        // Passing true overwrites a profile of the same name already in the
                        // folder.
                        File.Copy(openFileDialog.FileName, arrayFile, true);
                    }

                    if (!SelectedDevice.Module.PVSIMDeviceModel.AvailableArrayList.Contains(arrayName))
                    {
                        SelectedDevice.Module.PVSIMDeviceModel.AvailableArrayList.Add(arrayName);
                    }

                    // The flag keeps OnListArraySelectionChanged from saving and reloading this
                    // selection a second time; the method does both itself below.
                    SelectedDevice.Module.PVSIMDeviceModel.SelectedArrayType.IsJustRead = true;
                    SelectedDevice.Module.PVSIMDeviceModel.SelectedArrayType.Name = arrayName;
                    SelectedDevice.Module.PVSIMDeviceModel.SelectedArrayType.IsJustRead = false;
                    SelectedDevice.Module.PVSIMDeviceModel.PreviousSlectedArrayName = arrayName;
                    SaveSelectedArrayName(arrayName);
                    SelectedDevice.Module.PVSIMDeviceModel.ArraySelected = true;

                    GetDataFromFileCommand(arrayName);
                }
            }
            catch (Exception ex)
            {
                DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, ex.Message);
            }
        }

        /// <summary>
        /// Fills the string and module counts and the grid from "&lt;profile&gt;.arr", in the
        /// layout WriteArrayDataToTextFile writes. Without a saved profile the array values are
        /// read from the device instead.
        /// </summary>
        private void GetDataFromFileCommand(string arrayName)
        {
            try
            {
                // The file is looked up in the device's folder, using the same name the save path
                // uses.
                var arrayFile = Path.Combine(ArrayDirectory, SelectedDevice.DeviceInfo.SerialNo, arrayName + ".arr");
                // An empty name or a missing file means there is no saved profile, so the values
                // come from the device.
                if (string.IsNullOrEmpty(arrayName) || !File.Exists(arrayFile))
                {
                    ReadArrayValue();
                    return;
                }

                string[] lines = File.ReadAllLines(arrayFile);
                // The first line holds the two counts separated by a space. For example, "2 3"
                // gives 2 strings and 3 modules per string.
                string[] counts = lines[0].Split(' ');
                // The counts are set with their flags raised so the handlers do not rebuild the
                // grid, which is filled from the file below.
                SelectedDevice.Module.PVSIMDeviceModel.NumPerString.IsJustRead = true;
                SelectedDevice.Module.PVSIMDeviceModel.NumPerString.Value = Convert.ToDouble(counts[0]);
                SelectedDevice.Module.PVSIMDeviceModel.NumPerString.IsJustRead = false;
                SelectedDevice.Module.PVSIMDeviceModel.ModPerString.IsJustRead = true;
                SelectedDevice.Module.PVSIMDeviceModel.ModPerString.Value = Convert.ToDouble(counts[1]);
                SelectedDevice.Module.PVSIMDeviceModel.ModPerString.IsJustRead = false;

                // The grid is refilled from the file rows rather than regenerated from the counts,
                // so the curve, diode and resistance saved for each module are kept.
                App.Current.Dispatcher.Invoke(() =>
                {
                    SelectedDevice.Module.PVSIMDeviceModel.PvsimArrayConfigurationTable.Clear();
                    foreach (var line in lines.Skip(1))
                    {
                        // An empty curve name leaves an empty field, so the positions stay fixed.
                        // Extra fields from a curve name containing spaces are joined back into
                        // the name.
                        var values = line.Split(' ');
                        if (values.Length > 7)
                        {
                            // For example, "1 2 My Curve True 1500 1000 25" splits into 8 fields.
                            // The fields from index 2, taken 8 − 6 = 2 at a time, give "My Curve",
                            // and the last four fields follow it.
                            var curveName = string.Join(" ", values, 2, values.Length - 6);
                            values = values.Take(2).Concat(new[] { curveName }).Concat(values.Skip(values.Length - 4)).ToArray();
                        }
                        SelectedDevice.Module.PVSIMDeviceModel.PvsimArrayConfigurationTable.Add(new PvsimArrayConfigurationTable()
                        {
                            StringValue = Convert.ToDouble(values[0]),
                            Module = Convert.ToDouble(values[1]),
                            AvailableCurveList = SelectedDevice.Module.PVSIMDeviceModel.AvailableConfigCurveList,
                            SelectedCurve = values[2],
                            BypassDiode = Convert.ToBoolean(values[3]),
                            ForwardRes = Convert.ToDouble(values[4]),
                            Irradiance = Convert.ToDouble(values[5]),
                            Temperature = Convert.ToDouble(values[6])
                        });
                    }
                });
            }
            catch (Exception ex)
            {
                DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, ex.Message);
            }
        }

        /// <summary>
        /// After a "Yes", the old file is deleted first, so the append-mode write that follows
        /// produces a file holding only the new content.
        /// </summary>
        private void OnConfirmationArrayDialogResult(object sender, WindowClosedEventArgs e)
        {
            if (e.DialogResult == true)
            {
                File.Delete(arrayPath);
                WriteArrayDataToTextFile(arrayPath, true);
            }
        }

       
        /// <summary>
        /// Writes a profile in the layout GetDataFromFileCommand reads: a first line "strings
        /// modules", then one line per grid row, e.g. "1 1 CurveA True 1500 1000 25". With bAppend
        /// true, existing content is kept, which is why callers delete the file or check that it is
        /// absent first.
        /// </summary>
        public void WriteArrayDataToTextFile(string FileName, bool bAppend)
        {
            try
            {
                App.Current.Dispatcher.Invoke(() =>
                {
                    StreamWriter sw = new StreamWriter(FileName, bAppend);
                    StringBuilder resStr = new StringBuilder();
                    // Numbers are written in the current culture, which is also the culture
                    // GetDataFromFileCommand uses to parse them back.
                    resStr.Append(SelectedDevice.Module.PVSIMDeviceModel.NumPerString.Value);
                    resStr.Append(' ');
                    resStr.Append(SelectedDevice.Module.PVSIMDeviceModel.ModPerString.Value);
                    sw.WriteLine(resStr.ToString());

                    resStr.Clear();
                    // Fields are separated by single spaces, so a curve name containing spaces
                    // splits into extra fields. The reader joins those fields back together.
                    foreach (var item in SelectedDevice.Module.PVSIMDeviceModel.PvsimArrayConfigurationTable)
                    {
                        resStr.Append(item.StringValue);
                        resStr.Append(' ');
                        resStr.Append(item.Module);
                        resStr.Append(' ');
                        resStr.Append(item.SelectedCurve);
                        resStr.Append(' ');
                        resStr.Append(item.BypassDiode);
                        resStr.Append(' ');
                        resStr.Append(item.ForwardRes);
                        resStr.Append(' ');
                        // Every row is written with the current reference irradiance and
                        // temperature, not the row's own Irradiance and Temperature values.
                        resStr.Append(ReferenceIrradiance);
                        resStr.Append(' ');
                        resStr.Append(ReferenceTemperature);
                        sw.WriteLine(resStr.ToString());
                        resStr.Clear();
                    }
                    // Closing the writer flushes the buffered lines to disk; until then the file
                    // may be incomplete.
                    sw.Close();
                });
            }
            catch (Exception ex)
            {
                DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Critical, ex.Message);
            }
        }

        #endregion
    }
}
