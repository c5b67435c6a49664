/*
 * Backs the module import window. The constructor lists the subfolders of Resources\PVSIM\SamLibs
 * as databases and selects the first. Each of the two module commands reads the matching file from
 * the selected folder and refills SamCollection. HeaderName then shows the library label and the
 * row count. OK turns the chosen row's text fields into numbers and writes them, plus derived
 * values, into the device's PV simulator model. It asks the device to select the curve by name,
 * sets the curve name and closes the window. Load errors are only logged, so a failed load keeps
 * any rows added before the failure.
 */
using CommunityToolkit.Mvvm.Input;
using DCRegen.ViewModel;
using DeviceCommunication;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using Telerik.Windows.Controls;
using DCRegen.Views;
using DeviceCommunication.Logging;
using DCRegen.Models;

namespace DCRegen.ViewModel
{
    public class ImportSamWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// The device whose PV simulator model OK writes into and whose communication service
        /// receives the curve command.
        /// </summary>
        private DeviceModel _selectedDevice;
        public DeviceModel SelectedDevice
        {
            get { return _selectedDevice; }
            set { _selectedDevice = value; RaisePropertyChanged(nameof(SelectedDevice)); }
        }

        /// <summary>
        /// Each module command clears and refills this same instance rather than assigning a new
        /// collection.
        /// </summary>
        private ObservableCollection<SamLibParameters> _samCollection;
        public ObservableCollection<SamLibParameters> SamCollection
        {
            get { return _samCollection; }
            set
            {
                _samCollection = value;
                OnPropertyChanged(nameof(SamCollection));
            }
        }

        /// <summary>
        /// Null until the user picks a row; OK does nothing while it is null.
        /// </summary>
        private SamLibParameters _Sam;
        public SamLibParameters SelectedSamLib
        {
            get { return _Sam; }
            set { _Sam = value; OnPropertyChanged(nameof(SelectedSamLib)); }
        }

        /// <summary>
        /// Folder names only, without the base path; loading joins the selected name back onto
        /// Resources\PVSIM\SamLibs.
        /// </summary>
        private ObservableCollection<string> availableDatabases;
        public ObservableCollection<string> AvailableDatabases
        {
            get { return availableDatabases; }
            set
            {
                availableDatabases = value;
                OnPropertyChanged("AvailableDatabases");
            }
        }

        private string selectedItem;
        public string SelectedItem
        {
            get { return selectedItem; }
            set
            {
                selectedItem = value;
                OnPropertyChanged("SelectedItem");
            }
        }

        /// <summary>
        /// Starts as "Device Name" and is replaced after a successful load with the library label
        /// and its row count.
        /// </summary>
        private string headerName;
        public string HeaderName
        {
            get { return headerName; }
            set
            {
                headerName = value;
                OnPropertyChanged(nameof(HeaderName));
            }
        }

        private string selectedName;
        public string SelectedName
        {
            get { return selectedName; }
            set
            {
                selectedName = value;
                OnPropertyChanged(nameof(SelectedName));
            }
        }

        public RelayCommand SandiaLabsModuleCommand { get; set; }
        public RelayCommand CECModuleCommand { get; set; }
        public RelayCommand OkCommand { get; set; }

        public ImportSamWindow View { get; set; }
        public ImportSamWindowViewModel(DeviceModel device, ImportSamWindow view)
        {
            SelectedDevice = device;
            View = view;

            // The collection must exist before getDirectoryData adds to it. Taking index 0 needs
            // at least one subfolder, otherwise the constructor throws
            // ArgumentOutOfRangeException.
            AvailableDatabases = new ObservableCollection<string>();
            getDirectoryData();
            SelectedItem = AvailableDatabases[0];

            SamCollection = new ObservableCollection<SamLibParameters>();
            HeaderName = "Device Name";
            SelectedName = "";

            SandiaLabsModuleCommand = new RelayCommand(() => OnSandiaLabsModuleClick());
            CECModuleCommand = new RelayCommand(() => OnCECModuleClick());
            OkCommand = new RelayCommand(() => OkClick());
        }
        private void getDirectoryData()
        {
            // The relative path is resolved against the process's current directory. Only the last
            // segment of each folder is kept, e.g. Resources\PVSIM\SamLibs\LibA becomes LibA.
            var myFile = (from f in Directory.GetDirectories(@"Resources\PVSIM\SamLibs")
                          select Path.GetFileName(f)).ToArray();
            for (int i = 0; i < myFile.Length; i++)
            {
                AvailableDatabases.Add(myFile[i]);
            }
        }

        public void SelectionChanged() { }

        /// <summary>
        /// Replaces SamCollection with the Sandia module rows of the selected database, in one of
        /// two file layouts.
        /// </summary>
        private void OnSandiaLabsModuleClick()
        {
            try
            {
                SamCollection.Clear();

                // Takes the first file in the selected folder whose full path contains either
                // spelling of the Sandia name.
                string filePath = Directory.GetFiles(Path.Combine(@"Resources\PVSIM\SamLibs", SelectedItem)).Where(s => s.Contains("Sandia Modules") || s.Contains("SandiaModules")).FirstOrDefault().ToString();

                // The layout is chosen by substring: ".samlib" anywhere in the path selects the
                // keyed-entry format, and anything else is read as comma-separated rows.
                if (filePath.Contains(".samlib"))
                {
                    // saminfo gathers fields for the current entry and is reused for every entry.
                    // A copy is added at each "!" line, so later entries never change rows already
                    // added. A field missing from an entry keeps the value from the entry before
                    // it.
                    SamLibParameters saminfo = new SamLibParameters();
                    string[] Lines = File.ReadAllLines(filePath);
                    string[] values = Array.Empty<string>();

                    for (int i = 0; i < Lines.Length; i++)
                    {
                        // An "entry" line is split at its first space, so "entry Module X" gives
                        // the name "Module X". Other lines are split at the first colon to get a
                        // key, e.g. "5:…=8.1" gives key "5". The value is then the text after the
                        // line's first "=", which is "8.1" here.
                        if (Lines[i].StartsWith("entry"))
                        {
                            values = Lines[i].Split(' ', 2, StringSplitOptions.None);
                        }
                        else
                        {
                            values = Lines[i].Split(":", 2, StringSplitOptions.None);
                        }
                        // Sandia keys 5, 6, 7, 8 and 13 fill Isc, Voc, Imp, Vmp and Beta; any
                        // other key is ignored.
                        switch (values[0])
                        {
                            case "entry": if (Lines[i].StartsWith("entry")) { saminfo.DeviceName = values[1]; }; break;
                            case "5": if (Lines[i].StartsWith("5")) { string[] Isc = Lines[i].Split("=", StringSplitOptions.None); saminfo.Isc = Isc[1]; }; break;
                            case "6": if (Lines[i].StartsWith("6")) { string[] Voc = Lines[i].Split("=", StringSplitOptions.None); saminfo.Voc = Voc[1]; }; break;
                            case "7": if (Lines[i].StartsWith("7")) { string[] Imp = Lines[i].Split("=", StringSplitOptions.None); saminfo.Imp = Imp[1]; }; break;
                            case "8": if (Lines[i].StartsWith("8")) { string[] Vmp = Lines[i].Split("=", StringSplitOptions.None); saminfo.Vmp = Vmp[1]; }; break;
                            case "13": if (Lines[i].StartsWith("13")) { string[] Beta = Lines[i].Split("=", StringSplitOptions.None); saminfo.Beta = Beta[1]; }; break;
                            case "!": SamCollection.Add(new SamLibParameters() { DeviceName = saminfo.DeviceName, Isc = saminfo.Isc, Voc = saminfo.Voc, Imp = saminfo.Imp, Vmp = saminfo.Vmp, Beta = saminfo.Beta }); break;
                        }
                    }
                }
                else
                {
                    // The first three lines are headers. The fields come from fixed column
                    // positions 0, 6, 7, 8, 9 and 14, with no header lookup as in the CEC reader.
                    var lines = File.ReadAllLines(filePath).Skip(3);
                    foreach (var line in lines)
                    {
                        var values = line.Split(',');
                        SamCollection.Add(new SamLibParameters()
                        {
                            DeviceName = values[0],
                            Isc = (values[6]),
                            Voc = values[7],
                            Imp = values[8],
                            Vmp = values[9],
                            Beta = values[14],
                        });
                    }
                }
                // For example, 523 rows give "Sandia modules : 523 entries". An exception skips
                // this, leaving the previous header text.
                HeaderName = "Sandia modules : " + Enumerable.Count(SamCollection).ToString() + " entries";
            }
            catch (Exception ex)
            {
                // Only the message is logged; the user sees no alert, just the collection as far
                // as it got.
                Logger.Log(Logger.LogSeverity.Error, ex.Message);
            }
        }

        /// <summary>
        /// Same flow as the Sandia reader but for the CEC file, with different entry keys and a
        /// header-driven column lookup for the comma-separated layout.
        /// </summary>
        private void OnCECModuleClick()
        {
            try
            {
                SamCollection.Clear();
                string filePath = Directory.GetFiles(Path.Combine(@"Resources\PVSIM\SamLibs", SelectedItem)).Where(s => s.Contains("CEC Modules") || s.Contains("CECModules")).FirstOrDefault().ToString();
                var file = new FileInfo(filePath);
                file.Length.ToString();

                // Only when the file exists is anything read. Otherwise the collection stays empty
                // and the header reports 0 entries.
                if (File.Exists(filePath))
                {
                    if (filePath.Contains(".samlib"))
                    {
                        SamLibParameters saminfo = new SamLibParameters();
                        string[] Lines = File.ReadAllLines(filePath);
                        string[] values = new string[] { };

                        for (int i = 0; i < Lines.Length; i++)
                        {
                            if (Lines[i].StartsWith("entry"))
                            {
                                values = Lines[i].Split(' ', 2, StringSplitOptions.None);
                            }
                            else
                            {
                                values = Lines[i].Split(":", 2, StringSplitOptions.None);
                            }
                            switch (values[0])
                            {
                                case "entry": if (Lines[i].StartsWith("entry")) { saminfo.DeviceName = values[1]; }; break;
                                // CEC keys 3, 4, 5, 6 and 8 fill Isc, Voc, Imp, Vmp and Beta.
                                case "3": if (Lines[i].StartsWith("3")) { string[] Isc = Lines[i].Split("=", StringSplitOptions.None); saminfo.Isc = Isc[1]; }; break;
                                case "4": if (Lines[i].StartsWith("4")) { string[] Voc = Lines[i].Split("=", StringSplitOptions.None); saminfo.Voc = Voc[1]; }; break;
                                case "5": if (Lines[i].StartsWith("5")) { string[] Imp = Lines[i].Split("=", StringSplitOptions.None); saminfo.Imp = Imp[1]; }; break;
                                case "6": if (Lines[i].StartsWith("6")) { string[] Vmp = Lines[i].Split("=", StringSplitOptions.None); saminfo.Vmp = Vmp[1]; }; break;
                                case "8": if (Lines[i].StartsWith("8")) { string[] Beta = Lines[i].Split("=", StringSplitOptions.None); saminfo.Beta = Beta[1]; }; break;
                                case "!": SamCollection.Add(new SamLibParameters() { DeviceName = saminfo.DeviceName, Isc = saminfo.Isc, Voc = saminfo.Voc, Imp = saminfo.Imp, Vmp = saminfo.Vmp, Beta = saminfo.Beta }); break;
                            }
                        }
                    }
                    else
                    {
                        var lines = File.ReadAllLines(filePath);
                        var parameters = lines.First().Split(",");
                        // Columns are located by a case-insensitive match on the first line's
                        // headers. For example, "I_SC_REF" in column 3 gives Iscindex 3, and a
                        // header that is absent gives -1.
                        int Iscindex = Array.FindIndex(parameters, row => row.ToLower() == "I_sc_ref".ToLower());
                        int Vocindex = Array.FindIndex(parameters, row => row.ToLower() == "V_oc_ref".ToLower());
                        int Impindex = Array.FindIndex(parameters, row => row.ToLower() == "I_mp_ref".ToLower());
                        int Vmpindex = Array.FindIndex(parameters, row => row.ToLower() == "V_mp_ref".ToLower());
                        int Betaindex = Array.FindIndex(parameters, row => row.ToLower() == "beta_oc".ToLower());

                        // Rows after the first three are data; a row whose first field is empty is
                        // skipped.
                        var line = lines.Skip(3);
                        string[] values = new string[] { };
                        foreach (var item in line)
                        {
                            values = item.Split(',');
                            if (values[0] != "")
                            {
                                SamCollection.Add(new SamLibParameters()
                                {
                                    DeviceName = values[0],
                                    Isc = values[Iscindex],
                                    Voc = values[Vocindex],
                                    Imp = values[Impindex],
                                    Vmp = values[Vmpindex],
                                    Beta = values[Betaindex]
                                });
                            }
                            else { continue; }
                        }
                    }
                }
                // Set only after the whole file has been read, with the same count format as the
                // Sandia header.
                HeaderName = "CEC modules : " + Enumerable.Count(SamCollection).ToString() + " entries";
            }
            catch(Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, ex.Message);
            }
        }

        /// <summary>
        /// Does nothing without a selection. Otherwise it copies the module values as doubles and
        /// then asks the device to select the curve; text that does not parse is reported instead.
        /// </summary>
        private void OkClick()
        {
            if (SelectedSamLib != null)
            {
                try
                {
                    SelectedDevice.Module.PVSIMDeviceModel.Voc.Value = Convert.ToDouble(SelectedSamLib.Voc, CultureInfo.InvariantCulture);
                    SelectedDevice.Module.PVSIMDeviceModel.Isc.Value = Convert.ToDouble(SelectedSamLib.Isc, CultureInfo.InvariantCulture);
                    SelectedDevice.Module.PVSIMDeviceModel.Vmp.Value = Convert.ToDouble(SelectedSamLib.Vmp, CultureInfo.InvariantCulture);
                    SelectedDevice.Module.PVSIMDeviceModel.Imp.Value = Convert.ToDouble(SelectedSamLib.Imp, CultureInfo.InvariantCulture);
                    // The fill factor reads back the four values just written. For example, Imp 8
                    // and Vmp 30 over Voc 37.5 and Isc 8.5 give 240 / 318.75 ≈ 0.753.
                    SelectedDevice.Module.PVSIMDeviceModel.FillFactor.Value = (SelectedDevice.Module.PVSIMDeviceModel.Imp.Value * SelectedDevice.Module.PVSIMDeviceModel.Vmp.Value) / (SelectedDevice.Module.PVSIMDeviceModel.Voc.Value * SelectedDevice.Module.PVSIMDeviceModel.Isc.Value);
                    // Beta is expressed as a percentage of Voc, e.g. Beta -0.12 and Voc 37.5 give
                    // -0.32. βp on the next line gets the same value from the same formula.
                    SelectedDevice.Module.PVSIMDeviceModel.βv.Value = (100) * Convert.ToDouble(SelectedSamLib.Beta, CultureInfo.InvariantCulture) / Convert.ToDouble(SelectedSamLib.Voc, CultureInfo.InvariantCulture);
                    SelectedDevice.Module.PVSIMDeviceModel.βp.Value = (100) * Convert.ToDouble(SelectedSamLib.Beta, CultureInfo.InvariantCulture) / Convert.ToDouble(SelectedSamLib.Voc, CultureInfo.InvariantCulture);
                    // The correction uses log base 1000 of the stored irradiance E. E = 1000 gives
                    // exactly Voc. E = 100 gives 1 + 0.3 × (2/3 − 1) = 0.9, so 0.9 × Voc.
                    SelectedDevice.Module.PVSIMDeviceModel.IrradianceCorrectionVoltage.Value = Convert.ToDouble(SelectedSamLib.Voc, CultureInfo.InvariantCulture) * (1 + 0.3 * (Math.Log(SelectedDevice.Module.PVSIMDeviceModel.IrradianceCorrectionE.Value) / Math.Log(1000) - 1));
                    // The curve is sent to the device only once every value has parsed.
                    addDetailsToProfile();
                    // IsJustRead is true only while Name is assigned and is cleared right after.
                    SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.IsJustRead = true;
                    SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.Name = SelectedSamLib.DeviceName;
                    SelectedDevice.Module.PVSIMDeviceModel.SelectedCurveType.IsJustRead = false;

                    // The window closes only after every step above succeeded; the null check
                    // allows a view model without a view.
                    View?.Close();
                }
                catch (FormatException ex)
                {
                    // A module field that is empty or not a number leaves the window open and the
                    // device untouched.
                    Logger.Log(Logger.LogSeverity.Error, ex.Message);
                    RadWindow.Alert(new DialogParameters() { Content = "Invalid Module Data", Owner = System.Windows.Application.Current.MainWindow });
                }
            }
        }

        /// <summary>
        /// Sends the curve select command only when the module has a name not already in
        /// AvailableCurveList; otherwise nothing is written.
        /// </summary>
        private void addDetailsToProfile()
        {
            if (!String.IsNullOrEmpty(SelectedSamLib.DeviceName) && !SelectedDevice.Module.PVSIMDeviceModel.AvailableCurveList.Contains(SelectedSamLib.DeviceName))
            {
                // The command text is the SCPI string built for this device and chassis, then a
                // space, then the module name.
                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.PvSimSLNCurveSelect, SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedSamLib.DeviceName);
                // Only a demo device records the name locally, so a repeated OK with the same
                // module on it skips the write.
                if (SelectedDevice.IsDemoDevice)
                {
                    SelectedDevice.Module.PVSIMDeviceModel.AvailableCurveList.Add(SelectedSamLib.DeviceName);
                }
            }
        }
    }
}
