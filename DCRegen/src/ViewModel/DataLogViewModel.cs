/*
 * Builds the checklist of SCPI readings offered for data logging and keeps it in step with the
 * list saved on the device. The working list `_SCPI_ToDataLog` comes from the module's measurement
 * table, keeping only rows whose operating mode matches the module's current mode. Construction
 * then reconciles it with `SelectedDevice.SCPI_ToDataLog`. It also fills `LastData_SCPI_ToDataLog`
 * as a snapshot of the device list. The select command copies the working list onto the device;
 * the cancel command puts the snapshot back. Every transfer copies each item into a new
 * `OptionItemDataLog`, so ticking a box in one list never changes another.
 */
using CommunityToolkit.Mvvm.Input;
using DCRegen.Models;
using DCRegen.Utility;
using System;
using System.Linq;
using Telerik.Windows.Controls;
using Telerik.Windows.Diagrams.Core;
using DCRegen.Controls;
namespace DCRegen.ViewModel
{
    public class DataLogViewModel : ViewModelBase
    {
        private DeviceModel _selectedDevice;
        public DeviceModel SelectedDevice
        {
            get => _selectedDevice;
            set
            {
                _selectedDevice = value;
                RaisePropertyChanged("SelectedDevice");
            }
        }

        public ObservableCollectionEx<OptionItemDataLog> _SCPI_ToDataLog
        {
            get; set;
        }

        public ObservableCollectionEx<OptionItemDataLog> LastData_SCPI_ToDataLog
        {
            get; set;
        }

        public RelayCommand SelectChecked_Command
        {
            get;
            set;
        }

        public RelayCommand CancelChecked_Command
        {
            get;
            set;
        }

        /// <summary>
        /// The device must already have its module, measurement table, operating mode and saved
        /// `SCPI_ToDataLog`, because the final call reads all of them. Both collections are created
        /// before that call because it fills them.
        /// </summary>
        public DataLogViewModel(DeviceModel Device)
        {
            SelectedDevice = Device; 
            _SCPI_ToDataLog = new ObservableCollectionEx<OptionItemDataLog>();
            LastData_SCPI_ToDataLog = new ObservableCollectionEx<OptionItemDataLog>();
            SelectChecked_Command = new RelayCommand(() => { OnSelectCheckedCommandClick(); });
            CancelChecked_Command = new RelayCommand(() => { OnCancelCheckedCommandClick(); });

            SCPICommandToLog();
        }

        public void SCPICommandToLog()
        {
            // Rows arrive in table order, and that order is kept through every later copy.
            foreach (var SCPICommand in SelectedDevice.Module.MeasurementsDeviceModel.TableParams)
            {
                // Rows with no operating mode are never offered.
                if (SCPICommand.OpeartingMode != null)
                {
                    // A row matches when its mode text contains the enum name, with underscores
                    // turned into hyphens, ignoring case: `A_B` matches "a-b, c". Because this is
                    // a substring test, a mode whose name sits inside another mode's text matches
                    // that row too. `First` throws if no simulation parameter has the upper-cased
                    // name equal to `CommandName`.
                    if (SCPICommand.OpeartingMode.ToLowerInvariant()
                        .Contains(SelectedDevice.Module.OperatingMode.ModeEnum.ToString().Replace('_', '-').ToLowerInvariant()))
                    {
                        // The table holds the name upper-cased; the log keeps the parameter's own
                        // name, which the live commands it is looked up in carry.
                        _SCPI_ToDataLog.Add(new OptionItemDataLog() { Text = SCPICommand.ScpiCommand.ToUpper(), IsChecked = true, ParamName = SelectedDevice.DeviceParam.SimulationParameter.First(x => x.ParameterName.ToUpper() == SCPICommand.CommandName).ParameterName });
                    }
                }
            }

            // A saved list with the same readings in the same order is kept, while any difference
            // replaces it with the freshly built, all-checked list.
            if (SelectedDevice.SCPI_ToDataLog.Count != _SCPI_ToDataLog.Count
                || !SelectedDevice.SCPI_ToDataLog.Select(x => (x.Text, x.ParamName))
                    .SequenceEqual(_SCPI_ToDataLog.Select(x => (x.Text, x.ParamName))))
            {
                // The saved list is out of date, so it is replaced by the fresh list, all ticked.
                SelectedDevice.SCPI_ToDataLog.Clear();
                _SCPI_ToDataLog.ForEach(x =>
                {
                    SelectedDevice.SCPI_ToDataLog.Add(new OptionItemDataLog() { ParamName = x.ParamName, IsChecked = x.IsChecked, Text = x.Text });
                });

                // The snapshot is taken after the replacement, so cancel returns to the fresh
                // list.
                LastData_SCPI_ToDataLog.Clear();
                SelectedDevice.SCPI_ToDataLog.ForEach(x =>
                {
                    LastData_SCPI_ToDataLog.Add(new OptionItemDataLog() { ParamName = x.ParamName, IsChecked = x.IsChecked, Text = x.Text });
                });
            }
            else
            {
                // The saved list matches, so its tick states win. Both the snapshot and the
                // working list are rebuilt from it, and the user sees their earlier choices.
                LastData_SCPI_ToDataLog.Clear();
                SelectedDevice.SCPI_ToDataLog.ForEach(x =>
                {
                    LastData_SCPI_ToDataLog.Add(new OptionItemDataLog() { ParamName = x.ParamName, IsChecked = x.IsChecked, Text = x.Text });
                });

                _SCPI_ToDataLog.Clear();
                SelectedDevice.SCPI_ToDataLog.ForEach(x =>
                {
                    _SCPI_ToDataLog.Add(new OptionItemDataLog() { ParamName = x.ParamName, IsChecked = x.IsChecked, Text = x.Text });
                });
            }

        }

        /// <summary>
        /// Commits the working list. The snapshot is not refreshed, so a later cancel in the same
        /// instance still returns to the construction-time state.
        /// </summary>
        private void OnSelectCheckedCommandClick()
        {
            SelectedDevice.SCPI_ToDataLog.Clear();
            _SCPI_ToDataLog.ForEach(x =>
            {
                SelectedDevice.SCPI_ToDataLog.Add(new OptionItemDataLog() { ParamName = x.ParamName, IsChecked = x.IsChecked , Text = x.Text});
            });
        }

        /// <summary>
        /// Discards edits by rebuilding the device list from the snapshot. The working list is left
        /// as edited.
        /// </summary>
        private void OnCancelCheckedCommandClick()
        {
            SelectedDevice.SCPI_ToDataLog.Clear();
            LastData_SCPI_ToDataLog.ForEach(x =>
            {
                SelectedDevice.SCPI_ToDataLog.Add(new OptionItemDataLog() { ParamName = x.ParamName, IsChecked = x.IsChecked, Text = x.Text });
            });
        }
    }


}
