/*
 * Loads, edits, saves and deletes user-defined V-I curves (".txt" files in UDCurveDirectory) and
 * irradiance profiles (".irtp" files in IrradianceProfileDirectory) for the device in
 * SelectedDevice, and sends curves to that device. Loaded points go into the chart collections on
 * PVSIMDeviceModel, which are changed on the UI thread through Application.Current.Dispatcher.
 * Code that sets a selected curve or profile Name sets IsJustRead first;
 * OnIrradianceProfileSelectionChanged then skips loading once and clears the flag. The fields
 * selectedIrradianceProfile and selectedUserdefinedeProfile hold the remembered selections.
 * Overwrite and delete prompts are RadWindow dialogs, and their Closed handlers do the work using
 * the paths saved in the path and UDCpath fields.
 */
using CommunityToolkit.Mvvm.Input;
using DCRegen.Models;
using DCRegen.Utility;
using System;
using DCRegen.Properties;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DCRegen.Views.SubViews;
using Telerik.Windows;
using DCRegen.Views;
using Telerik.Windows.Controls;
using DCRegen.Controls;

namespace DCRegen.ViewModel
{
    public partial class PVSIMConfigViewModel : ViewModelBase
    {
        #region Private Methods

        /// <summary>
        /// Load user defined curve from Selected file
        /// </summary>
        /// <param name="FileName"></param>
        private void loadSelectedUDCurve(String FileName)
        {
            try
            {
                // A null or empty name does nothing, which is what happens when the curve list is
                // empty.
                if (!String.IsNullOrEmpty(FileName))
                {
                    // path is a field that is also used by the irradiance load and save code, so
                    // this call overwrites whatever path held before.
                    path = Path.Combine(UDCurveDirectory, FileName + ".txt");
                    if (File.Exists(path))
                    {
                        string[] lines = File.ReadAllLines(path);
                        string[] word = { "" };
                        int i = 1;
                        // The whole rebuild runs on the UI thread because the chart is bound to
                        // this collection.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            SelectedDevice.Module.PVSIMDeviceModel.PvSimUserdefinedGraphParamsCollection.Clear();
                            foreach (string line in lines)
                            {
                                word = line.Split(",");
                                SelectedDevice.Module.PVSIMDeviceModel.PvSimUserdefinedGraphParamsCollection.Add(new PvSimUserdefinedGraphParams()
                                {
                                    Voltage = Convert.ToDouble(word[0]),
                                    Current = Convert.ToDouble(word[1]),
                                    Power = (Convert.ToDouble(word[0]) * Convert.ToDouble(word[1])) / ReferenceIrradiance,

                                });
                                i++;
                            }
                        });
                    }
                    else
                    {


                        // When there is no local file, the curve comes from the device. The
                        // curve-load command is sent with argument 1, and then the status and
                        // curve-load queries are read back. The sleeps give the device time
                        // between commands.
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimCurveLoad, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + 1.ToString());
                        Thread.Sleep(300);
                        ReadValue.ReadString(SelectedDevice, CommandNames.PvsimStatus);
                        Thread.Sleep(100);
                        ReadValue.ReadString(SelectedDevice, CommandNames.PvsimCurveLoad);
                        Thread.Sleep(100);
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            // The chart is emptied before the device data arrives, so it shows
                            // nothing while the points are being read.
                            SelectedDevice.Module.PVSIMDeviceModel.PvSimUserdefinedGraphParamsCollection.Clear();
                        });


                        // Points are collected into a separate collection and swapped in all at
                        // once at the end.
                        ObservableCollectionEx<PvSimUserdefinedGraphParams> pvSimUDCongigGraphParams = new ObservableCollectionEx<PvSimUserdefinedGraphParams>();
                        // A demo device returns its whole curve in one voltage read and one
                        // current read. A real device is read in blocks.
                        if (SelectedDevice.IsDemoDevice)
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                string[] dv = ReadValue.ReadString(SelectedDevice, CommandNames.PvSimCurveVoltageData).Split(',');
                                string[] di = ReadValue.ReadString(SelectedDevice, CommandNames.PvSimCurveCurrentData).Split(',');
                                bool IsChnaged = false;
                                // The points are rebuilt when the number of points or any voltage
                                // or current differs from what the chart collection holds.
                                if (dv.Length == SelectedDevice.Module.PVSIMDeviceModel.PvSimUserdefinedGraphParamsCollection.Count)
                                {
                                    for (int itr = 0; itr < SelectedDevice.Module.PVSIMDeviceModel.PvSimUserdefinedGraphParamsCollection.Count; itr++)
                                    {
                                        // The device sends numbers with a '.' decimal point, so
                                        // the values are parsed with the invariant culture.
                                        var voltage = Convert.ToDouble(dv[itr], System.Globalization.CultureInfo.InvariantCulture);
                                        var current = Convert.ToDouble(di[itr], System.Globalization.CultureInfo.InvariantCulture);
                                        PvSimUserdefinedGraphParams UDCongigGraphParams = SelectedDevice.Module.PVSIMDeviceModel.PvSimUserdefinedGraphParamsCollection[itr];
                                        if (voltage != UDCongigGraphParams.Voltage || current != UDCongigGraphParams.Current)
                                        {
                                            IsChnaged = true;
                                        }
                                    }
                                }
                                else
                                {
                                    IsChnaged = true;
                                }
                                if (IsChnaged)
                                {
                                    SelectedDevice.Module.PVSIMDeviceModel.PvSimUserdefinedGraphParamsCollection.Clear();
                                    for (int itr = 0; itr < dv.Length; itr++)
                                    {
                                        var voltage = Convert.ToDouble(dv[itr], System.Globalization.CultureInfo.InvariantCulture);
                                        var current = Convert.ToDouble(di[itr], System.Globalization.CultureInfo.InvariantCulture);
                                        var power = voltage * current;
                                        // PowerValue ends up holding the power of the last point.
                                        PowerValue = power.ToString();
                                        pvSimUDCongigGraphParams.Add(new PvSimUserdefinedGraphParams()
                                        {
                                            Voltage = voltage,
                                            Current = current,
                                            Power = power
                                        });
                                    }
                                }
                            });
                        }
                        else
                        {
                            // There are 41 block reads. Each one first sets the data index to i*25
                            // (0, 25, …, 1000) and then reads that block's voltages and currents,
                            // for example index 250 when i is 10. The points are appended in
                            // order, and how many points a block holds depends on the device's
                            // reply.
                            for (int i = 0; i < 41; i++)
                            {
                                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvsimCurveDataIndex, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + (i * 25).ToString());
                                Thread.Sleep(3);
                                string[] dv = ReadValue.ReadString(SelectedDevice, CommandNames.PvSimCurveVoltageData).Split(',');
                                Thread.Sleep(3);
                                string[] di = ReadValue.ReadString(SelectedDevice, CommandNames.PvSimCurveCurrentData).Split(',');
                                Thread.Sleep(3);
                                // di is indexed with dv's length, so a current list shorter than
                                // the voltage list throws.
                                for (int j = 0; j < dv.Length; j++)
                                {
                                    var voltage = Convert.ToDouble(dv[j], System.Globalization.CultureInfo.InvariantCulture);
                                    var current = Convert.ToDouble(di[j], System.Globalization.CultureInfo.InvariantCulture);

                                    var power = voltage * current;
                                    pvSimUDCongigGraphParams.Add(new PvSimUserdefinedGraphParams()
                                    {
                                        Voltage = voltage,
                                        Current = current,
                                        Power = power
                                    });
                                }
                            }
                        }
                        // The finished collection replaces the chart's collection on the UI
                        // thread.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            SelectedDevice.Module.PVSIMDeviceModel.PvSimUserdefinedGraphParamsCollection = pvSimUDCongigGraphParams;
                        });

                        var ss = SelectedDevice.Module.PVSIMDeviceModel.PvSimUserdefinedGraphParamsCollection;
                    }
                }

            }
            catch (Exception)
            {

                // The exception is rethrown with its stack trace, so callers such as
                // ReadUserdefinedSettings receive it.
                throw;
            }

        }

        /// <summary>
        /// Get Irradiance List
        /// </summary>
        private void getIrradianceDirectoryData()
        {
            try
            {
                // The list is cleared first so that a rescan replaces its entries rather than
                // adding to them.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    SelectedDevice.Module.PVSIMDeviceModel.AvailableIrradianceProfileList.Clear();
                });
                // The folder is created when missing, because Directory.GetFiles throws on a
                // missing directory.
                if (!Directory.Exists(IrradianceProfileDirectory))
                {
                    Directory.CreateDirectory(IrradianceProfileDirectory);
                }
                // Subfolders are searched too, but only bare file names are kept. The same name
                // found in two folders therefore appears twice, and loading always looks in the
                // top folder.
                string[] files = (from f in Directory.GetFiles(IrradianceProfileDirectory, "*.irtp", SearchOption.AllDirectories)
                                  select Path.GetFileName(f)).ToArray();
                if (files.Length > 0)
                {
                    for (int i = 0; i < files.Length; i++)
                    {
                        // The name is the text before the first dot. For example,
                        // "summer.day.irtp" is listed as "summer", so loading it looks for
                        // "summer.irtp".
                        string[] x = files[i].Split('.');
                        string filename = x[0];
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            // A file named just ".irtp" produces an empty name and is not listed.
                            if (!String.IsNullOrEmpty(filename))
                            {
                                SelectedDevice.Module.PVSIMDeviceModel.AvailableIrradianceProfileList.Add(filename.Trim());
                            }
                        });
                    }

                }
            }
            catch (Exception ex)
            {
                // An error is logged and not shown to the user; the list keeps whatever names were
                // added before the error.
                DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, ex.Message);
            }

        }

        /// <summary>
        /// Load Selected Irradiance List from File
        /// </summary>
        /// <param name="FileName"></param>
        private void loadSelectedProfile(String FileName)
        {
            try
            {
                if (!String.IsNullOrEmpty(FileName))
                {
                    // This overwrites the shared path field. OnConfirmationDialogResult later
                    // deletes and writes through that field.
                    path = Path.Combine(IrradianceProfileDirectory, FileName + ".irtp");
                    // This read happens before the chart is cleared. A missing or locked file
                    // therefore leaves the chart as it was and ends in the catch below.
                    string[] lines = File.ReadAllLines(path);
                    string[] word = { "" };
                    int i = 1;
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        SelectedDevice.Module.PVSIMDeviceModel.PvSimIrradianceGraphParamsCollection.Clear();
                    });


                    // ReadCollection is assigned only after every line parses. A parse error
                    // leaves the chart cleared, because the Clear above has already run.
                    ObservableCollectionEx<PvSimIrradianceGraphParams> ReadCollection = new ObservableCollectionEx<PvSimIrradianceGraphParams>();
                    foreach (string line in lines)
                    {
                        // Each line is "irradiance temperature", separated by one space. Time is
                        // the 1-based line number, so the third line gets Time 3. Two spaces in a
                        // row give an empty field, which fails to parse and shows "Invalid File
                        // Data".
                        word = line.Split(" ");
                        ReadCollection.Add(new PvSimIrradianceGraphParams()
                        {
                            Irradiance = Convert.ToDouble(word[0]),
                            Temperature = Convert.ToDouble(word[1]),
                            Time = i

                        });
                        i++;

                    }
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        SelectedDevice.Module.PVSIMDeviceModel.PvSimIrradianceGraphParamsCollection = ReadCollection;
                    });
                }
            }
            catch (Exception ex)
            {
                // The alert is chosen by matching the exception message text, ignoring case. A
                // file held by another process gets one alert, a number that fails to parse gets
                // "Invalid File Data", and anything else gets "File Read Error".
                if (ex.Message.ToLower().Contains("it is being used by another process".ToLower()))
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Telerik.Windows.Controls.RadWindow.Alert(new DialogParameters() { Content = "Cannot read file.!" + Environment.NewLine + "it is being used by another process", Owner = Application.Current.MainWindow });
                    });
                }
                else if (ex.Message.ToLower().Contains("Input string was not in a correct format".ToLower()))
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Telerik.Windows.Controls.RadWindow.Alert(new DialogParameters() { Content = "Invalid File Data", Owner = Application.Current.MainWindow });
                    });
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Telerik.Windows.Controls.RadWindow.Alert(new DialogParameters() { Content = "File Read Error", Owner = Application.Current.MainWindow });
                    });
                }
            }
        }

        /// <summary>
        /// Read Irradiance Settings
        /// </summary>
        private void ReadIrradianceSettings()
        {
            try
            {
                // The list is refreshed first so that the selection is made from the files present
                // now.
                getIrradianceDirectoryData();
                if (selectedIrradianceProfile != null)
                {
                    // Name changes next. With IsJustRead set, OnIrradianceProfileSelectionChanged
                    // does not load the profile a second time, because this method loads it below.
                    SelectedDevice.Module.PVSIMDeviceModel.SelectedIrradianceProfileType.IsJustRead = true;                  
                    // Picks the entry equal to the remembered name, ignoring case, so "sun" does
                    // not match "sunny"; no match gives null and loadSelectedProfile then does
                    // nothing.
                    SelectedDevice.Module.PVSIMDeviceModel.SelectedIrradianceProfileType.Name = SelectedDevice.Module.PVSIMDeviceModel.AvailableIrradianceProfileList.Where(x => x.ToLowerInvariant() == selectedIrradianceProfile.ToLowerInvariant()).FirstOrDefault();
                }
                else
                {
                    // With no remembered profile, the first listed name is chosen, or null when
                    // the folder has no profiles.
                    SelectedDevice.Module.PVSIMDeviceModel.SelectedIrradianceProfileType.IsJustRead = true;
                    SelectedDevice.Module.PVSIMDeviceModel.SelectedIrradianceProfileType.Name = SelectedDevice.Module.PVSIMDeviceModel.AvailableIrradianceProfileList.FirstOrDefault();
                }
                // A null name does nothing. A name with no matching file shows "File Read Error"
                // through loadSelectedProfile's catch.
                loadSelectedProfile(SelectedDevice.Module.PVSIMDeviceModel.SelectedIrradianceProfileType.Name);
            }
            catch (Exception)
            {
                // The exception is passed on unchanged to whoever called the settings read.
                throw;
            }
        }

        private void ReadIrradianceConfiguration()
        {

        }

        /// <summary>
        /// Lists the user-defined curve files, selects the remembered curve (or the first one) and
        /// loads its points.
        /// </summary>
        private void ReadUserdefinedSettings()
        {
            try
            {
                // The folder is created so that Directory.GetFiles below does not throw.
                if (!Directory.Exists(UDCurveDirectory))
                {
                    Directory.CreateDirectory(UDCurveDirectory);
                }
                // Only the top folder is searched, and the name drops just the last extension, so
                // "a.b.txt" is listed as "a.b".
                string[] files = (from f in Directory.GetFiles(UDCurveDirectory, "*.txt")
                                  select Path.GetFileNameWithoutExtension(f)).ToArray();
                // The list is rebuilt on the UI thread because it is bound to the view.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    SelectedDevice.Module.PVSIMDeviceModel.AvailableConfigUserdefinedCurveList.Clear();
                    foreach (string file in files)
                    {
                        SelectedDevice.Module.PVSIMDeviceModel.AvailableConfigUserdefinedCurveList.Add(file);
                    }
                });

                // IsJustRead is set before Name changes so the selection-changed handler skips a
                // second load; this method then loads the curve itself.
                SelectedDevice.Module.PVSIMDeviceModel.SelectedUserdefinedCurveType.IsJustRead = true;
                // The remembered curve is kept only if its file still exists. The match is exact
                // and case-sensitive, unlike the irradiance match.
                if (selectedUserdefinedeProfile != null && files.Contains(selectedUserdefinedeProfile))
                {
                    SelectedDevice.Module.PVSIMDeviceModel.SelectedUserdefinedCurveType.Name = selectedUserdefinedeProfile;
                }
                else
                {
                    // With no curve files this is null, and loadSelectedUDCurve then does nothing.
                    SelectedDevice.Module.PVSIMDeviceModel.SelectedUserdefinedCurveType.Name = files.FirstOrDefault();
                }
                loadSelectedUDCurve(SelectedDevice.Module.PVSIMDeviceModel.SelectedUserdefinedCurveType.Name);
            }
            catch (Exception ex)
            {
                // Errors, including any rethrown by loadSelectedUDCurve, are logged and not shown
                // to the user.
                DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, ex.Message);
            }
        }

        /// <summary>
        /// Reads the device's user-defined curve points. The chart is rebuilt only when the count
        /// or any value differs, as for the SNL curve.
        /// </summary>
        private void getUserdefinedCurveDataPoints()
        {
            // The whole read and comparison runs on the UI thread, so the device queries block
            // that thread until they answer.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // VoltageValue and CurrentValue are fields, so they keep the last reply after this
                // method returns.
                VoltageValue = ReadValue.ReadString(SelectedDevice, CommandNames.PvSimUserdefinedCurveVoltageData).Split(',');
                CurrentValue = ReadValue.ReadString(SelectedDevice, CommandNames.PvSimUserdefinedCurveCurrentData).Split(',');

                var curvepointupdate = false;
                // For example, a reply of "1.5,2" that matches two chart points with the same
                // voltages and currents leaves the chart untouched. A third value or any changed
                // number triggers a rebuild.
                if (VoltageValue.Length == SelectedDevice.Module.PVSIMDeviceModel.PvSimUserdefinedGraphParamsCollection.Count)
                {
                    for (int i = 0; i < SelectedDevice.Module.PVSIMDeviceModel.PvSimUserdefinedGraphParamsCollection.Count; i++)
                    {
                        var item = SelectedDevice.Module.PVSIMDeviceModel.PvSimUserdefinedGraphParamsCollection[i];
                        if (Convert.ToDouble(VoltageValue[i], System.Globalization.CultureInfo.InvariantCulture) != item.Voltage || Convert.ToDouble(CurrentValue[i], System.Globalization.CultureInfo.InvariantCulture) != item.Current)
                        {
                            curvepointupdate = true;
                        }
                    }
                }
                else
                {
                    curvepointupdate = true;
                }

                if (curvepointupdate)
                {
                    // The collection is refilled in place rather than replaced, so anything bound
                    // to this collection instance stays attached.
                    SelectedDevice.Module.PVSIMDeviceModel.PvSimUserdefinedGraphParamsCollection.Clear();
                    for (int i = 0; i < VoltageValue.Length; i++)
                    {
                        var voltage = Convert.ToDouble(VoltageValue[i], System.Globalization.CultureInfo.InvariantCulture);
                        // There is no try here. A current list shorter than the voltage list, or a
                        // value that does not parse, throws out of Dispatcher.Invoke to the
                        // caller.
                        var current = Convert.ToDouble(CurrentValue[i], System.Globalization.CultureInfo.InvariantCulture);
                        SelectedDevice.Module.PVSIMDeviceModel.PvSimUserdefinedGraphParamsCollection.Add(new PvSimUserdefinedGraphParams()
                        {
                            Voltage = voltage,
                            Current = current,
                            Power = voltage * current
                        });
                    }
                }
            });
        }

        /// <summary>
        /// Loads a user-defined curve file ("voltage,current" lines) chosen by the user and makes it
        /// the selected curve.
        /// </summary>
        private void getUDCurvePoints()
        {
            try
            {
                System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
                // UDCurveDirectory is combined with the working directory so the dialog opens in
                // the curve folder.
                openFileDialog.InitialDirectory = Path.Combine(System.Environment.CurrentDirectory, UDCurveDirectory);
                openFileDialog.Filter = "txt files (*.txt)|*.txt";
                // Cancelling the dialog does nothing.
                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    string curveName = Path.GetFileNameWithoutExtension(openFileDialog.FileName);
                    ObservableCollectionEx<PvSimUserdefinedGraphParams> ReadCollection = new ObservableCollectionEx<PvSimUserdefinedGraphParams>();
                    // The lines are parsed with the invariant culture. Any bad line jumps to the
                    // catch before the assignment below, so the chart keeps its old points.
                    foreach (string line in File.ReadAllLines(openFileDialog.FileName))
                    {
                        string[] word = line.Split(",");
                        double voltage = Convert.ToDouble(word[0], System.Globalization.CultureInfo.InvariantCulture);
                        double current = Convert.ToDouble(word[1], System.Globalization.CultureInfo.InvariantCulture);
                        ReadCollection.Add(new PvSimUserdefinedGraphParams()
                        {
                            Voltage = voltage,
                            Current = current,
                            Power = (voltage * current) / ReferenceIrradiance
                        });
                    }
                    // The chosen file is not copied into the curve folder. Only its name joins the
                    // list, so the points reach that folder only when they are saved.
                    SelectedDevice.Module.PVSIMDeviceModel.PvSimUserdefinedGraphParamsCollection = ReadCollection;

                    // The name is added only once, so loading a file whose name is already listed
                    // does not duplicate it.
                    if (!SelectedDevice.Module.PVSIMDeviceModel.AvailableConfigUserdefinedCurveList.Contains(curveName))
                    {
                        SelectedDevice.Module.PVSIMDeviceModel.AvailableConfigUserdefinedCurveList.Add(curveName);
                    }
                    // The remembered curve follows this file, so a later ReadUserdefinedSettings
                    // reselects it if a file of that name is in the curve folder.
                    selectedUserdefinedeProfile = curveName;
                    // IsJustRead is true only while Name changes, and it is cleared straight after
                    // so the flag does not carry over to the next selection.
                    SelectedDevice.Module.PVSIMDeviceModel.SelectedUserdefinedCurveType.IsJustRead = true;
                    SelectedDevice.Module.PVSIMDeviceModel.SelectedUserdefinedCurveType.Name = curveName;
                    SelectedDevice.Module.PVSIMDeviceModel.SelectedUserdefinedCurveType.IsJustRead = false;
                }
            }
            catch (Exception ex)
            {
                DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, ex.Message);
                // Any failure, including a parse error, is logged and reported to the user as
                // "Invalid File Data".
                Telerik.Windows.Controls.RadWindow.Alert(new DialogParameters() { Content = "Invalid File Data", Owner = Application.Current.MainWindow });
            }
        }

        /// <summary>
        /// Saves the selected user-defined curve to "&lt;name&gt;.txt" in the user-defined curve
        /// folder, one "voltage,current" line per point. An existing file is replaced only after
        /// the user confirms.
        /// </summary>
        private void OnSaveUDCurve()
        {
            if (SelectedDevice.Module.PVSIMDeviceModel.SelectedUserdefinedCurveType.Name != null)
            {
                if (!Directory.Exists(UDCurveDirectory))
                {
                    Directory.CreateDirectory(UDCurveDirectory);
                }
                // UDCpath is kept in a field because the confirmation handler writes to it after
                // the dialog closes.
                UDCpath = Path.Combine(UDCurveDirectory, SelectedDevice.Module.PVSIMDeviceModel.SelectedUserdefinedCurveType.Name + ".txt");
                // A new file is written at once, and an existing one only after the user says Yes.
                if (!File.Exists(UDCpath))
                {
                    WriteUDCurveDataToTextFile(UDCpath);
                }
                else
                {
                    DialogParameters dialog = new DialogParameters();
                    dialog.Content = "File already exists. Do you want to replace it.";
                    dialog.OkButtonContent = "Yes";
                    dialog.CancelButtonContent = "No";
                    // The write happens in OnConfirmationUDCurveDialogResult when the dialog
                    // closes, not here.
                    dialog.Closed += OnConfirmationUDCurveDialogResult;
                    dialog.Owner = Application.Current.MainWindow;
                    RadWindow.Confirm(dialog);
                }
            }
            else
            {
                RadWindow.Alert(new DialogParameters() { Content = "Add Curve Name to save", Owner = Application.Current.MainWindow });
            }
        }

        private void OnConfirmationUDCurveDialogResult(object sender, WindowClosedEventArgs e)
        {
            // DialogResult is a nullable bool. Only an explicit Yes writes; No, or closing the
            // window, leaves the file untouched.
            if (e.DialogResult == true)
            {
                WriteUDCurveDataToTextFile(UDCpath);
            }
        }

        /// <summary>
        /// Writes the user-defined curve points, replacing the file's content. The invariant
        /// culture keeps a '.' decimal separator, so the ',' between the values stays unambiguous.
        /// </summary>
        private void WriteUDCurveDataToTextFile(string FileName)
        {
            try
            {
                // The write runs on the UI thread because it enumerates the bound collection. For
                // example, a point of 12.5 V and 3.2 A is written as "12.5,3.2". Power is not
                // saved and is recomputed on load. An empty collection produces an empty file.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    File.WriteAllLines(FileName, SelectedDevice.Module.PVSIMDeviceModel.PvSimUserdefinedGraphParamsCollection.Select(x =>
                        x.Voltage.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + x.Current.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                });
            }
            catch (Exception ex)
            {
                // Write errors are only logged, so the user is not told that the save failed.
                DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, ex.Message);
            }
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Handles Irradiance Profile Selection changed
        /// </summary>
        public void OnIrradianceProfileSelectionChanged()
        {
            // A Name set by code with IsJustRead raised is skipped here, because that code loads
            // the profile itself or has just removed it.
            if (!SelectedDevice.Module.PVSIMDeviceModel.SelectedIrradianceProfileType.IsJustRead)
            {
                try
                {
                    if (SelectedDevice.Module.PVSIMDeviceModel.SelectedIrradianceProfileType.Name != null)
                    {
                        // The name is remembered before loading, so a later ReadIrradianceSettings
                        // reselects it even if this load fails.
                        selectedIrradianceProfile = SelectedDevice.Module.PVSIMDeviceModel.SelectedIrradianceProfileType.Name;
                        loadSelectedProfile(SelectedDevice.Module.PVSIMDeviceModel.SelectedIrradianceProfileType.Name);
                    }
                }
                catch (Exception ee)
                {
                    // The exception is dropped. loadSelectedProfile already shows its own alerts
                    // for read and parse errors.
                    var msg = ee.Message;
                }
            }
            // The flag is cleared on every call, so it suppresses exactly one selection change.
            SelectedDevice.Module.PVSIMDeviceModel.SelectedIrradianceProfileType.IsJustRead = false;
        }

        private void OnSaveIrradianceProfileCommand()
        {
        }

        /// <summary>
        /// Deletes Selected Irradiance profile
        /// </summary>
        private void OnDeleteSelectedIrradianceProfileCommand()
        {
            try
            {
                // With no selected profile nothing happens, and no alert is shown.
                if (SelectedDevice.Module.PVSIMDeviceModel.SelectedIrradianceProfileType.Name != null)
                {
                    // The prompt is built and shown on the UI thread at Send priority, the highest
                    // dispatcher priority.
                    Application.Current.Dispatcher.Invoke(() =>
                     {
                         DialogParameters dialog = new DialogParameters();
                         var ThisDialog = dialog;
                         ThisDialog.Content = "Do you really want to delete selected Irradiance";
                         ThisDialog.OkButtonContent = "Yes";
                         ThisDialog.CancelButtonContent = "No";
                         // The deletion itself happens in
                         // OnDeleteIrradianceConfirmationWindowClosed after the user answers.
                         ThisDialog.Closed += OnDeleteIrradianceConfirmationWindowClosed;
                         ThisDialog.Owner = Application.Current.MainWindow;
                         RadWindow.Confirm(ThisDialog);

                     }, DispatcherPriority.Send);
                }
            }
            catch (Exception ex)
            {
                DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, ex.Message);
            }



        }

        private void OnDeleteIrradianceConfirmationWindowClosed(object sender, WindowClosedEventArgs e)
        {
            try
            {
                // Only an explicit Yes deletes anything.
                if (e.DialogResult == true)
                {
                    // Set before changing Name so the selection change does not reload a profile;
                    // the profile's file and its list entry are removed here.
                    SelectedDevice.Module.PVSIMDeviceModel.SelectedIrradianceProfileType.IsJustRead = true;
                    // File.Delete does not throw when the file is already gone, so the list entry
                    // is still removed.
                    File.Delete(Path.Combine(IrradianceProfileDirectory, SelectedDevice.Module.PVSIMDeviceModel.SelectedIrradianceProfileType.Name + ".irtp"));
                    SelectedDevice.Module.PVSIMDeviceModel.AvailableIrradianceProfileList.Remove(SelectedDevice.Module.PVSIMDeviceModel.SelectedIrradianceProfileType.Name);

                    // When no profiles remain, Name keeps the deleted name and IsJustRead stays
                    // set. The chart is not cleared in either case.
                    if (SelectedDevice.Module.PVSIMDeviceModel.AvailableIrradianceProfileList.Count > 0)
                    {
                        SelectedDevice.Module.PVSIMDeviceModel.SelectedIrradianceProfileType.Name = SelectedDevice.Module.PVSIMDeviceModel.AvailableIrradianceProfileList.FirstOrDefault();
                    }
                }
            }
            catch (Exception ex)
            {
                DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, ex.Message);
            }

        }




        /// <summary>
        /// Adds the name typed in the create box as a new, empty user-defined curve and selects
        /// it; its points are entered in the grid and written by the save command.
        /// </summary>
        private void OnCreateNewUserCurveCommand()
        {
            // Text made only of spaces passes this check and becomes an empty name after the Trim
            // below.
            if (!string.IsNullOrEmpty(SelectedDevice.Module.PVSIMDeviceModel.NewCurveText))
            {
                string curveName = SelectedDevice.Module.PVSIMDeviceModel.NewCurveText.Trim();
                // An existing name is selected again rather than added twice. Its current points
                // are still replaced by the empty collection below.
                if (!SelectedDevice.Module.PVSIMDeviceModel.AvailableConfigUserdefinedCurveList.Contains(curveName))
                {
                    SelectedDevice.Module.PVSIMDeviceModel.AvailableConfigUserdefinedCurveList.Add(curveName);
                }
                selectedUserdefinedeProfile = curveName;
                // IsJustRead surrounds the Name change, in the same way as in getUDCurvePoints.
                SelectedDevice.Module.PVSIMDeviceModel.SelectedUserdefinedCurveType.IsJustRead = true;
                SelectedDevice.Module.PVSIMDeviceModel.SelectedUserdefinedCurveType.Name = curveName;
                SelectedDevice.Module.PVSIMDeviceModel.SelectedUserdefinedCurveType.IsJustRead = false;
                // The new curve starts with no points. Nothing reaches disk until a save command
                // writes it.
                SelectedDevice.Module.PVSIMDeviceModel.PvSimUserdefinedGraphParamsCollection = new ObservableCollectionEx<PvSimUserdefinedGraphParams>();
                // The input box is emptied so the same name is not submitted again by accident.
                SelectedDevice.Module.PVSIMDeviceModel.NewCurveText = string.Empty;
            }
            else
            {
                RadWindow.Alert(new DialogParameters() { Content = " Curve Name cannot be empty.", Owner = Application.Current.MainWindow });
            }
        }

        /// <summary>
        /// Transfers the selected user-defined curve to the device: the curve is written to its
        /// file, the TFTP server is started on the user-defined curve folder, and the device is
        /// told the file name to fetch. A demo device, which cannot fetch, is sent the points.
        /// </summary>
        private void OnSaveUserdefinedCurveCommand()
        {
            try
            {
                if (SelectedDevice.Module.PVSIMDeviceModel.SelectedUserdefinedCurveType.Name != null)
                {
                    if (!Directory.Exists(UDCurveDirectory))
                    {
                        Directory.CreateDirectory(UDCurveDirectory);
                    }
                    // newFileName is also sent to the device below. Trimming matters here, for
                    // example " Curve A " becomes "Curve A.txt".
                    newFileName = SelectedDevice.Module.PVSIMDeviceModel.SelectedUserdefinedCurveType.Name.Trim() + ".txt";
                    UDCpath = Path.Combine(UDCurveDirectory, newFileName);
                    // The file is always written first, even for a demo device, so the folder
                    // holds the points being sent.
                    WriteUDCurveDataToTextFile(UDCpath);
                    if (SelectedDevice.IsDemoDevice)
                    {
                        // The demo device receives the points themselves as comma-joined lists in
                        // the invariant culture, for example "1.5,2,3.25". Voltages are sent first
                        // and then currents.
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvSimUserdefinedCurveVoltageData, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + string.Join(",", SelectedDevice.Module.PVSIMDeviceModel.PvSimUserdefinedGraphParamsCollection.Select(x => x.Voltage.ToString(System.Globalization.CultureInfo.InvariantCulture))));
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvSimUserdefinedCurveCurrentData, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + string.Join(",", SelectedDevice.Module.PVSIMDeviceModel.PvSimUserdefinedGraphParamsCollection.Select(x => x.Current.ToString(System.Globalization.CultureInfo.InvariantCulture))));
                    }
                    else
                    {
                        // The TFTP server directory is set to the full path of the curve folder
                        // before the transfer is started, so the device can fetch the file from
                        // there.
                        DeviceCommunication.TFTP.TFTPTransfer.ServerDirectory = Path.GetFullPath(UDCurveDirectory);
                        // With no TFTP server the transfer is skipped, but the save command below
                        // is still sent.
                        SelectedDevice.TFTPServer?.TransferFileThroughTFTP();
                        // The file name is sent in double quotes, so a name with spaces stays one
                        // argument, for example "Curve A.txt".
                        SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvSimUserDefinedCurveSave, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + "\"" + newFileName + "\"");
                    }
                }
                else
                {
                    RadWindow.Alert(new DialogParameters() { Content = "Add Curve Name to save", Owner = Application.Current.MainWindow });
                }
            }
            catch (Exception ex)
            {
                // Errors in the write, the transfer or the commands are logged only.
                DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, ex.Message);
            }
        }

        /// <summary>
        /// Deletes the selected user-defined curve after confirmation.
        /// </summary>
        private void OnDeleteSelectedUserdefinedCurveCommand()
        {
            // With no selected curve nothing happens, and no alert is shown.
            if (SelectedDevice.Module.PVSIMDeviceModel.SelectedUserdefinedCurveType.Name != null)
            {
                DialogParameters dialog = new DialogParameters();
                dialog.Content = "Do you really want to delete selected curve";
                dialog.OkButtonContent = "Yes";
                dialog.CancelButtonContent = "No";
                dialog.Closed += OnDeleteUserdefinedCurveConfirmationWindowClosed;
                dialog.Owner = Application.Current.MainWindow;
                RadWindow.Confirm(dialog);
            }
        }

        private void OnDeleteUserdefinedCurveConfirmationWindowClosed(object sender, WindowClosedEventArgs e)
        {
            try
            {
                // Only an explicit Yes deletes the curve.
                if (e.DialogResult == true)
                {
                    // The curve's file and its list entry are removed, and the first remaining
                    // curve is loaded in its place.
                    File.Delete(Path.Combine(UDCurveDirectory, SelectedDevice.Module.PVSIMDeviceModel.SelectedUserdefinedCurveType.Name + ".txt"));
                    // The flag is set before Name changes below, and it is cleared again straight
                    // after.
                    SelectedDevice.Module.PVSIMDeviceModel.SelectedUserdefinedCurveType.IsJustRead = true;
                    SelectedDevice.Module.PVSIMDeviceModel.AvailableConfigUserdefinedCurveList.Remove(SelectedDevice.Module.PVSIMDeviceModel.SelectedUserdefinedCurveType.Name);
                    // The first remaining curve is selected, or null when the list is now empty.
                    SelectedDevice.Module.PVSIMDeviceModel.SelectedUserdefinedCurveType.Name = SelectedDevice.Module.PVSIMDeviceModel.AvailableConfigUserdefinedCurveList.FirstOrDefault();
                    SelectedDevice.Module.PVSIMDeviceModel.SelectedUserdefinedCurveType.IsJustRead = false;
                    // The remembered curve follows the new selection, so a later
                    // ReadUserdefinedSettings picks the same curve.
                    selectedUserdefinedeProfile = SelectedDevice.Module.PVSIMDeviceModel.SelectedUserdefinedCurveType.Name;
                    SelectedDevice.Module.PVSIMDeviceModel.PvSimUserdefinedGraphParamsCollection.Clear();
                    // A null name leaves the chart empty. A listed name with no file, such as a
                    // curve created but never saved, takes loadSelectedUDCurve's device-read
                    // branch.
                    loadSelectedUDCurve(selectedUserdefinedeProfile);
                }
            }
            catch (Exception ex)
            {
                DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, ex.Message);
            }
        }

        private void getIrradianceDataPoints()
        {
        }



        /// <summary>
        /// Saves Profile to list to a file
        /// </summary>
        private void OnSaveListToFileCommand()
        {
            // Nothing is saved, and no alert is shown, when there is no points collection.
            if (SelectedDevice.Module.PVSIMDeviceModel.PvSimIrradianceGraphParamsCollection != null)
            {
                if (SelectedDevice.Module.PVSIMDeviceModel.SelectedIrradianceProfileType.Name != null)
                {
                    if (!Directory.Exists(IrradianceProfileDirectory))
                    {
                        Directory.CreateDirectory(IrradianceProfileDirectory);
                    }
                    // This sets the shared path field, which OnConfirmationDialogResult uses after
                    // the dialog closes.
                    path = Path.Combine(IrradianceProfileDirectory, SelectedDevice.Module.PVSIMDeviceModel.SelectedIrradianceProfileType.Name + ".irtp");
                    if (!File.Exists(path))
                    {
                        // Append mode on a file that does not exist yet simply creates it.
                        WriteDataToTextFile(path, true);
                    }
                    else
                    {
                        string ContentMessage = "File already exists. Do you want to replace it.";
                        DialogParameters dialog = new DialogParameters();
                        var ThisDialog = dialog;
                        ThisDialog.Content = ContentMessage;
                        ThisDialog.OkButtonContent = "Yes";
                        ThisDialog.CancelButtonContent = "No";
                        // The replace happens in OnConfirmationDialogResult only if the user
                        // answers Yes.
                        ThisDialog.Closed += OnConfirmationDialogResult;
                        ThisDialog.Owner = Application.Current.MainWindow;
                        RadWindow.Confirm(ThisDialog);
                    }
                }
                else
                {
                    RadWindow.Alert(new DialogParameters() { Content = "Add Profile Name to save", Owner = Application.Current.MainWindow });

                }
            }

        }

        private void OnConfirmationDialogResult(object sender, WindowClosedEventArgs e)
        {
            if (e.DialogResult == true)
            {
                // The old file is deleted first because WriteDataToTextFile is called with append
                // true. Without the delete, the new lines would follow the old ones.
                File.Delete(path);
                WriteDataToTextFile(path, true);
            }
            else
            {
                return;
            }
        }


        /// <summary>
        /// Write List 
        /// </summary>
        public void WriteDataToTextFile(string FileName, bool bAppend)
        {
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // When bAppend is true, lines are added after any existing content; when it is
                    // false, the file is overwritten.
                    StreamWriter streamWriter = new StreamWriter(FileName, bAppend);
                    StringBuilder Builder = new StringBuilder();
                    foreach (var currentListItem in SelectedDevice.Module.PVSIMDeviceModel.PvSimIrradianceGraphParamsCollection)
                    {
                        // Each line is "irradiance temperature", for example 800 and 25 give "800
                        // 25". The numbers are formatted in the current culture. Time is not
                        // written, and a reload numbers the lines from 1 again.
                        Builder.Append(currentListItem.Irradiance);
                        Builder.Append(" ");
                        Builder.Append(currentListItem.Temperature);
                        streamWriter.WriteLine(Builder.ToString());
                        Builder.Clear();
                    }
                    streamWriter.Close();
                });
            }
            catch (Exception ex)
            {
                // Exceptions thrown inside Dispatcher.Invoke come back to this catch and are only
                // logged.
                DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, ex.Message);
            };

        }



        /// <summary>
        /// Load Profile frommfile
        /// </summary>
        private void OnLoadLIstFromFileCommand()
        {
            try
            {
                string filenane = "";
                System.Windows.Forms.OpenFileDialog openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
                // The dialog opens in the profile folder under the working directory, which is a
                // fixed relative path rather than IrradianceProfileDirectory.
                openFileDialog1.InitialDirectory = System.Environment.CurrentDirectory + "\\Resources\\PvSim\\Profiles";
                openFileDialog1.Filter = "txt files (*.irtp)|*.irtp";
                // The dialog result is not checked. After a cancel, FileName is empty and the test
                // below skips loading.
                openFileDialog1.ShowDialog();
                if (!String.IsNullOrEmpty(openFileDialog1.FileName))
                {
                    string filePath = openFileDialog1.FileName;
                    filenane = Path.GetFileNameWithoutExtension(filePath);
                    // The file is read before the chart is cleared, so a locked or unreadable file
                    // leaves the chart intact. A parse error after the Clear leaves it empty.
                    string[] lines = File.ReadAllLines(filePath);
                    string[] word = { "" };
                    int i = 1;
                    SelectedDevice.Module.PVSIMDeviceModel.PvSimIrradianceGraphParamsCollection.Clear();

                    ObservableCollectionEx<PvSimIrradianceGraphParams> ReadCollection = new ObservableCollectionEx<PvSimIrradianceGraphParams>();
                    foreach (string line in lines)
                    {
                        // The line format and Time numbering match those in loadSelectedProfile.
                        word = line.Split(" ");
                        ReadCollection.Add(new PvSimIrradianceGraphParams()
                        {
                            Irradiance = Convert.ToDouble(word[0]),
                            Temperature = Convert.ToDouble(word[1]),
                            Time = i

                        });
                        i++;

                    }
                    // The file is neither copied into the profile folder nor added to
                    // AvailableIrradianceProfileList. Only the selected Name shows it.
                    SelectedDevice.Module.PVSIMDeviceModel.PvSimIrradianceGraphParamsCollection = ReadCollection;
                    // IsJustRead makes OnIrradianceProfileSelectionChanged skip reloading by this
                    // name from the profile folder, which would replace the points just read.
                    SelectedDevice.Module.PVSIMDeviceModel.SelectedIrradianceProfileType.IsJustRead = true;
                    SelectedDevice.Module.PVSIMDeviceModel.SelectedIrradianceProfileType.Name = filenane;
                    SelectedDevice.Module.PVSIMDeviceModel.SelectedIrradianceProfileType.IsJustRead = false;
                }
            }
            catch (Exception ex)
            {
                // The alerts are chosen by exception message text, as in loadSelectedProfile, but
                // they are shown without going through the dispatcher.
                if (ex.Message.ToLower().Contains("it is being used by another process".ToLower()))
                {
                    Telerik.Windows.Controls.RadWindow.Alert(new DialogParameters() { Content = "Cannot read file.!" + Environment.NewLine + "it is being used by another process", Owner = Application.Current.MainWindow });
                }
                else if (ex.Message.ToLower().Contains("Input string was not in a correct format".ToLower()))
                {
                    Telerik.Windows.Controls.RadWindow.Alert(new DialogParameters() { Content = "Invalid File Data", Owner = Application.Current.MainWindow });
                }
                else
                {
                    Telerik.Windows.Controls.RadWindow.Alert(new DialogParameters() { Content = "File Read Error", Owner = Application.Current.MainWindow });
                }
            }
        }
        #endregion
        #region Dialog Register
        /// <summary>
        /// A non-null value means the create-profile window is open. CreateIrradianceDialog_Closed
        /// resets it to null.
        /// </summary>
        private CreateIrradianceProfileWindow CreateIrradianceDialog { get; set; }
        #endregion

        #region Events Register
        private void OnCreateIrradianceProfileCommand()
        {
            // While a window is open, further create commands are ignored.
            if (CreateIrradianceDialog == null)
            {
                CreateIrradianceDialog = new CreateIrradianceProfileWindow(SelectedDevice);
                // The Closed handler is attached before the window is shown, so the reference is
                // always cleared when it closes.
                CreateIrradianceDialog.Closed += CreateIrradianceDialog_Closed;

                try
                {
                    // Exceptions thrown while the window is shown are logged and not reported to
                    // the user.
                    CreateIrradianceDialog.ShowDialog();
                }
                catch (Exception ex)
                {
                    DeviceCommunication.Logging.Logger.Log(DeviceCommunication.Logging.Logger.LogSeverity.Error, ex.Message);
                }


            }
        }

        private void CreateIrradianceDialog_Closed(object sender, EventArgs e)
        {
            // Clearing the reference lets the next create command open a fresh window.
            CreateIrradianceDialog = null;
        }
        #endregion

    }
}
