/*
 * Backs a window for building an irradiance profile as a table of steps and saving it. Each step
 * has ramp and dwell times, irradiance and temperature values, a go-to line and a repeat count.
 * Grid edits go through IrradianceListEditor_CellValidating, which range-checks each value, stores
 * it in IrradianceListItems and calls OnPlotCommand. Changing the initial irradiance or
 * temperature also replots. OnPlotCommand rebuilds the breakpoint list that OnSaveGraphCommand
 * later expands into per-time-unit samples, pushes into the device's PVSIM model and writes to an
 * .irtp file. The step table can also be saved to and loaded from .irtt files, and
 * ProfileWritingModes decides whether the profile name is typed or taken from the device.
 */
using CommunityToolkit.Mvvm.Input;
using DCRegen.Controls;
using DCRegen.Models;
using DCRegen.Utility;
using DCRegen.Views;
using DeviceCommunication.Logging;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using static DeviceCommunication.Logging.Logger;

namespace DCRegen.ViewModel
{
    /// <summary>
    /// Property setters here raise change notification every time they are set, even when the value
    /// is unchanged. SelectedDevice uses RaisePropertyChanged, and the other properties use
    /// OnPropertyChanged.
    /// </summary>
    public class CreateIrradianceProfileWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// The device whose PVSIM model supplies the selected profile name and receives the saved
        /// samples. Several methods dereference SelectedDevice.Module.PVSIMDeviceModel directly, so
        /// it must be set with a populated module before those paths run.
        /// </summary>
        private DeviceModel _selectedDevice;
        public DeviceModel SelectedDevice
        {
            get
            {
                return _selectedDevice;
            }

            set
            {
                _selectedDevice = value;
                RaisePropertyChanged("SelectedDevice");
            }
        }

        /// <summary>
        /// The window passed to the constructor. The view model reads the grid's selected item and
        /// hooks its validation event through it, and closes it after a new profile file is
        /// written.
        /// </summary>
        private CreateIrradianceProfileWindow View { get; set; }

        /// <summary>
        /// The editable step table bound to the grid. The validation, plot and delete code index it
        /// with LineNumber - 1, so the row at index i must carry LineNumber i + 1. Insert and
        /// delete renumber the rows to keep that true.
        /// </summary>
        private ObservableCollection<IrradianceListItem> irradianceListItems;
        public ObservableCollection<IrradianceListItem> IrradianceListItems
        {
            get
            {
                return irradianceListItems;
            }

            set
            {
                irradianceListItems = value;
                OnPropertyChanged("IrradianceListItems");
            }
        }

        /// <summary>
        /// Breakpoints of the plotted curve. OnPlotCommand clears and refills it: one point at time
        /// 0, then three points for each drawn step.
        /// </summary>
        private ObservableCollection<IrradianceListGraphParams> irradianceGraphParamsCollection;
        public ObservableCollection<IrradianceListGraphParams> IrradianceGraphParamsCollection
        {
            get
            {
                return irradianceGraphParamsCollection;
            }

            set
            {
                irradianceGraphParamsCollection = value;
                OnPropertyChanged("IrradianceGraphParamsCollection");
            }
        }

        private IrradianceListItem selectedListItem;
        public IrradianceListItem SelectedListItem
        {
            get
            {
                return selectedListItem;
            }

            set
            {
                selectedListItem = value;
                OnPropertyChanged("SelectedListItem");
            }
        }

        private double _initialTemperature;
        public double InitialTemperature
        {
            get { return _initialTemperature; }
            // Every assignment replots, including the one in the constructor. The value becomes
            // the temperature of the time-0 point of the curve.
            set { _initialTemperature = value; OnPropertyChanged("InitialTemperature"); OnInitialValueChnages(); }
        }
        private double _initialIrradiance;
        public double InitialIrradiance
        {
            get { return _initialIrradiance; }
            // Every assignment replots. The value becomes the irradiance of the time-0 point, so
            // editing it moves only the start of the curve.
            set { _initialIrradiance = value; OnPropertyChanged("InitialIrradiance"); OnInitialValueChnages(); }
        }

        /// <summary>
        /// The constructor gives this its own empty collection, but every OnPlotCommand run assigns
        /// IrradianceGraphParamsCollection itself here. After a plot both names refer to one
        /// instance, and OnSaveGraphCommand reads its breakpoints through this name.
        /// </summary>
        private ObservableCollection<IrradianceListGraphParams> irradianceGraphParamsCollectionCopy;
        public ObservableCollection<IrradianceListGraphParams> IrradianceGraphParamsCollectionCopy
        {
            get
            {
                return irradianceGraphParamsCollectionCopy;
            }

            set
            {
                irradianceGraphParamsCollectionCopy = value;
                OnPropertyChanged("IrradianceGraphParamsCollectionCopy");
            }
        }
        /// <summary>
        /// Base name for both the .irtt step file and the .irtp sample file. It is also the entry
        /// added to the device's available profile list. An empty name blocks both kinds of save.
        /// </summary>
        private string _profileName;
        public string ProfileName
        {
            get { return _profileName; }
            set { _profileName = value; OnPropertyChanged("ProfileName"); }
        }

        /// <summary>
        /// True in Create New Profile mode, where the name is typed freely. False in Add To
        /// Existing Profile mode, where the name is copied from the device.
        /// </summary>
        private bool canEditProfileName;
        public bool CanEditProfileName
        {
            get { return canEditProfileName; }
            set { canEditProfileName = value; OnPropertyChanged("CanEditProfileName"); }
        }

        /// <summary>
        /// Used only when Insert is pressed with no grid row selected. The first such press inserts
        /// a row at the top and sets this to true; the next press with still no selection only sets
        /// it back to false.
        /// </summary>
        private bool canAddRow;
        public bool CanAddRow
        {
            get { return canAddRow; }
            set { canAddRow = value; OnPropertyChanged("CanAddRow"); }
        }
        /// <summary>
        /// Samples produced by OnSaveGraphCommand by interpolating between consecutive breakpoints,
        /// one per time unit, before they are copied into the device model.
        /// </summary>
        public ObservableCollection<IrradianceListGraphParams> IrradianceGraphParamsDetailedCollection { get; set; }
        /// <summary>
        /// Each command is bound in the constructor to a private handler that takes no parameter.
        /// ClearGraphCommand clears only the plotted points, not the step table.
        /// </summary>
        public RelayCommand InsertStepCommand { get; set; }
        public RelayCommand PlotGraphCommand { get; set; }
        public RelayCommand DeleteStepCommand { get; set; }
        public RelayCommand ClearGraphCommand { get; set; }
        public RelayCommand SaveGraphCommand { get; set; }
        public RelayCommand UpdateProfileCommand { get; set; }
        public RelayCommand AddProfileCommand { get; set; }
        public RelayCommand SaveListToFileCommand { get; set; }
        public RelayCommand LoadFileCommand { get; set; }
        /// <summary>
        /// Two options whose order matters: index 0 is Create New Profile and index 1 is Add To
        /// Existing Profile. The code addresses them by index, not by text.
        /// </summary>
        public ObservableCollectionEx<OptionItem> ProfileWritingModes { get; set; }

        private ReadValue ReadValue = new ReadValue();

        /// <summary>
        /// Target of a pending .irtt save. It is kept in a field so OnConfirmationDialogResult can
        /// still find the file after the replace dialog closes.
        /// </summary>
        private string path = string.Empty;
        /// <summary>
        /// Target of a pending .irtp save, kept for OnConfirmation_DialogResult in the same way
        /// path is kept for the step file.
        /// </summary>
        private string ProfilePath = string.Empty;

        /// <summary>
        /// A relative path, so it resolves against the process's current directory. The load dialog
        /// builds the same folder from Environment.CurrentDirectory.
        /// </summary>
        private const string FileSavingPath = "Resources\\PvSim\\Profiles";
        private const string IrradianceProfileDirectory = "Resources\\PvSim\\Profiles";
        /// <summary>
        /// Order matters in this constructor. The step table and both graph collections must exist
        /// before InitialIrradiance and InitialTemperature are set, because each of those setters
        /// calls OnPlotCommand, which walks the table and clears the graph. The view's grid must
        /// already exist too, so the validation handler can be attached.
        /// </summary>
        public CreateIrradianceProfileWindowViewModel(DeviceModel device, CreateIrradianceProfileWindow view)
        {
            SelectedDevice = device;
            View = view;

            InsertStepCommand = new RelayCommand(() => { OnInsertStepCommand(); });
            PlotGraphCommand = new RelayCommand(() => { OnPlotCommand(); });

            DeleteStepCommand = new RelayCommand(() => { OnDeleteStepCommand(); });
            ClearGraphCommand = new RelayCommand(() => { OnClearGraphCommand(); });
            SaveGraphCommand = new RelayCommand(() => { OnSaveGraphCommand(); });
            SaveListToFileCommand = new RelayCommand(() => { OnSaveListToFileCommand(); });
            LoadFileCommand = new RelayCommand(() => { OnLoadLIstFromFileCommand(); });
            AddProfileCommand = new RelayCommand(() => { OnAddProfile(); });
            UpdateProfileCommand = new RelayCommand(() => { OnUpdateProfile(); });
            IrradianceListItems = new ObservableCollection<IrradianceListItem>();
            // The table starts with one default row, selected. The initial plot draws that row
            // from whatever defaults IrradianceListItem gives it.
            IrradianceListItems.Add(new IrradianceListItem());
            SelectedListItem = IrradianceListItems[0];

            IrradianceGraphParamsCollection = new ObservableCollection<IrradianceListGraphParams>();
            IrradianceGraphParamsCollectionCopy = new ObservableCollection<IrradianceListGraphParams>();
            IrradianceGraphParamsDetailedCollection = new ObservableCollection<IrradianceListGraphParams>();
            IrradianceGraphParamsCollection.Add(new IrradianceListGraphParams());
            // Each of these two assignments triggers a replot, so the curve is drawn twice during
            // construction and ends at start point (0, 100, 5).
            InitialIrradiance = 100;
            InitialTemperature = 5;

            // Routes every committed cell edit through the range checks, the write into
            // IrradianceListItems and the replot. Without this handler, grid edits would not
            // update the curve.
            View.IrradianceListEditor.CellValidating += IrradianceListEditor_CellValidating;
            ProfileName = "";
            CanEditProfileName = true;
            CanAddRow = false;
            ProfileWritingModes = new ObservableCollectionEx<OptionItem>();
            // Create New Profile starts checked, so the profile name is editable when the window
            // opens.
            ProfileWritingModes.Add(new OptionItem() { Text = "Create New Profile", IsChecked = true });
            ProfileWritingModes.Add(new OptionItem() { Text = "Add To Existing Profile" });

            // Applies the same mode rule as ProfileWritingModes_ItemPropertyChanged. With the
            // options just added, this takes the first branch.
            if (ProfileWritingModes[0].IsChecked)
            {
                CanEditProfileName = true;
            }
            else
            {
                CanEditProfileName = false;
            }
            // Removing the handler before adding it keeps it attached only once to this
            // collection.
            ProfileWritingModes.ItemPropertyChanged -= ProfileWritingModes_ItemPropertyChanged;
            ProfileWritingModes.ItemPropertyChanged += ProfileWritingModes_ItemPropertyChanged;
        }

        /// <summary>
        /// Called from both initial-value setters, so the time-0 point follows the edited start
        /// values right away.
        /// </summary>
        private void OnInitialValueChnages()
        {
            OnPlotCommand();
        }

        /// <summary>
        /// Saves the step table as ProfileName.irtt under the profiles folder, creating the folder
        /// on first use. A new file is written at once. An existing file is replaced only after the
        /// user confirms in a dialog, which is handled by OnConfirmationDialogResult. Without a
        /// profile name it shows an alert and writes nothing.
        /// </summary>
        private void OnSaveListToFileCommand()
        {
            if (IrradianceListItems != null)
            {
                if (!string.IsNullOrEmpty(ProfileName))
                {
                    string MyDir = FileSavingPath;
                    if (!Directory.Exists(MyDir))
                    {
                        Directory.CreateDirectory(MyDir);
                    }
                   
                    string filepath = Path.Combine(MyDir, ProfileName + ".irtt");
                    // Kept in the field because the confirmation callback runs later and reads the
                    // target file from here.
                    path = filepath;
                    if (!File.Exists(filepath))
                    {
                        // The append flag is true, but the file was just found missing, so the
                        // writer creates it fresh.
                        WriteListDataToTextFile(path, true);
                    }
                    else
                    {
                        string message = "File already exists. Do you want to replace it.";
                        var dialog = new DialogParameters { Content = message, OkButtonContent = "Yes", CancelButtonContent = "No" };
                        //Binding multiple events
                        dialog.Closed += dialog.Closed + OnConfirmationDialogResult;
                        dialog.Owner = Application.Current.MainWindow;
                        // The file write for this branch happens in OnConfirmationDialogResult
                        // when the dialog closes.
                        RadWindow.Confirm(dialog);
                    }
                }
                else
                {
                var dialog = new DialogParameters { Content = "Add Profile Name to save", Owner = Application.Current.MainWindow };
                    RadWindow.Alert(dialog);
                }
            }
        }

        /// <summary>
        /// Rewrites the file only when the dialog result is true. No, or closing the dialog, leaves
        /// a false or null result; GetValueOrDefault turns null into false, so the old file stays.
        /// </summary>
        private void OnConfirmationDialogResult(object sender, WindowClosedEventArgs e)
        {
            if (e.DialogResult.GetValueOrDefault())
            {
                // The delete comes first because WriteListDataToTextFile opens the file in append
                // mode. Without it, the new rows would follow the old ones.
                File.Delete(path);
                WriteListDataToTextFile(path, true);
            }
           
        }

        /// <summary>
        /// Writes one line per step with nine space-separated fields: LineNumber, RampTime,
        /// RampIrradiance, RampTemperature, DwellTime, DwellIrradiance, DwellTemperature, GoToLine,
        /// RepeatCycles. OnLoadLIstFromFileCommand reads them back in the same order. The work runs
        /// through the application dispatcher, so the table is read on the UI thread. Exceptions
        /// are logged at debug level and never shown to the user.
        /// </summary>
        public void WriteListDataToTextFile(string FileName, bool bAppend)
        {
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    StreamWriter writer = new StreamWriter(FileName, bAppend);
                    StringBuilder builder1 = new StringBuilder();
                    foreach (var item in IrradianceListItems)
                    {
                        // Numbers are appended with current-culture formatting, and the loader
                        // converts with the current culture too. Example: a row 1, 10, 500, 25,
                        // 30, 800, 25, 0, 0 becomes the line "1 10 500 25 30 800 25 0 0".
                        builder1.Append(item.LineNumber);
                        builder1.Append(" ");
                        builder1.Append(item.RampTime);
                        builder1.Append(" ");
                        builder1.Append(item.RampIrradiance);
                        builder1.Append(" ");
                        builder1.Append(item.RampTemperature);
                        builder1.Append(" ");
                        builder1.Append(item.DwellTime);
                        builder1.Append(" ");
                        builder1.Append(item.DwellIrradiance);
                        builder1.Append(" ");
                        builder1.Append(item.DwellTemperature);
                        builder1.Append(" ");
                        builder1.Append(item.GoToLine);
                        builder1.Append(" ");
                        builder1.Append(item.RepeatCycles);

                        writer.WriteLine(builder1);
                        // The builder is reused for every row. Clearing it here stops each line
                        // from carrying the text of the rows before it.
                        builder1.Clear();
                    }
                    // Closing the writer flushes the buffered text to disk and releases the file.
                    writer.Close();
                }
                );
            }
            catch (Exception ex)
            {
                Logger.Log(LogSeverity.Debug, ex.Message);
            }
        }

        /// <summary>
        /// Replaces the step table with the contents of a chosen .irtt file, sets the profile name
        /// from the file name and replots. Each line needs at least nine space-separated numbers.
        /// The table is cleared before parsing, so a failure partway through leaves only the rows
        /// read so far, and the catch then picks one of three alerts from the exception message.
        /// </summary>
        private void OnLoadLIstFromFileCommand()
        {
            try
            {
                System.Windows.Forms.OpenFileDialog fileDlg = new System.Windows.Forms.OpenFileDialog();
                fileDlg.InitialDirectory = Environment.CurrentDirectory + "\\Resources\\PvSim\\Profiles";
                fileDlg.Filter = "txt files (*.irtt)|*.irtt";
                // The dialog's return value is not checked. A cancelled dialog leaves FileName
                // empty, which the following test turns into doing nothing.
                fileDlg.ShowDialog();
                if (!string.IsNullOrEmpty(fileDlg.FileName))
                {
                    string SelectedFilePath = fileDlg.FileName;
                    string SelectedFileName = Path.GetFileName(SelectedFilePath);
                    string[] lines = File.ReadAllLines(SelectedFilePath);
                    string[] ItemValue = new string[] { };
                    IrradianceListItems.Clear();
                    foreach (var item in lines)
                    {
                        // The line is split on single spaces, so a doubled space gives an empty
                        // field. That empty field fails conversion and leads to the Invalid File
                        // Data alert.
                        ItemValue = item.Split(" ");
                        IrradianceListItems.Add(new IrradianceListItem
                        {
                            LineNumber = Convert.ToDouble(ItemValue[0]),
                            RampTime = Convert.ToDouble(ItemValue[1]),
                            RampIrradiance = Convert.ToDouble(ItemValue[2]),
                            RampTemperature = Convert.ToDouble(ItemValue[3]),
                            DwellTime = Convert.ToDouble(ItemValue[4]),
                            DwellIrradiance = Convert.ToDouble(ItemValue[5]),
                            DwellTemperature = Convert.ToDouble(ItemValue[6]),
                            GoToLine = Convert.ToDouble(ItemValue[7]),
                            RepeatCycles = Convert.ToDouble(ItemValue[8])
                        });
                    }
                    // The name is cut at the first dot. For example, "Ramp.v2.irtt" gives the
                    // profile name "Ramp".
                    string[] ProfileName1 = SelectedFileName.Split('.');
                    ProfileName = ProfileName1[0];
                    OnPlotCommand();
                }

            }
            catch (Exception ex)
            {

                // The alert is chosen by matching the exception's message text, ignoring case. The
                // sharing-violation message selects the file-in-use alert.
                if (ex.Message.ToLower().Contains("it is being used by another process".ToLower()))
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        var dialog = new DialogParameters { Content = "Cannot read file.!" + Environment.NewLine + "it is being used by another process", Owner = Application.Current.MainWindow };
                        RadWindow.Alert(dialog);
                    }
                    );
                }
                else if (ex.Message.ToLower().Contains("Input string was not in a correct format".ToLower()))
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        var dialog = new DialogParameters { Content = "Invalid File Data", Owner = Application.Current.MainWindow };
                        RadWindow.Alert(dialog);
                    }
                    );
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        var dialog = new DialogParameters { Content = "File Read Error", Owner = Application.Current.MainWindow };
                        RadWindow.Alert(dialog);
                    }
                    );
                }
            }
        }

        /// <summary>
        /// Runs on any property change of either option, so one radio switch can fire it more than
        /// once. Each run looks only at whether index 0 is checked. In the existing-profile mode,
        /// the name is replaced with the device's selected profile name and locked.
        /// </summary>
        private void ProfileWritingModes_ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (ProfileWritingModes[0].IsChecked)
            {
                CanEditProfileName = true;
            }
            else
            {
                ProfileName = SelectedDevice.Module.PVSIMDeviceModel.SelectedIrradianceProfileType.Name;
                CanEditProfileName = false;
            }
        }

        /// <summary>
        /// Checks a committed cell value and copies it into the table row named by the grid's
        /// selected row, then replots. Time columns accept 0 to 65535, irradiance columns 0 to 1999
        /// and temperature columns -100 to 100. An out-of-range value marks the cell invalid with a
        /// message and leaves the table unchanged. Any exception, for example no selected row, is
        /// logged and the grid keeps its default valid result.
        /// </summary>
        private void IrradianceListEditor_CellValidating(object sender, GridViewCellValidatingEventArgs e)
        {
            try
            {
                // The grid's selected row is taken as the edited row. Its LineNumber minus one is
                // the index written into IrradianceListItems.
                var RowSelected1 = (sender as RadGridView).SelectedItem as IrradianceListItem;
                string Row = RowSelected1.LineNumber.ToString();
                string SelectedRow = SelectedListItem.LineNumber.ToString();
                // The line number goes through its text form, so it must be whole: 3.0 prints as
                // "3" and parses. A fractional number throws and is logged.
                int rowCount = int.Parse(Row);
                // A holder for the parsed value before it is copied into the table row; it is
                // never added to the table.
                IrradianceListItem item = new IrradianceListItem();
                if (e.Cell.Column.UniqueName == "RampTime")
                {
                    double RampTime;
                    // Parsing uses the invariant culture, so the decimal separator is a dot. If
                    // parsing fails, TryParse leaves 0 in the out variable, which is within range
                    // and gets stored.
                    double.TryParse(e.NewValue.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out RampTime);
                    // Example: 70000 exceeds 65535, so the cell is flagged with "RampTime: Out of
                    // Range" and the row keeps its old value.
                    if ((RampTime >= 0 && RampTime <= 65535))
                    {
                        item.RampTime = RampTime;
                        IrradianceListItems[rowCount - 1].RampTime = item.RampTime;
                    }
                    else
                    {
                        e.IsValid = false;
                        e.ErrorMessage = "RampTime: Out of Range";

                    }
                }
                if (e.Cell.Column.UniqueName == "RampIrradiance")
                {
                    double RampIrradiance;
                    double.TryParse(e.NewValue.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out RampIrradiance);
                    // Both irradiance columns allow 0 to 1999 inclusive, so 1999 is accepted and
                    // 2000 is flagged.
                    if ((RampIrradiance >= 0 && RampIrradiance <= 1999))
                    {
                        item.RampIrradiance = RampIrradiance;
                        IrradianceListItems[rowCount - 1].RampIrradiance = item.RampIrradiance;
                    }
                    else
                    {
                        e.IsValid = false;
                        e.ErrorMessage = "RampIrradiance: Out of Range";

                    }
                }

                if (e.Cell.Column.UniqueName == "RampTemperature")
                {
                    double RampTemperature;
                    double.TryParse(e.NewValue.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out RampTemperature);
                    // Both temperature columns allow -100 to 100 inclusive.
                    if ((RampTemperature >= -100 && RampTemperature <= 100))
                    {
                        item.RampTemperature = RampTemperature;
                        IrradianceListItems[rowCount - 1].RampTemperature = item.RampTemperature;
                    }
                    else
                    {
                        e.IsValid = false;
                        e.ErrorMessage = "RampTemperature: Out of Range";

                    }
                }

                if (e.Cell.Column.UniqueName == "DwellTime")
                {
                    double DwellTime;
                    double.TryParse(e.NewValue.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out DwellTime);
                    if ((DwellTime >= 0 && DwellTime <= 65535))
                    {
                        item.DwellTime = DwellTime;
                        IrradianceListItems[rowCount - 1].DwellTime = item.DwellTime;
                    }
                    else
                    {
                        e.IsValid = false;
                        e.ErrorMessage = "DwellTime: Out of Range";

                    }
                }

                if (e.Cell.Column.UniqueName == "DwellIrradiance")
                {
                    double DwellIrradiance;
                    double.TryParse(e.NewValue.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out DwellIrradiance);
                    if ((DwellIrradiance >= 0 && DwellIrradiance <= 1999))
                    {
                        item.DwellIrradiance = DwellIrradiance;
                        IrradianceListItems[rowCount - 1].DwellIrradiance = item.DwellIrradiance;
                    }
                    else
                    {
                        e.IsValid = false;
                        e.ErrorMessage = "DwellIrradiance: Out of Range";

                    }
                }

                if (e.Cell.Column.UniqueName == "DwellTemperature")
                {
                    double DwellTemperature;
                    double.TryParse(e.NewValue.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out DwellTemperature);
                    if ((DwellTemperature >= -100 && DwellTemperature <= 100))
                    {
                        item.DwellTemperature = DwellTemperature;
                        IrradianceListItems[rowCount - 1].DwellTemperature = item.DwellTemperature;
                    }
                    else
                    {
                        e.IsValid = false;
                        e.ErrorMessage = "DwellTemperature: Out of Range";

                    }
                }

                if (e.Cell.Column.UniqueName == "GoToLine")
                {
                    double GoToLine;
                    double.TryParse(e.NewValue.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out GoToLine);
                    // GoToLine is stored without a range check. Whether a target is usable is
                    // decided only when OnPlotCommand processes the step.
                    item.GoToLine = GoToLine;
                    IrradianceListItems[rowCount - 1].GoToLine = item.GoToLine;
                }

                if (e.Cell.Column.UniqueName == "RepeatCycles")
                {
                    double RepeatCycles1;
                    double RepeatCycles;
                    // RepeatCycles is kept as a double. A fractional count such as 2.5 is stored
                    // as is and later compared with whole-number loop counters.
                    double.TryParse(e.NewValue.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out RepeatCycles1);
                    RepeatCycles = RepeatCycles1;
                    item.RepeatCycles = RepeatCycles;
                    IrradianceListItems[rowCount - 1].RepeatCycles = item.RepeatCycles;
                }

                var masterData = IrradianceListItems;
                // The replot runs after every edit that reaches this point, including rejected
                // ones, because the out-of-range branches fall through to here.
                OnPlotCommand();
            }
            catch (Exception ex)
            {
                Logger.Log(LogSeverity.Debug, ex.Message);

            }
        }

        /// <summary>
        /// Builds curve breakpoints from the step table, three per step, with a step drawn
        /// RepeatCycles times when that count is above 1. Unlike OnPlotCommand, it never looks at
        /// GoToLine. Times run forward from step to step using the running totals declared below.
        /// </summary>
        private void CreateGraph()
        {
            IrradianceGraphParamsCollection.Clear();
            IrradianceGraphParamsCollection.Add(new IrradianceListGraphParams()
            {
                Irradiance = InitialIrradiance,
                Time = 0,
                Temperature = InitialTemperature
            }
            );
            // Running totals carried across steps. Time is where the current ramp ends and
            // DwellTime is where its dwell ends; a later step starts from the previous DwellTime.
            double RampTime = 0, Time = 0, DwellTime = 0;
            foreach (var item in IrradianceListItems)
            {
                double RepeatCycles = item.RepeatCycles;
                double GoToLine = item.GoToLine;
             
                
                
                    {

                        if (RepeatCycles <= 1)
                        {
                            double line = item.LineNumber;
                            if (line == 1)
                            {
                                Time = item.RampTime;
                                DwellTime = Time + item.DwellTime;
                            }
                            else
                            {
                                // Example: step 1 with ramp 10 and dwell 20 gives Time 10 and
                                // DwellTime 30. Step 2 with ramp 5 and dwell 15 then gives Time 5
                                // + 30 = 35 and DwellTime 50.
                                RampTime = item.RampTime;
                                for (int i = 1; i < line; i++)
                                {
                                    {
                                        {
                                            Time = RampTime + DwellTime;
                                            RampTime = Time;
                                            DwellTime = RampTime + item.DwellTime;
                                        }
                                    }

                                    i++;
                                }
                            }

                            // Each drawn step adds three points: the ramp values at the ramp end,
                            // a jump to the dwell values at that same time, and the dwell values
                            // again at the dwell end. This draws a slope, a vertical step and a
                            // flat hold.
                            IrradianceGraphParamsCollection.Add(new IrradianceListGraphParams()
                            {
                                Irradiance = item.RampIrradiance,
                                Time = Time,
                                Temperature = item.RampTemperature

                            }
                            );
                            IrradianceGraphParamsCollection.Add(new IrradianceListGraphParams()
                            {
                                Irradiance = item.DwellIrradiance,
                                Time = Time,
                                Temperature = item.DwellTemperature

                            }
                            );
                            IrradianceGraphParamsCollection.Add(new IrradianceListGraphParams()
                            {
                                Irradiance = item.DwellIrradiance,
                                Time = DwellTime,
                                Temperature = item.DwellTemperature
                            }
                            );
                        }
                        else
                        {
                            for (int i = 1; i <= RepeatCycles; i++)
                            {
                                double line = item.LineNumber;
                                if (line == 1)
                                {
                                    RampTime = item.RampTime;
                                    if (i == 1)
                                    {
                                        Time = RampTime;
                                        DwellTime = Time + item.DwellTime;
                                    }
                                    else
                                    {
                                        Time = RampTime + DwellTime;
                                        RampTime = Time;
                                        DwellTime = Time + item.DwellTime;
                                    }
                                }
                                else
                                {
                                    RampTime = item.RampTime;
                                    for (int j = 1; j < line; j++)
                                    {
                                        if (i == 1)
                                        {
                                            Time = RampTime + DwellTime;
                                            RampTime = Time;
                                            DwellTime = RampTime + item.DwellTime;
                                        }
                                        else
                                        {
                                            Time = RampTime + DwellTime;
                                            RampTime = Time;
                                            DwellTime = RampTime + item.DwellTime;
                                        }
                                        j++;
                                    }
                                }
                                IrradianceGraphParamsCollection.Add(new IrradianceListGraphParams()
                                {
                                    Irradiance = item.RampIrradiance,
                                    Time = Time,
                                    Temperature = item.RampTemperature

                                }
                                );
                                IrradianceGraphParamsCollection.Add(new IrradianceListGraphParams()
                                {
                                    Irradiance = item.DwellIrradiance,
                                    Time = Time,
                                    Temperature = item.DwellTemperature

                                }
                                );
                                IrradianceGraphParamsCollection.Add(new IrradianceListGraphParams()
                                {
                                    Irradiance = item.DwellIrradiance,
                                    Time = DwellTime,
                                    Temperature = item.DwellTemperature
                                }
                                );
                            }

                        }

                    }
                }
            
        }

        /// <summary>
        /// Rebuilds the plotted breakpoints from the step table. It starts with a time-0 point at
        /// the initial irradiance and temperature, then adds three points for each drawn step, with
        /// time accumulating in TimePlusDweel so each ramp starts where the previous dwell ended.
        /// Steps with RepeatCycles above 1 are replayed from their go-to line, or rejected with an
        /// alert. Finally, the result is published for saving.
        /// </summary>
        private void OnPlotCommand()
        {

            try
            {

                // OldGoToLine holds the last accepted go-to target and ThisGoToLine the line that
                // set it, so a later step can only jump to a higher target.
                double OldGoToLine = 0;
                double ThisGoToLine = 0;
                double LineToRepeat = 0;
                double Time = 0;
                double TimePlusDweel = 0;
                // Reset for every step and set only when that step's go-to is accepted. A
                // repeating step without an accepted go-to takes the alert branch, so repeating
                // needs a go-to.
                bool calculated = false;
                IrradianceGraphParamsCollection.Clear();

                IrradianceGraphParamsCollection.Add(new IrradianceListGraphParams()
                {
                    Irradiance = InitialIrradiance,
                    Time = 0,
                    Temperature = InitialTemperature
                }
                );
                foreach (var item in IrradianceListItems)
                {

                    double RepeatCount = item.RepeatCycles;
                    double HappensBetween = item.GoToLine;
                    calculated = false;
                    // A go-to is accepted when its target is above the last accepted target,
                    // differs from the line that set it, and is not the step's own line. Example:
                    // step 4 with GoToLine 2 is accepted (2 > 0). A later step 6 with GoToLine 2
                    // is then rejected, because 2 is not above 2.
                    if (item.GoToLine > OldGoToLine && item.GoToLine != ThisGoToLine && item.GoToLine != item.LineNumber)
                    {
                        OldGoToLine = item.GoToLine;
                        ThisGoToLine = item.LineNumber;
                        calculated = true;
                    }
                   

                    // Steps with RepeatCycles of 0 or 1, and every step when no repeat is set, are
                    // drawn once after the previous dwell end.
                    if (RepeatCount <= 1)
                    {
                        // LineNumber goes through its text form, so it must be a whole number for
                        // int.Parse to succeed.
                        int thisLineNumber = int.Parse(item.LineNumber.ToString());
                        if (thisLineNumber == 1)
                        {
                            Time = item.RampTime;

                            TimePlusDweel = Time + item.DwellTime;
                        }
                        else
                        {
                            // With rows numbered by index, IrradianceListItems[thisLineNumber - 1]
                            // is the current step itself. Example: step 1 with ramp 10 and dwell
                            // 20 ends at 30; step 2 with ramp 5 and dwell 15 gets Time 35 and
                            // TimePlusDweel 50.
                            Time = item.RampTime + TimePlusDweel;
                            TimePlusDweel = Time + IrradianceListItems[thisLineNumber - 1].DwellTime;
                        }


                        // The same three-point shape as in CreateGraph: ramp end, jump to the
                        // dwell values at the same time, then dwell end.
                        IrradianceGraphParamsCollection.Add(new IrradianceListGraphParams()
                        {
                            Irradiance = item.RampIrradiance,
                            Time = Time,
                            Temperature = item.RampTemperature

                        }
                        );
                        IrradianceGraphParamsCollection.Add(new IrradianceListGraphParams()
                        {
                            Irradiance = item.DwellIrradiance,
                            Time = Time,
                            Temperature = item.DwellTemperature

                        }
                        );

                        IrradianceGraphParamsCollection.Add(new IrradianceListGraphParams()
                        {

                            Irradiance = item.DwellIrradiance,
                            Time = TimePlusDweel,
                            Temperature = item.DwellTemperature
                        }
                        );
                    }
                    else
                    {
                        // Only a step whose go-to passed the check above is expanded here.
                        if (calculated)
                        {
                            int i = IrradianceListItems.IndexOf(item);
                            if (i == 0)
                            {
                                Time = item.RampTime;
                                TimePlusDweel = Time + item.DwellTime;
                                IrradianceGraphParamsCollection.Add(new IrradianceListGraphParams()
                                {
                                    Irradiance = item.RampIrradiance,
                                    Time = Time,
                                    Temperature = item.RampTemperature

                                });
                                IrradianceGraphParamsCollection.Add(new IrradianceListGraphParams()
                                {
                                    Irradiance = item.DwellIrradiance,
                                    Time = Time,
                                    Temperature = item.DwellTemperature

                                });

                                IrradianceGraphParamsCollection.Add(new IrradianceListGraphParams()
                                {

                                    Irradiance = item.DwellIrradiance,
                                    Time = TimePlusDweel,
                                    Temperature = item.DwellTemperature
                                });
                            }
                            // Example, traced through the loops below: step 4 with GoToLine 2 and
                            // RepeatCycles 3 draws row 4, then rows 2, 3, 4, then rows 2, 3, 4
                            // again. Each row continues from the previous dwell end.
                            if (i > 0)
                            {
                                int thisLineNumber = int.Parse(item.LineNumber.ToString());
                                int thisGoToLine = int.Parse(item.GoToLine.ToString());


                                // For passes after the first, the target branch below decrements
                                // x. The next iteration then runs at the same count and replays
                                // the rows after the target, so each count from 2 up draws the
                                // target and then the rest of the range.
                                for (int x = 1; x <= RepeatCount; x++)// repeat counter
                                {
                                    // The cursor thisLineNumber is set to the go-to target at the
                                    // end of each range replay. This branch therefore opens every
                                    // pass after the first by drawing the target row after the
                                    // running time.
                                    if (thisLineNumber == thisGoToLine)
                                    {
                                        double RampTime = item.RampTime;
                                        if (x == 1)
                                        {
                                            Time = IrradianceListItems[thisLineNumber - 1].RampTime;
                                            TimePlusDweel = Time + IrradianceListItems[thisLineNumber - 1].DwellTime;
                                        }
                                        else
                                        {
                                            Time = IrradianceListItems[thisLineNumber - 1].RampTime + TimePlusDweel;
                                            TimePlusDweel = Time + IrradianceListItems[thisLineNumber - 1].DwellTime;
                                            x--;
                                        }


                                        IrradianceGraphParamsCollection.Add(new IrradianceListGraphParams()
                                        {
                                            Irradiance = IrradianceListItems[thisLineNumber - 1].RampIrradiance,
                                            Time = Time,
                                            Temperature = IrradianceListItems[thisLineNumber - 1].RampTemperature

                                        }
                                        );
                                        IrradianceGraphParamsCollection.Add(new IrradianceListGraphParams()
                                        {
                                            Irradiance = IrradianceListItems[thisLineNumber - 1].DwellIrradiance,
                                            Time = Time,
                                            Temperature = IrradianceListItems[thisLineNumber - 1].DwellTemperature

                                        }
                                        );
                                        IrradianceGraphParamsCollection.Add(new IrradianceListGraphParams()
                                        {

                                            Irradiance = IrradianceListItems[thisLineNumber - 1].DwellIrradiance,
                                            Time = TimePlusDweel,
                                            Temperature = IrradianceListItems[thisLineNumber - 1].DwellTemperature
                                        }
                                        );
                                        // Moves the cursor back to this step, so the next
                                        // iteration takes the range-replay branch.
                                        thisLineNumber = int.Parse(item.LineNumber.ToString());

                                    }
                                    else
                                    {
                                        double RampTime = item.RampTime;
                                        // Walks k from the go-to target toward this line. Both k
                                        // and the cursor are also moved inside the body, so which
                                        // rows get drawn depends on the two together.
                                        for (int k = int.Parse(HappensBetween.ToString()); k <= thisLineNumber; k++)
                                        {
                                            {
                                                // On the first pass, the row under the cursor, which
                                                // starts as this step, is drawn once after the
                                                // running time.
                                                if (x == 1)
                                                {
                                                    Time = IrradianceListItems[thisLineNumber - 1].RampTime + TimePlusDweel;
                                                    TimePlusDweel = Time + IrradianceListItems[thisLineNumber - 1].DwellTime;
                                                    IrradianceGraphParamsCollection.Add(new IrradianceListGraphParams()
                                                    {
                                                        Irradiance = IrradianceListItems[thisLineNumber - 1].RampIrradiance,
                                                        Time = Time,
                                                        Temperature = IrradianceListItems[thisLineNumber - 1].RampTemperature

                                                    }
                                                    );
                                                    IrradianceGraphParamsCollection.Add(new IrradianceListGraphParams()
                                                    {
                                                        Irradiance = IrradianceListItems[thisLineNumber - 1].DwellIrradiance,
                                                        Time = Time,
                                                        Temperature = IrradianceListItems[thisLineNumber - 1].DwellTemperature

                                                    }
                                                    );
                                                    IrradianceGraphParamsCollection.Add(new IrradianceListGraphParams()
                                                    {
                                                        Irradiance = IrradianceListItems[thisLineNumber - 1].DwellIrradiance,
                                                        Time = TimePlusDweel,
                                                        Temperature = IrradianceListItems[thisLineNumber - 1].DwellTemperature
                                                    }
                                                    );
                                                }
                                                else
                                                {

                                                    // On later passes the cursor moves to the row after
                                                    // k, and only rows up to this step are drawn. With
                                                    // GoToLine 2 on step 4, k = 2 draws row 3 and k = 3
                                                    // draws row 4.
                                                    thisLineNumber = k + 1;
                                                    Time = IrradianceListItems[thisLineNumber - 1].RampTime + TimePlusDweel;
                                                    TimePlusDweel = Time + IrradianceListItems[thisLineNumber - 1].DwellTime;
                                                    if (thisLineNumber <= item.LineNumber)
                                                    {
                                                        IrradianceGraphParamsCollection.Add(new IrradianceListGraphParams()
                                                        {
                                                            Irradiance = IrradianceListItems[thisLineNumber - 1].RampIrradiance,
                                                            Time = Time,
                                                            Temperature = IrradianceListItems[thisLineNumber - 1].RampTemperature

                                                        }
                                                        );
                                                        IrradianceGraphParamsCollection.Add(new IrradianceListGraphParams()
                                                        {
                                                            Irradiance = IrradianceListItems[thisLineNumber - 1].DwellIrradiance,
                                                            Time = Time,
                                                            Temperature = IrradianceListItems[thisLineNumber - 1].DwellTemperature

                                                        }
                                                        );
                                                        IrradianceGraphParamsCollection.Add(new IrradianceListGraphParams()
                                                        {
                                                            Irradiance = IrradianceListItems[thisLineNumber - 1].DwellIrradiance,
                                                            Time = TimePlusDweel,
                                                            Temperature = IrradianceListItems[thisLineNumber - 1].DwellTemperature
                                                        }
                                                        );
                                                    }
                                                    // Once the cursor reaches or passes this step it is
                                                    // pinned back to this step's line, which lets the
                                                    // checks below end the walk.
                                                    if (thisLineNumber >= item.LineNumber)
                                                    {
                                                        thisLineNumber = int.Parse(item.LineNumber.ToString());

                                                    }

                                                }
                                                if (thisLineNumber > item.LineNumber)
                                                {
                                                    break;
                                                }
                                                if (thisLineNumber < item.LineNumber)
                                                {
                                                    thisLineNumber++;
                                                }
                                                else
                                                {
                                                    thisLineNumber = k++;
                                                }



                                            }
                                        }
                                        // Leaves the cursor on the go-to target, so the next pass
                                        // starts in the target branch.
                                        thisLineNumber = int.Parse(item.GoToLine.ToString());
                                    }

                                }

                            }
                            // Records that a repeating step with an accepted go-to was expanded.
                            canSave = true;


                        }
                        else
                        {
                            // Reached when a repeating step's go-to was not accepted. That step
                            // adds no points in this run.
                            var dialog = new DialogParameters { Content = "Cannot plot line - " + item.LineNumber.ToString() + " as go to line is improper", Owner = Application.Current.MainWindow };
                            RadWindow.Alert(dialog);
                            canSave = false;
                            // Clearing the row's GoToLine and RepeatCycles means the next replot
                            // draws it as a single-pass step instead of alerting again.
                            item.GoToLine = 0;
                            item.RepeatCycles = 0;
                        }
                    }
                }


                // Shares the same instance rather than copying it. Any later Clear of
                // IrradianceGraphParamsCollection, such as the Clear Graph command, also empties
                // what OnSaveGraphCommand reads.
                IrradianceGraphParamsCollectionCopy = IrradianceGraphParamsCollection;


            }
            catch (Exception ex1)
            {
                // Exceptions go back to the caller unchanged. The cell-validation and delete paths
                // log them, and the file-load path shows its generic read alert.
                throw;
            }

            
        }



        /// <summary>
        /// With a row selected, adds a default row and selects it, numbered one past the row before
        /// it. With no row selected, the CanAddRow toggle decides whether a row is inserted at the
        /// top. Errors are logged rather than shown.
        /// </summary>
        public void OnInsertStepCommand()
        {
            try
            {

                var item = View;
                if ((View.IrradianceListEditor.SelectedItem as IrradianceListItem) != null)
                {
                    int index = IrradianceListItems.IndexOf(View.IrradianceListEditor.SelectedItem as IrradianceListItem);
                    int insertIndex;
                    // Both branches place the new row at the end of the table. For example,
                    // selecting row 2 of 5 gives index 1 and insertIndex 5.
                    if (IrradianceListItems.Count <= (index + 1))
                    {
                        insertIndex = index + 1;
                    }
                    else
                    {
                        insertIndex = IrradianceListItems.Count;

                    }
                    IrradianceListItems.Insert(insertIndex, new IrradianceListItem());
                    // The new row's number is one more than the row before it, which keeps
                    // LineNumber equal to index + 1 when inserting at the end.
                    IrradianceListItems[insertIndex].LineNumber = IrradianceListItems[insertIndex - 1].LineNumber + 1;
                    View.IrradianceListEditor.SelectedItem = IrradianceListItems[insertIndex];
                    SelectedListItem = IrradianceListItems[insertIndex];
                    CanAddRow = false;
                }
                else
                {
                    // With nothing selected, the first press inserts at the top and renumbers
                    // every row 1 to n. A second press with still nothing selected only resets
                    // CanAddRow, so presses alternate between inserting and doing nothing.
                    if (!CanAddRow)
                    {
                        IrradianceListItems.Insert(0, new IrradianceListItem());
                        IrradianceListItems[0].LineNumber = 1;
                        foreach (var row in IrradianceListItems)
                        {
                            row.LineNumber = IrradianceListItems.IndexOf(row) + 1;
                        }
                        View.IrradianceListEditor.SelectedItem = IrradianceListItems[0];
                        SelectedListItem = IrradianceListItems[0];
                        CanAddRow = true;
                    }
                    else
                    {
                        CanAddRow = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(LogSeverity.Debug, ex.Message);
            }
        }
        /// <summary>
        /// Removes the selected row. If it has a go-to, the user is asked first, and on Yes
        /// OnConfirmationWindowClosed removes it and also clears every row's go-to and repeat
        /// count. A row without a go-to is removed at once by delete(). Errors are logged.
        /// </summary>
        private void OnDeleteStepCommand()
        {
            try
            {

                if ((View.IrradianceListEditor.SelectedItem as IrradianceListItem) != null)
                {
                    if (IrradianceListItems.Contains(View.IrradianceListEditor.SelectedItem as IrradianceListItem))
                    {
                        if ((View.IrradianceListEditor.SelectedItem as IrradianceListItem).GoToLine != 0)
                        {
                            var dialog = new DialogParameters();
                            string conformationMessage = "Selected Line Contains Repeat Cycles with GoToLine." + Environment.NewLine + "Do you Want to Remove the goto and cycles and continue...";
                            dialog.Content = conformationMessage;
                            dialog.OkButtonContent = "Yes";
                            dialog.CancelButtonContent = "No";
                            //Binding multiple events
                            dialog.Closed += dialog.Closed + OnConfirmationWindowClosed;
                            dialog.Owner = Application.Current.MainWindow;
                            RadWindow.Confirm(dialog);
                        }
                        else
                        {
                            delete();
                        }
                    }


                    // Replots whenever a row was selected, which covers the direct delete. The
                    // confirmed path replots again inside its own handler.
                    OnPlotCommand();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(LogSeverity.Debug, ex.Message);
            }
        }
        /// <summary>
        /// Runs when the delete confirmation closes. On Yes it removes the selected row and
        /// renumbers the rest. It resets GoToLine and RepeatCycles on every remaining row, as the
        /// dialog text says, and then replots.
        /// </summary>
        private void OnConfirmationWindowClosed(object sender, WindowClosedEventArgs e)
        {
            try
            {

                if (e.DialogResult.GetValueOrDefault())
                {
                    // Index 0 is changed to 1, so removing the first row selects the new first
                    // row. Otherwise the selection moves to the row above; removing index 3
                    // selects index 2.
                    int index = IrradianceListItems.IndexOf(View.IrradianceListEditor.SelectedItem as IrradianceListItem);
                    if (index == 0)
                    {
                        index = 1;
                    }

                    IrradianceListItems.Remove(View.IrradianceListEditor.SelectedItem as IrradianceListItem);

                    if (IrradianceListItems.Count > 0)
                    {
                        View.IrradianceListEditor.SelectedItem = IrradianceListItems[index - 1];
                    }
                    // Renumbering keeps LineNumber equal to index + 1, which the validation and
                    // plot code rely on when they index the table.
                    foreach (var item in IrradianceListItems)
                    {
                        int ind = IrradianceListItems.IndexOf(item);
                        item.LineNumber = ind + 1;
                        item.GoToLine = 0;
                        item.RepeatCycles = 0;
                    }
                    OnPlotCommand();
                }
            }
            catch (Exception)
            {

                // Exceptions go to the dialog's Closed event caller unchanged.
                throw;
            }
        }
        /// <summary>
        /// Same removal, reselection and renumbering as the confirmed path, but other rows keep
        /// their go-to and repeat settings. The caller replots afterward.
        /// </summary>
        private void delete()
        {
            try
            {
                int index = IrradianceListItems.IndexOf(View.IrradianceListEditor.SelectedItem as IrradianceListItem);
                if (index == 0)
                {
                    index = 1;
                }

                IrradianceListItems.Remove(View.IrradianceListEditor.SelectedItem as IrradianceListItem);

                // With the last remaining row removed, the table is empty and the selection is
                // left untouched.
                if (IrradianceListItems.Count > 0)
                {
                    View.IrradianceListEditor.SelectedItem = IrradianceListItems[index - 1];
                }
                foreach (var item in IrradianceListItems)
                {
                    int ind = IrradianceListItems.IndexOf(item);
                    item.LineNumber = ind + 1;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(LogSeverity.Debug, ex.Message);
            }
        }
        /// <summary>
        /// Clears only the plotted points; the step table stays. Because the save reads the same
        /// instance, saving right after this produces no samples until something replots.
        /// </summary>
        private void OnClearGraphCommand()
        {
            {
                IrradianceGraphParamsCollection.Clear();
            }
        }

        /// <summary>
        /// Selects the "Add To Existing Profile" mode, as its radio button does, and locks the
        /// name to the device's currently selected irradiance profile.
        /// </summary>
        private void OnUpdateProfile()
        {
            ProfileWritingModes[0].IsChecked = false;
            ProfileWritingModes[1].IsChecked = true;
            CanEditProfileName = false;
            ProfileName = SelectedDevice.Module.PVSIMDeviceModel.SelectedIrradianceProfileType.Name;
        }
        /// <summary>
        /// Only unlocks the name. Unlike OnUpdateProfile, it leaves the checked ProfileWritingModes
        /// option as it is.
        /// </summary>
        private void OnAddProfile()
        {
            CanEditProfileName = true;
        }
        /// <summary>
        /// Set true by OnPlotCommand after expanding a repeating step with an accepted go-to, and
        /// false after rejecting one.
        /// </summary>
        private bool canSave;

        /// <summary>
        /// Turns the plotted breakpoints into per-time-unit samples, loads them into the device's
        /// PVSIM model and writes them to the selected profile's .irtp file. Under Create New
        /// Profile an existing file is refused with an alert. Under Add To Existing Profile the
        /// user is asked to replace it, handled by OnConfirmation_DialogResult. The window closes
        /// only when a new file is written.
        /// </summary>
        private void OnSaveGraphCommand()
        {
            try
            {

                if (!string.IsNullOrEmpty(ProfileName))
                {
                    // The name is registered before any file check, so it stays in the available
                    // list even if the save is refused later.
                    if (!SelectedDevice.Module.PVSIMDeviceModel.AvailableIrradianceProfileList.Contains(ProfileName))
                    {

                        ProfileName = ProfileName;
                        SelectedDevice.Module.PVSIMDeviceModel.AvailableIrradianceProfileList.Add(ProfileName);
                    }
                }
                string FileName;
                if (!string.IsNullOrEmpty(ProfileName))
                {
                    {
                        IrradianceGraphParamsDetailedCollection.Clear();
                        double Time;
                        int j;
                        // Interpolates between each breakpoint and the one before it. Segments of
                        // zero duration, such as the jump from ramp to dwell values, add no
                        // samples.
                        foreach (var item in IrradianceGraphParamsCollectionCopy)
                        {
                            int index = IrradianceGraphParamsCollectionCopy.IndexOf(item);
                            // Point 0 has no predecessor, so interpolation starts with the segment
                            // from point 0 to point 1.
                            if (index > 0)
                            {

                                double FromIrradiance, ToIrradiance, FromTemparature, ToTemparature, FromTime, ToTime;
                                double IrrInterval = 0;
                                double TempInterval = 0;
                                double TimeInterval = 0;
                                FromTemparature = IrradianceGraphParamsCollectionCopy[index - 1].Temperature;
                                ToTemparature = IrradianceGraphParamsCollectionCopy[index].Temperature;
                                FromIrradiance = IrradianceGraphParamsCollectionCopy[index - 1].Irradiance;
                                ToIrradiance = IrradianceGraphParamsCollectionCopy[index].Irradiance;
                                FromTime = IrradianceGraphParamsCollectionCopy[index - 1].Time;
                                ToTime = IrradianceGraphParamsCollectionCopy[index].Time;
                                TimeInterval = ToTime - FromTime;
                                if (FromTime != ToTime)
                                {

                                    if (FromIrradiance != ToIrradiance)
                                    {
                                        // Slope per time unit. Example: irradiance 100 to 500 over
                                        // 10 units gives 40 per unit.
                                        IrrInterval = (ToIrradiance - FromIrradiance) / TimeInterval;
                                    }
                                    if (FromTemparature != ToTemparature)
                                    {
                                        TempInterval = (ToTemparature - FromTemparature) / TimeInterval;
                                    }
                                    // One sample per whole time unit, at offsets 1 through n from
                                    // the segment start. The start value is not repeated, and the
                                    // last sample lands on the end value: 100 to 500 over 10 gives
                                    // 140, 180 and so on up to 500.
                                    for (int d = 0; d < TimeInterval; d++)
                                    {
                                        IrradianceGraphParamsDetailedCollection.Add(new IrradianceListGraphParams
                                        {
                                            Temperature = Math.Round(FromTemparature + (TempInterval) * (d + 1), 2),
                                            Irradiance = Math.Round(FromIrradiance + (IrrInterval) * (d + 1), 2)
                                        });
                                    }
                                }

                            }
                        }


                        
                        {
                            // The device's sample list and table are replaced completely. Sample
                            // times are renumbered 0, 1, 2 and so on in order, not taken from the
                            // breakpoints.
                            SelectedDevice.Module.PVSIMDeviceModel.PvSimIrradianceGraphParamsCollection.Clear();
                            SelectedDevice.Module.PVSIMDeviceModel.PvsimIrradianceTable.Clear();
                            Time = 0;
                            j = 1;
                            for (int index = 0; index < IrradianceGraphParamsDetailedCollection.Count(); index++)
                            {
                                SelectedDevice.Module.PVSIMDeviceModel.PvSimIrradianceGraphParamsCollection.Add(new PvSimIrradianceGraphParams
                                {
                                    Temperature = IrradianceGraphParamsDetailedCollection[index].Temperature,
                                    Irradiance = IrradianceGraphParamsDetailedCollection[index].Irradiance,
                                    Time = Time
                                });
                                SelectedDevice.Module.PVSIMDeviceModel.PvsimIrradianceTable.Add(new PvsimIrradianceTable
                                {
                                    Stringcount = j,
                                    Irradiance = IrradianceGraphParamsDetailedCollection[index].Irradiance.ToString(),
                                    Temperature = IrradianceGraphParamsDetailedCollection[index].Temperature.ToString(),
                                });
                                j++;
                                Time++;
                            }
                            SelectedDevice.Module.PVSIMDeviceModel.SelectedIrradianceProfileType.IsJustRead = true;
                            // The selected profile type takes the new name here. The file check
                            // below builds its path from this name, not from ProfileName directly.
                            SelectedDevice.Module.PVSIMDeviceModel.SelectedIrradianceProfileType.Name = ProfileName;
                            SelectedDevice.Module.PVSIMDeviceModel.SelectedIrradianceProfileType.IsJustRead = false;
                            FileName = "";
                        }
                    }

                    // Writing needs the device's sample collection and a profile name. The name
                    // was set just above from a non-empty ProfileName.
                    if (SelectedDevice.Module.PVSIMDeviceModel.PvSimIrradianceGraphParamsCollection != null)
                    {
                        if (SelectedDevice.Module.PVSIMDeviceModel.SelectedIrradianceProfileType.Name != null)
                        {


                            string MyDir = FileSavingPath;

                            if (!Directory.Exists(MyDir))
                            {
                                Directory.CreateDirectory(MyDir);
                            }
                            // The .irtp file holds the sampled profile and is separate from the
                            // .irtt step list written by OnSaveListToFileCommand.
                            string filepath = Path.Combine(MyDir, SelectedDevice.Module.PVSIMDeviceModel.SelectedIrradianceProfileType.Name + ".irtp");
                            if (!File.Exists(filepath))
                            {
                                WriteDataToTextFile(filepath, true);
                                // The window closes only after a new file is written. The refused
                                // and replace paths leave it open.
                                View.Close();

                            }
                            else
                            {
                                if (ProfileWritingModes[0].IsChecked == true)
                                {
                                    var dialog = new DialogParameters { Content = "Same Profile Name Already Exists", Owner = View };
                                    RadWindow.Alert(dialog);
                                }
                                else
                                {
                                    // Kept in a field so the confirmation callback can find the
                                    // file after the dialog closes.
                                    ProfilePath = filepath;
                                    string message = "File already exists. Do you want to replace it.";
                                    var dialog = new DialogParameters { Content = message, OkButtonContent = "Yes", CancelButtonContent = "No" };
                                    //Binding multiple events
                                    dialog.Closed += dialog.Closed + OnConfirmation_DialogResult;
                                    dialog.Owner = View;
                                    RadWindow.Confirm(dialog);
                                }
                            }
                        }
                        else
                        {
                            var dialog = new DialogParameters { Content = "Add Profile Name to save", Owner = View };
                            RadWindow.Alert(dialog);
                        }
                    }
                }
                else
                {
                    // Reached when no profile name is set. Nothing is interpolated, loaded into
                    // the device or written in that case.
                    var dialog = new DialogParameters { Content = "Add Profile Name to save", Owner = View };
                    RadWindow.Alert(dialog);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(LogSeverity.Debug, ex.Message);
            }
        }
        /// <summary>
        /// Replaces the profile file only on Yes. The delete matters because WriteDataToTextFile
        /// opens the file in append mode.
        /// </summary>
        private void OnConfirmation_DialogResult(object sender, Telerik.Windows.Controls.WindowClosedEventArgs e)
        {
            if (e.DialogResult.GetValueOrDefault())
            {
                File.Delete(ProfilePath);
               WriteDataToTextFile(ProfilePath, true);
            }
        }
        /// <summary>
        /// Writes the device's sample collection as one irradiance and temperature pair per line,
        /// separated by a space, for example "140 25". Times are not stored, so a line's position
        /// gives its time. The write runs through the application dispatcher, and failures are
        /// logged at debug level.
        /// </summary>
        public void WriteDataToTextFile(string FileName, bool bAppend)
        {
            try{
            Application.Current.Dispatcher.Invoke(() =>
            {
                StreamWriter writer = new StreamWriter(FileName, bAppend);
                StringBuilder builder1 = new StringBuilder();
                foreach (var item in SelectedDevice.Module.PVSIMDeviceModel.PvSimIrradianceGraphParamsCollection)
                {
                    builder1.Append(item.Irradiance);
                    builder1.Append(" ");
                    builder1.Append(item.Temperature);

                    writer.WriteLine(builder1);
                    // Clearing the reused builder stops each line from repeating the pairs written
                    // before it.
                    builder1.Clear();
                }
                // Closing the writer flushes the lines to disk and releases the file for the next
                // save or delete.
                writer.Close();
            }
            );
            }
            catch (Exception ex){
                Logger.Log(LogSeverity.Debug, ex.Message);
			}
        }
    }
}
