/*
 * Loads, edits and saves battery-test charge and discharge profiles and builds the test-sequence
 * table for the selected device. Profile CSV files live under BatTestDirectory, in a folder named
 * by the device serial number with Charge and Discharge subfolders, and each row is
 * "current,voltage". Catalogs, profile points and sequence points come from the device through
 * ReadValue.ReadString and are copied into the collections on BatteryTestDeviceModel. The
 * selection handlers write a select command, read the name back, and reload data only when the
 * device reports the requested name. Each handler uses an IsJustRead flag on its selected object
 * to skip nested calls.
 */
using DCRegen.Models;
using DCRegen.Utility;
using DeviceCommunication.Logging;
using SimpleTCP;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Telerik.Windows.Controls;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Forms;
using System.Text;
using System.Windows.Controls;
using Telerik.Windows.Controls.ChartView;
using CommunityToolkit.Mvvm.ComponentModel;
using Telerik.Windows.Diagrams.Core;
using DCRegen.Controls;
using Application = System.Windows.Application;

namespace DCRegen.ViewModel
{
    public partial class BatTestSequenceViewModel : ViewModelBase
    {


        /// <summary>
        /// Imports a profile CSV chosen by the user into the charge or discharge graph collection,
        /// depending on the current sequence test mode. Any other mode name only creates the
        /// serial-number folder. The inner catch turns read and parse failures into alert dialogs,
        /// while the outer catch only logs, for example when SelectedDevice or its mode is null.
        /// </summary>
        private void OnFileOpenCommand()
        {
            try
            {
                // Both the open and save commands rebuild this folder path each time, so a change
                // of SelectedDevice takes effect on the next call.
                ProfileSavePath = Path.Combine(BatTestDirectory, SelectedDevice.DeviceInfo.SerialNo);

                if (!Directory.Exists(ProfileSavePath))
                {
                    Directory.CreateDirectory(ProfileSavePath);
                }

                try
                {
                    // The mode name is lower-cased on both sides, so "CHARGE" and "charge" both
                    // choose this branch.
                    if (SelectedDevice.Module.BatteryTestDeviceModel.SequenceBatteryTestMode.Name.ToString().ToLowerInvariant() ==
                   "Charge".ToLowerInvariant())
                    {
                        ProfileChargePath = Path.Combine(ProfileSavePath,"Charge");

                        if (!Directory.Exists(ProfileChargePath))
                        {
                            Directory.CreateDirectory(ProfileChargePath);
                        }

                        OpenFileDialog openFileDialog1 = new OpenFileDialog();
                        openFileDialog1.Filter = "Text Files (.csv)|*.csv|All Files (*.*)|*.*";
                        // Path.Combine returns ProfileChargePath unchanged when it is already
                        // absolute; a relative BatTestDirectory is resolved against the process
                        // working directory here.
                        string chargeProfilePath = Path.Combine(Environment.CurrentDirectory, ProfileChargePath);

                        if (!Directory.Exists(chargeProfilePath))
                        {
                            Directory.CreateDirectory(chargeProfilePath);
                        }

                        openFileDialog1.InitialDirectory = chargeProfilePath;
                        // The dialog result is not checked; a cancelled dialog leaves FileName
                        // empty, and the check below treats that as "nothing chosen".
                        openFileDialog1.ShowDialog();

                        if (!string.IsNullOrEmpty(openFileDialog1.FileName))
                        {
                            string[] lines = File.ReadAllLines(openFileDialog1.FileName);
                            string[] arrYInput = { };

                            // A profile holds at most 10 rows, so an 11-line file is refused with
                            // an alert and the current points stay as they are. An empty file
                            // passes this check and yields an empty profile.
                            if (lines.Count() <= 10)
                            {
                                // The bound collection is cleared before any line is parsed, so if
                                // a later line fails to parse the graph is left empty and the new
                                // collection is never assigned.
                                SelectedDevice.Module.BatteryTestDeviceModel.ChargeGraphParamsCollection.Clear();
                                var chargeProfileGraphParams = new ObservableCollectionEx<ChargePRofileGraphParams>();

                                foreach (var line in lines)
                                {
                                    // The first column is the current and the second is the
                                    // voltage, for example "1.5,4.2" gives current 1.5 and voltage
                                    // 4.2. A line without a comma, such as a blank line, makes
                                    // index 1 throw, which reaches the generic "File Read Error"
                                    // alert.
                                    arrYInput = line.Split(",");

                                    // The values are parsed with the invariant culture, so a
                                    // decimal comma such as "1,5" splits into two fields instead
                                    // of being read as one number.
                                    chargeProfileGraphParams.Add(new ChargePRofileGraphParams()
                                    {
                                        ProfileBattteryVoltage = Convert.ToDouble(arrYInput[1], CultureInfo.InvariantCulture),
                                        ProfileChargeCurrent = Convert.ToDouble(arrYInput[0], CultureInfo.InvariantCulture)
                                    });
                                }

                                // Assigning a new collection, rather than filling the cleared one,
                                // hands the view a new object; rows are only shown once every line
                                // has parsed.
                                SelectedDevice.Module.BatteryTestDeviceModel.ChargeGraphParamsCollection = chargeProfileGraphParams;
                            }
                            else
                            {
                                // This is the over-limit message shown when the file has more than
                                // 10 lines; no data is changed.
                                string strErrMsg = "Cannot Read the file .!" + System.Environment.NewLine + "File read data exceed the Profile limit.! ";
                                RadWindow.Alert(new DialogParameters
                                {
                                    Content = strErrMsg,
                                    Owner = Application.Current.MainWindow
                                });
                            }
                        }
                        else
                        {
                            // Cancelling the dialog returns without touching the collections.
                            return;
                        }
                    }
                    else if (SelectedDevice.Module.BatteryTestDeviceModel.SequenceBatteryTestMode.Name.ToString().ToLowerInvariant() ==
                          "discharge".ToLowerInvariant())
                    {
                       // The discharge branch mirrors the charge branch, using the Discharge
                       // folder and the discharge collection.
                       ProfileDischargePath  = Path.Combine(ProfileSavePath,"Discharge");

                        if (!Directory.Exists(ProfileDischargePath))
                        {
                            Directory.CreateDirectory(ProfileDischargePath);
                        }
                        OpenFileDialog openFileDialog1 = new OpenFileDialog();
                        openFileDialog1.Filter = "Text Files (.csv)|*.csv|All Files (*.*)|*.*";
                        string dischargeProfilePath = Path.Combine(Environment.CurrentDirectory, ProfileDischargePath);

                        if (!Directory.Exists(dischargeProfilePath))
                        {
                            Directory.CreateDirectory(dischargeProfilePath);
                        }

                        openFileDialog1.InitialDirectory = dischargeProfilePath;
                        openFileDialog1.ShowDialog();

                        if (!string.IsNullOrEmpty(openFileDialog1.FileName))
                        {
                            string[] lines = File.ReadAllLines(openFileDialog1.FileName);
                            string[] arrYInput = { };

                            // The discharge profile uses the same limit of 10 rows as the charge
                            // profile.
                            if (lines.Count() <= 10)
                            {
                                SelectedDevice.Module.BatteryTestDeviceModel.DischargeGraphParamsCollection.Clear();
                                var dischargeProfileGraphParams = new ObservableCollectionEx<DischargePRofileGraphParams>();

                                foreach (var line in lines)
                                {
                                    arrYInput = line.Split(",");

                                    dischargeProfileGraphParams.Add(new DischargePRofileGraphParams()
                                    {
                                        ProfileBattteryVoltage = Convert.ToDouble(arrYInput[1], CultureInfo.InvariantCulture),
                                        ProfileDischargeCurrent = Convert.ToDouble(arrYInput[0], CultureInfo.InvariantCulture)
                                    });
                                }

                                SelectedDevice.Module.BatteryTestDeviceModel.DischargeGraphParamsCollection = dischargeProfileGraphParams;
                            }
                            else
                            {
                                string strErrMsg = "Cannot Read the file .!" + System.Environment.NewLine + "File read data exceed the Profile limit.! ";
                                RadWindow.Alert(new DialogParameters
                                {
                                    Content = strErrMsg,
                                    Owner = Application.Current.MainWindow
                                });
                            }
                        }
                        else
                        {
                            return;
                        }
                    }
                }
                catch (Exception Ex)
                {
                    // The exception kind is chosen by matching the message text
                    // case-insensitively, for example the text .NET uses for a file locked by
                    // another process. If that text differs, the error falls through to the
                    // generic alert.
                    if (Ex.Message.ToLower().Contains("it is being used by another process".ToLower()))
                    {
                        RadWindow.Alert(new DialogParameters
                        {
                            Content = "Cannot read file.!" + Environment.NewLine + "it is being used by another process",
                            Owner = Application.Current.MainWindow
                        });
                    }
                    else if (Ex.Message.ToLower().Contains("Input string was not in a correct format".ToLower()))
                    {
                        RadWindow.Alert(new DialogParameters
                        {
                            Content = "Invalid File Data",
                            Owner = Application.Current.MainWindow
                        });
                    }
                    else
                    {
                        // Every other failure, including a row with too few columns, shows this
                        // generic alert.
                        RadWindow.Alert(new DialogParameters
                        {
                            Content = "File Read Error",
                            Owner = Application.Current.MainWindow
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Only failures outside the dialog handling reach this catch, and they are logged
                // without an alert.
                Logger.Log(Logger.LogSeverity.Error, ex.Message);
            }
        }

        /// <summary>
        /// Saves the points of the current charge or discharge profile to "&lt;profile
        /// name&gt;.csv" in the matching subfolder. For serial "SN1" and profile "P1" in charge
        /// mode, the file is BatTestDirectory/SN1/Charge/P1.csv. An existing file is replaced, and
        /// errors are only logged.
        /// </summary>
        private void OnFileSaveCommand()
        {
            try
            {
                ProfileSavePath = Path.Combine(BatTestDirectory, SelectedDevice.DeviceInfo.SerialNo);

                if (!Directory.Exists(ProfileSavePath))
                {
                    Directory.CreateDirectory(ProfileSavePath);
                }

                // Mode names other than charge and discharge write nothing.
                if (SelectedDevice.Module.BatteryTestDeviceModel.SequenceBatteryTestMode.Name.ToString().ToLowerInvariant() ==
                    "Charge".ToLowerInvariant())
                {
                    ProfileChargePath = Path.Combine(ProfileSavePath,"Charge");

                    if (!Directory.Exists(ProfileChargePath))
                    {
                        Directory.CreateDirectory(ProfileChargePath);
                    }

                    // The file name comes from SelectedChargeProfile.Name, the name the device
                    // last reported, not from the file that was last opened.
                    string completePath = Path.Combine(ProfileChargePath, SelectedDevice.Module.BatteryTestDeviceModel.SelectedChargeProfile.Name + ".csv");

                    if (!File.Exists(completePath))
                    {
                        WriteChargeProfileDataToTextFileNew(completePath, true);
                    }
                    else
                    {
                        // The writers open the file in append mode, so deleting the file first is
                        // what keeps old rows from staying above the new ones.
                        File.Delete(completePath);
                        WriteChargeProfileDataToTextFileNew(completePath, true);
                    }
                }
                else if (SelectedDevice.Module.BatteryTestDeviceModel.SequenceBatteryTestMode.Name.ToString().ToLowerInvariant() ==
                           "discharge".ToLowerInvariant())
                {
                    ProfileDischargePath = Path.Combine(ProfileSavePath, "Discharge");

                    if (!Directory.Exists(ProfileDischargePath))
                    {
                        Directory.CreateDirectory(ProfileDischargePath);
                    }

                    string completePath = Path.Combine(ProfileDischargePath, SelectedDevice.Module.BatteryTestDeviceModel.SelectedDischargeProfile.Name + ".csv");

                    if (!File.Exists(completePath))
                    {
                        WriteDischargeProfileDataToTextFileNew(completePath, true);
                    }
                    else
                    {
                        File.Delete(completePath);
                        WriteDischargeProfileDataToTextFileNew(completePath, true);
                    }
                }
            }
            catch (Exception Ex)
            {
                Logger.Log(Logger.LogSeverity.Error, Ex.Message);
            }
        }

        /// <summary>
        /// Writes each charge point as "current,voltage" with invariant formatting, one row per
        /// line, so OnFileOpenCommand can read the file back unchanged. For example, 1.5 A and 4.2
        /// V give the line "1.5,4.2". With bAppend true, the rows are added after any existing
        /// content.
        /// </summary>
        public void WriteChargeProfileDataToTextFileNew(string FileName, bool bAppend)
        {
            try
            {
                // Dispatcher.Invoke runs the write on the UI thread and blocks the caller until it
                // ends, so the collection is not read while the UI is changing it.
                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    // The writer is closed only after the loop, so the file is released once every
                    // row has been written.
                    StreamWriter recordLogStream = new StreamWriter(FileName, bAppend);
                    StringBuilder recordLogStr = new StringBuilder();

                    // An empty collection produces an empty file.
                    foreach (ChargePRofileGraphParams row in SelectedDevice.Module.BatteryTestDeviceModel.ChargeGraphParamsCollection)
                    {
                        recordLogStr.Append(row.ProfileChargeCurrent.ToString(CultureInfo.InvariantCulture));
                        recordLogStr.Append(",");
                        recordLogStr.Append(row.ProfileBattteryVoltage.ToString(CultureInfo.InvariantCulture));
                        // The same StringBuilder is reused and cleared after each row, so each
                        // line holds exactly one point.
                        recordLogStream.WriteLine(recordLogStr.ToString());
                        recordLogStr.Clear();
                    }
                    recordLogStream.Close();
                }
                ));
            }
            catch(Exception ex)
            {
                // Write failures are logged at Debug severity and are not shown to the user, so
                // OnFileSaveCommand reports success either way.
                Logger.Log(Logger.LogSeverity.Debug, ex.Message);
            }
        }

        /// <summary>
        /// This is the discharge counterpart of WriteChargeProfileDataToTextFileNew: it writes the
        /// discharge current and voltage in the same "current,voltage" layout.
        /// </summary>
        public void WriteDischargeProfileDataToTextFileNew(string FileName, bool bAppend)
        {
            try
            {
                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    StreamWriter recordLogStream = new StreamWriter(FileName, bAppend);
                    StringBuilder recordLogStr = new StringBuilder();

                    foreach (DischargePRofileGraphParams row in SelectedDevice.Module.BatteryTestDeviceModel.DischargeGraphParamsCollection)
                    {
                        recordLogStr.Append(row.ProfileDischargeCurrent.ToString(CultureInfo.InvariantCulture));
                        recordLogStr.Append(",");
                        recordLogStr.Append(row.ProfileBattteryVoltage.ToString(CultureInfo.InvariantCulture));
                        recordLogStream.WriteLine(recordLogStr.ToString());
                        recordLogStr.Clear();
                    }
                    recordLogStream.Close();
                }
                ));
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Debug, ex.Message);
            }
        }

        /// <summary>
        /// Refreshes the view from the device. It rebuilds the combined profile list from the
        /// charge and discharge catalogs, reads the selected sequence and its steps, and then
        /// rebuilds the sequence table. Each row's profile type is looked up by name in the
        /// combined list. Nothing here catches exceptions, so a failed device read or a short link
        /// or loop array propagates to the caller.
        /// </summary>
        private void view_Loaded()
        {
            if (ChargeProfileCatalog != null)
            {
                ChargeProfileCatalog.Clear();
            }

            if (DischargeProfileCatalog != null)
            {
                DischargeProfileCatalog.Clear();
            }

            // ProfileCollection is emptied before the refill, so repeated loads do not duplicate
            // entries.
            SelectedDevice.Module.BatteryTestDeviceModel.ProfileCollection.Clear();

            // Charge names are added before discharge names. A name found in both catalogs
            // therefore resolves to "Charge" in the lookup below, because the first match wins.
            ChargeProfileCatalog = GetCatalogList_FromDevice(CommandNames.BatteryChargeProfCatalog);

            ChargeProfileCatalog.ForEach(x =>
            {
                SelectedDevice.Module.BatteryTestDeviceModel.ProfileCollection.Add(new ProfileList() { ProfileName = x, ProfileType = "Charge" });
            });

            DischargeProfileCatalog = GetCatalogList_FromDevice(CommandNames.BatteryDischarProfCatalog);

            DischargeProfileCatalog.ForEach(x =>
            {
                SelectedDevice.Module.BatteryTestDeviceModel.ProfileCollection.Add(new ProfileList() { ProfileName = x, ProfileType = "Discharge" });
            });

            // The device's current sequence name is stored both on the model and in
            // testSequenceSelected.
            SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.Name = ReadValue.ReadString(SelectedDevice, CommandNames.BatTestSeqSelect);
            testSequenceSelected = SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.Name;

            SequenceCatalog = GetCatalogList_FromDevice(CommandNames.BatTestSeqCatalog);

            // TestSeqPoints must be filled before the table loop below runs; if the device returns
            // an empty response, the previous steps are kept.
            LoadSequenceDataPoints();

            // The table is replaced with a new collection, so old rows disappear even when no
            // steps are added.
            SelectedDevice.Module.BatteryTestDeviceModel.TestSequenceTableParams = new ObservableCollectionEx<TestSequenceTableParams>();

            // TestLinkPoints and TestLoopPoints are indexed with the same i, so each must hold at
            // least as many entries as TestSeqPoints or the indexing throws.
            for (int i = 0; i < TestSeqPoints.Length; i++)
            {
                if (SelectedDevice.Module.BatteryTestDeviceModel.ProfileCollection != null)
                {
                    string profileType = string.Empty;
                    // The lookup compares names case-insensitively and stops at the first match; a
                    // step naming no known profile gets an empty profile type.
                    foreach (var item in SelectedDevice.Module.BatteryTestDeviceModel.ProfileCollection)
                    {
                        if (item.ProfileName.ToString().ToLower() == TestSeqPoints[i].ToString().ToLower())
                        {
                            profileType = item.ProfileType;
                            break;
                        }
                    }

                    SelectedDevice.Module.BatteryTestDeviceModel.TestSequenceTableParams.Add(new TestSequenceTableParams()
                    {
                        TestProfileType = profileType,
                        TestSequence = TestSeqPoints[i],
                        TestLink = TestLinkPoints[i],
                        TestLoop = TestLoopPoints[i]
                    });
                }
            }
        }

        /// <summary>
        /// Queries the device with the given command and splits the reply on commas into a list.
        /// Quotes are trimmed only from the two ends of the whole reply, so a reply of "\"A,B\""
        /// gives A and B. Spaces around the items are kept. An empty or null reply gives an empty
        /// list, so the result is never null.
        /// </summary>
        public List<string> GetCatalogList_FromDevice(CommandNames command)
        {
            string response = string.Empty;

            response = ReadValue.ReadString(SelectedDevice, command);

            if (!string.IsNullOrEmpty(response))
            {
                string[] items = response.Trim('"').Split(',');
                List<string> itemsList = new List<string>();
                itemsList.AddRange(items);
                return itemsList;
            }
            else
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// Fills TestSeqPoints with the step names the device reports and fills TestCount with
        /// their positions 0 to n-1. For the reply "\"P1\",\"P2\"", TestSeqPoints becomes P1 and P2
        /// and TestCount becomes 0 and 1. An empty reply leaves both arrays unchanged.
        /// </summary>
        public void LoadSequenceDataPoints()
        {
            string response = string.Empty;

            response = ReadValue.ReadString(SelectedDevice, CommandNames.BatTestSequencePoints);

            if (!string.IsNullOrEmpty(response))
            {
                // Both arrays are sized from the item count of the same reply, so their lengths
                // always match.
                TestSeqPoints = new string[response.Split(',').Length];
                TestCount = new int[response.Split(',').Length];

                string[] responseData = response.Split(',');
                for (int i = 0; i < response.Split(',').Length; i++)
                {
                    // Unlike GetCatalogList_FromDevice, the quotes are trimmed from each item on
                    // its own.
                    responseData[i] = responseData[i].Trim('"');
                    TestSeqPoints[i] = responseData[i];
                    TestCount[i] = i;
                }
            }
        }

        /// <summary>
        /// Reads the charge current and stop-voltage lists from the device and then rebuilds
        /// ChargeGraphParamsCollection by pairing them by index on the UI thread. When a reply is
        /// empty, the array from the previous call is kept, so the two lists can come from
        /// different reads.
        /// </summary>
        public void LoadChargeProfileDataPoints()
        {
            string response = string.Empty;

            response = ReadValue.ReadString(SelectedDevice, CommandNames.BattTestProfileChargeCurrPoints);

            if (!string.IsNullOrEmpty(response))
            {
                ChargeCurrentPoints = new double[response.Split(',').Length];

                string[] responseData = response.Split(',');

                // For example, the reply "1.5,2" gives ChargeCurrentPoints of 1.5 and 2.0.
                for (int i = 0; i < response.Split(',').Length; i++)
                {
                    responseData[i] = responseData[i].Trim('"');
                    // double.Parse uses the invariant culture. A non-numeric item throws out of this
                    // method.
                    ChargeCurrentPoints[i] = double.Parse(responseData[i], CultureInfo.InvariantCulture);
                }
            }

            response = ReadValue.ReadString(SelectedDevice, CommandNames.BattTestProfileChargeStopVoltPoints);

            // The voltage list is parsed the same way as the current list. The loop below runs
            // once for each current point, so this array needs at least that many entries.
            if (!string.IsNullOrEmpty(response))
            {
                ChargeVoltagePoints = new double[response.Split(',').Length];

                string[] responseData = response.Split(',');

                for (int i = 0; i < response.Split(',').Length; i++)
                {
                    responseData[i] = responseData[i].Trim('"');
                    ChargeVoltagePoints[i] = double.Parse(responseData[i], CultureInfo.InvariantCulture);
                }
            }

            // The collection is bound to the view, so clearing and refilling it is done on the UI
            // thread and the caller waits until that finishes.
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                SelectedDevice.Module.BatteryTestDeviceModel.ChargeGraphParamsCollection.Clear();

                // With 3 currents and 3 voltages the collection ends with 3 rows: (I0,V0), (I1,V1)
                // and (I2,V2).
                for (int i = 0; i < ChargeCurrentPoints.Length; i++)
                {
                    SelectedDevice.Module.BatteryTestDeviceModel.ChargeGraphParamsCollection.Add(new ChargePRofileGraphParams()
                    {
                        ProfileChargeCurrent = ChargeCurrentPoints[i],
                        ProfileBattteryVoltage = ChargeVoltagePoints[i]
                    });
                }
            }
           ));
           }

        /// <summary>
        /// This is the discharge counterpart of LoadChargeProfileDataPoints: it fills
        /// DischargeCurrentPoints and DischargeVoltagePoints and rebuilds
        /// DischargeGraphParamsCollection on the UI thread.
        /// </summary>
        public void LoadDischarProfileDataPoints()
        {
            string response = string.Empty;

            response = ReadValue.ReadString(SelectedDevice, CommandNames.BattTestProfileDischargeCurrPoints);

            if (!string.IsNullOrEmpty(response))
            {
                DischargeCurrentPoints = new double[response.Split(',').Length];

                string[] responseData = response.Split(',');

                for (int i = 0; i < response.Split(',').Length; i++)
                {
                    responseData[i] = responseData[i].Trim('"');
                    DischargeCurrentPoints[i] = double.Parse(responseData[i], CultureInfo.InvariantCulture);
                }
            }

            response = ReadValue.ReadString(SelectedDevice, CommandNames.BattTestProfileDischargeStopVoltPoints);

            if (!string.IsNullOrEmpty(response))
            {
                DischargeVoltagePoints = new double[response.Split(',').Length];

                string[] responseData = response.Split(',');

                for (int i = 0; i < response.Split(',').Length; i++)
                {
                    responseData[i] = responseData[i].Trim('"');
                    DischargeVoltagePoints[i] = double.Parse(responseData[i], CultureInfo.InvariantCulture);
                }
            }

            // The same UI-thread rebuild as the charge loader; the pairing is again bounded by the
            // current array's length.
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {                
                SelectedDevice.Module.BatteryTestDeviceModel.DischargeGraphParamsCollection.Clear();

                for (int i = 0; i < DischargeCurrentPoints.Length; i++)
                {
                    SelectedDevice.Module.BatteryTestDeviceModel.DischargeGraphParamsCollection.Add(new DischargePRofileGraphParams()
                    {
                        ProfileDischargeCurrent = DischargeCurrentPoints[i],
                        ProfileBattteryVoltage = DischargeVoltagePoints[i]
                    });
                }
            }
           ));
        }

        /// <summary>
        /// Sends the chosen charge profile to the device, reads back the name the device now
        /// reports, and reloads the catalog and points only when that name matches the chosen item
        /// case-insensitively. Exceptions are logged, and IsJustRead is always reset at the end.
        /// </summary>
        public void OnChargeProfileSelected(object item)
        {
            // The flag is set before Name is assigned. If assigning Name leads back into this
            // method, the nested call sees the flag and skips the device write and the reload.
            if (!SelectedDevice.Module.BatteryTestDeviceModel.SelectedChargeProfile.IsJustRead)
            {
                try
                {
                    // The item's text is appended after a space; a null item sends the set command
                    // with nothing after the space.
                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryChargeProfileSelected,
                        SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + item?.ToString());

                    SelectedDevice.Module.BatteryTestDeviceModel.SelectedChargeProfile.IsJustRead = true;

                    // Name is taken from the device's answer rather than the requested item, so
                    // the model shows what the device actually selected.
                    SelectedDevice.Module.BatteryTestDeviceModel.SelectedChargeProfile.Name = ReadValue.ReadString(SelectedDevice,
                        CommandNames.BatteryChargeProfileSelected);

                    chargeProfileSelected = SelectedDevice.Module.BatteryTestDeviceModel.SelectedChargeProfile.Name;

                    if (item != null)
                    {
                        // A mismatch, for example when the device rejected an unknown name, leaves
                        // the catalog and points as they were.
                        if (SelectedDevice.Module.BatteryTestDeviceModel.SelectedChargeProfile.Name.ToLower() == item.ToString().ToLowerInvariant())
                        {
                            ChargeProfileCatalog = GetCatalogList_FromDevice(CommandNames.BatteryChargeProfCatalog);

                            LoadChargeProfileDataPoints();

                            // LoadChargeProfileDataPoints has already filled the old collection.
                            // The same points are then copied into a new collection instance here,
                            // which gives the view a new object.
                            SelectedDevice.Module.BatteryTestDeviceModel.ChargeGraphParamsCollection = new ObservableCollectionEx<ChargePRofileGraphParams>();

                            for (int i = 0; i < ChargeCurrentPoints.Length; i++)
                            {
                                SelectedDevice.Module.BatteryTestDeviceModel.ChargeGraphParamsCollection.Add(new ChargePRofileGraphParams()
                                {
                                    ProfileChargeCurrent = ChargeCurrentPoints[i],
                                    ProfileBattteryVoltage = ChargeVoltagePoints[i]
                                });
                            }

                            // This uses integer division: 25 points give 2, and fewer than 10
                            // points give 0.
                            XlineInteravel = SelectedDevice.Module.BatteryTestDeviceModel.ChargeGraphParamsCollection.Count() / 10;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.LogSeverity.Error, "Error While Battery Type Property Changed - " + ex.Message);
                }
            }
            // The flag is reset even when the guard skipped the body, so the next call from the
            // user runs normally.
            SelectedDevice.Module.BatteryTestDeviceModel.SelectedChargeProfile.IsJustRead = false;
        }

        /// <summary>
        /// This is the discharge counterpart of OnChargeProfileSelected. It uses the same
        /// IsJustRead guard and the same read-back check, but it does not update XlineInteravel.
        /// </summary>
        public void OnDischargeProfileSelected(object item)
        {
            if (!SelectedDevice.Module.BatteryTestDeviceModel.SelectedDischargeProfile.IsJustRead)
            {
                try
                {
                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatteryDischarProfileSelected,
                        SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + item?.ToString());

                    SelectedDevice.Module.BatteryTestDeviceModel.SelectedDischargeProfile.IsJustRead = true;

                    SelectedDevice.Module.BatteryTestDeviceModel.SelectedDischargeProfile.Name = ReadValue.ReadString(SelectedDevice,
                        CommandNames.BatteryDischarProfileSelected);

                    dischargeProfileSelected = SelectedDevice.Module.BatteryTestDeviceModel.SelectedDischargeProfile.Name;

                    if (item != null)
                    {
                        // The points are reloaded only when the device reports the requested
                        // discharge profile.
                        if (SelectedDevice.Module.BatteryTestDeviceModel.SelectedDischargeProfile.Name.ToLower() == item.ToString().ToLowerInvariant())
                        {
                            DischargeProfileCatalog = GetCatalogList_FromDevice(CommandNames.BatteryDischarProfCatalog);

                            LoadDischarProfileDataPoints();

                            SelectedDevice.Module.BatteryTestDeviceModel.DischargeGraphParamsCollection = new ObservableCollectionEx<DischargePRofileGraphParams>();

                            for (int i = 0; i < DischargeCurrentPoints.Length; i++)
                            {
                                SelectedDevice.Module.BatteryTestDeviceModel.DischargeGraphParamsCollection.Add(new DischargePRofileGraphParams()
                                {
                                    ProfileDischargeCurrent = DischargeCurrentPoints[i],
                                    ProfileBattteryVoltage = DischargeVoltagePoints[i]
                                });
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.LogSeverity.Error, "Error While Battery Type Property Changed - " + ex.Message);
                }
            }
            SelectedDevice.Module.BatteryTestDeviceModel.SelectedDischargeProfile.IsJustRead = false;
        }

        /// <summary>
        /// Sends the chosen test sequence to the device and reads back the selected name. When that
        /// name matches the chosen item, it reloads the sequence catalog and steps and rebuilds the
        /// sequence table in the same way as view_Loaded. Exceptions are logged, and IsJustRead is
        /// always reset at the end.
        /// </summary>
        public void OnTestSequenceSelected(object item)
        {
            if (!SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.IsJustRead)
            {
                try
                {
                    // A null item sends the select command with only a trailing space as its
                    // argument.
                    SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.BatTestSeqSelect,
                        SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + item?.ToString());

                    SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.IsJustRead = true;

                    SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.Name = ReadValue.ReadString(SelectedDevice,
                        CommandNames.BatTestSeqSelect);

                    testSequenceSelected = SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.Name;

                    if (item != null)
                    {
                        // The table is rebuilt only when the device confirms the requested
                        // sequence case-insensitively.
                        if (SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.Name.ToLower() == item.ToString().ToLowerInvariant())
                        {
                            SequenceCatalog = GetCatalogList_FromDevice(CommandNames.BatTestSeqCatalog);

                            LoadSequenceDataPoints();

                            SelectedDevice.Module.BatteryTestDeviceModel.TestSequenceTableParams = new ObservableCollectionEx<TestSequenceTableParams>();

                            // The profile type of each step is looked up in the ProfileCollection
                            // built by view_Loaded, so profiles missing from it give an empty
                            // type.
                            for (int i = 0; i < TestSeqPoints.Length; i++)
                            {
                                if (SelectedDevice.Module.BatteryTestDeviceModel.ProfileCollection != null)
                                {
                                    string profileType = string.Empty;
                                    foreach (var profileItem in SelectedDevice.Module.BatteryTestDeviceModel.ProfileCollection)
                                    {
                                        if (profileItem.ProfileName.ToString().ToLower() == TestSeqPoints[i].ToString().ToLower())
                                        {
                                            profileType = profileItem.ProfileType;
                                            break;
                                        }
                                    }

                                    SelectedDevice.Module.BatteryTestDeviceModel.TestSequenceTableParams.Add(new TestSequenceTableParams()
                                    {
                                        TestProfileType = profileType,
                                        TestSequence = TestSeqPoints[i],
                                        TestLink = TestLinkPoints[i],
                                        TestLoop = TestLoopPoints[i]
                                    });
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.LogSeverity.Error, "Error While Battery test sequence Property Changed - " + ex.Message);
                }
            }
            // This resets the guard set during the device read, so the next selection by the user
            // is processed.
            SelectedDevice.Module.BatteryTestDeviceModel.SelectedSequence.IsJustRead = false;
        }

        /// <summary>
        /// Holds the test-sequence state shown by the view.
        /// </summary>
        public bool TestSeqState
        {
            get { return _testSeqState; }
            set
            {
                _testSeqState = value;
                // The change notification is raised on every set, even when the value is
                // unchanged.
                this.OnPropertyChanged("TestSeqState");
            }
        }
    }
}
