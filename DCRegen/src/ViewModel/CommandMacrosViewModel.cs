/*
 * Backs a command macro editor whose rows are commands objects with a ScpiCommand text. The rows
 * can be loaded from and saved to a text file one row per line, edited by insert, insert-below,
 * delete and move, and sent to SelectedDevice's communication service. Rows are sent one at a time
 * (Step or the Enter key) or as a whole pass (Run), and Run can repeat passes until aborted.
 * CommandItems holds the live rows and CommandItems_Saved the texts last read or written. Every
 * change to CommandItems compares the two and adds or removes a trailing '*' on SelectedFileName.
 * Rows starting with '#' are directives handled here (#DELAY, #STOP, #READ, #WRITE, #PROMPT,
 * #INPUT, #SAVE, plus #HALT during a run). Other rows go to the device through
 * SendCommandMacroToDevice. CommandListBox must be assigned before the edit, step or run commands
 * are used, because those methods read its current cell and items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Diagrams.Core;
using CommunityToolkit.Mvvm.Input;
using DCRegen.Models;
using DCRegen.Properties;
using DCRegen.Views;
using Application = System.Windows.Application;
using MessageBox = Telerik.Windows.Controls.RadWindow;

#pragma warning disable IDE1006 // Naming Styles

namespace DCRegen.ViewModel
{
    public class CommandMacrosViewModel : ViewModelBase
    {
        /// <summary>
        /// Set by a "#STOP" row. While true, #READ, #WRITE and #SAVE follow their command with a
        /// "syst:error?" query, and SendCommand returns false on a non-empty result. RunCommandList
        /// clears it at the start of each pass. SendCommand clears it on each call only while
        /// IsControlsEnabled is true, that is, outside a run.
        /// </summary>
        bool bStopOnError = false;
        public RelayCommand<string> NewFileCommand { get; set; }

        public RelayCommand<string> OpenFileCommand { get; set; }

        public RelayCommand<string> SaveCommand { get; set; }

        public RelayCommand<string> SaveAsCommand { get; set; }

        public RelayCommand<string> RunCommand { get; set; }

        public RelayCommand<string> StepCommand { get; set; }

        public RelayCommand<string> AbortCommand { get; set; }

        public RelayCommand<string> MoveUpCommand { get; set; }

        public RelayCommand<string> MoveDownCommand { get; set; }
        /// <summary>
        /// The commands argument of these three commands reaches the handlers, but they locate the
        /// row from CommandListBox's current cell instead.
        /// </summary>
        public RelayCommand<commands> InsertCommand { get; set; }
        public RelayCommand<commands> DeleteCommand { get; set; }
        public RelayCommand<commands> InsertBelowCommand { get; set; }

        private RelayCommand<object> _enterKeyCommand;

        public RelayCommand<object> EnterKeyCommand
        {
            get => _enterKeyCommand;
            set
            {
                if (_enterKeyCommand != value)
                {
                    _enterKeyCommand = value;
                    OnPropertyChanged("EnterKeyCommand");
                }
            }
        }
        /// <summary>
        /// The live rows, in execution order. Only the collection created in the constructor has
        /// CommandItems_CollectionChanged attached; a collection assigned through this setter does
        /// not.
        /// </summary>
        private ObservableCollection<commands> _commandItems;
        public ObservableCollection<commands> CommandItems
        {
            get => _commandItems;
            set
            {
                if (_commandItems != value)
                {
                    _commandItems = value;
                    OnPropertyChanged("CommandItems");
                }
            }
        }
        /// <summary>
        /// Snapshot of the row texts taken after each open, save and save-as.
        /// UpdateFileName_OnDataChange compares it with CommandItems position by position.
        /// </summary>
        private ObservableCollection<string> _commandItems_Saved;
        public ObservableCollection<string> CommandItems_Saved
        {
            get => _commandItems_Saved;
            set
            {
                if (_commandItems_Saved != value)
                {
                    _commandItems_Saved = value;
                    OnPropertyChanged("CommandItems_Saved");
                }
            }
        }
        /// <summary>
        /// The row SendCommand sends. RunCommandList sets it to each item in turn, and
        /// SelectNextCommand moves it forward after every send.
        /// </summary>
        private commands _selectedCommand;
        public commands SelectedCommand
        {
            get => _selectedCommand;
            set
            {
                if (_selectedCommand != value)
                {
                    _selectedCommand = value;
                    OnPropertyChanged("SelectedCommand");
                }
            }
        }
        private bool _loop;

        /// <summary>
        /// Full path of the open macro file, or "Untitled" when no file has been opened or saved.
        /// </summary>
        private string _selectedFile;
        public string SelectedFile
        {
            get => _selectedFile;
            set
            {
                // Assigning the same path again changes nothing, so a '*' already on
                // SelectedFileName is kept in that case.
                if (_selectedFile != value)
                {
                    _selectedFile = value;
                    OnPropertyChanged("SelectedFile");

                    // The displayed name is the text after the last backslash. For example,
                    // "C:\macros\psu.txt" splits into ["C:", "macros", "psu.txt"] and yields
                    // "psu.txt". A value without a backslash, such as "Untitled", is used whole.
                    // Either way the new name has no '*'.
                    if (_selectedFile.Contains("\\"))
                    {
                        var fileName = _selectedFile.Split("\\");
                        SelectedFileName = fileName[^1];
                    }
                    else
                    {
                        SelectedFileName = _selectedFile;
                    }
                }
            }
        }


        /// <summary>
        /// Name shown for the file. A trailing '*' means the rows differ from CommandItems_Saved.
        /// </summary>
        private string _selectedFileName;
        public string SelectedFileName
        {
            get => _selectedFileName;
            set
            {
                if (_selectedFileName != value)
                {
                    _selectedFileName = value;
                    OnPropertyChanged("SelectedFileName");
                }
            }
        }
        /// <summary>
        /// Holds the last non-empty value read from the device by a query. A query that returns no
        /// value leaves it unchanged.
        /// </summary>
        private string _responseString;
        public string ResponseString
        {
            get => _responseString;
            set
            {
                if (_responseString != value)
                {
                    _responseString = value;
                    OnPropertyChanged("ResponseString");
                }
            }
        }
        /// <summary>
        /// When true, OnExecuteRun repeats passes. A failed plain-row send during a run sets it
        /// back to false.
        /// </summary>
        public bool Loop
        {
            get => _loop;
            set
            {
                if (_loop != value)
                {
                    _loop = value;
                    OnPropertyChanged("Loop");
                }
            }
        }
        private int newEntryIndex = 1;
        /// <summary>
        /// Command prefix taken from the last "#INPUT" row. OnClosed later sends it together with
        /// the value typed into the prompt.
        /// </summary>
        private string inputCommand = string.Empty;
        private static CommandMacros view;


        /// <summary>
        /// False while OnExecuteRun is working. SendCommand also reads it to tell a single step
        /// from a run.
        /// </summary>
        private bool _isControlsEnabled;
        public bool IsControlsEnabled
        {
            get => _isControlsEnabled;
            set
            {
                if (_isControlsEnabled != value)
                {
                    _isControlsEnabled = value;
                    OnPropertyChanged("IsControlsEnabled");
                }
            }
        }
        /// <summary>
        /// Set by Abort and cleared at the start of each Run. RunCommandList checks it before each
        /// row, and OnExecuteRun checks it between passes.
        /// </summary>
        private bool _aborted;
        public bool Aborted
        {
            get => _aborted;
            set
            {
                if (_aborted != value)
                {
                    _aborted = value;
                    RaisePropertyChanged("Aborted");
                }
            }
        }
        /// <summary>
        /// When true, plain rows whose send returns a non-empty error message raise an alert, and
        /// SendCommand returns false.
        /// </summary>
        private bool _errorCheck;
        public bool ErrorCheck
        {
            get => _errorCheck;
            set
            {
                if (_errorCheck != value)
                {
                    _errorCheck = value;
                    RaisePropertyChanged("ErrorCheck");
                }
            }
        }
        /// <summary>
        /// Supplies the CommunicationService used for every Read, Write and WriteCommand call.
        /// </summary>
        private DeviceModel _selectedDevice;
        public DeviceModel SelectedDevice
        {
            get =>_selectedDevice;
            set {_selectedDevice = value;}
        }
        /// <summary>
        /// The grid showing CommandItems. Insert, delete and move find their target row through its
        /// CurrentCellInfo.Item.
        /// </summary>
        public RadGridView CommandListBox;
        public CommandMacrosViewModel(DeviceModel Device)
        {
            // The device is stored first because every send goes through
            // SelectedDevice.CommunicationService.
            SelectedDevice = Device;
            IsControlsEnabled = true;
            
            CommandItems = new ObservableCollection<commands>();
            // The handler is attached before the first row is added. That Add runs
            // UpdateFileName_OnDataChange, but SelectedFileName is still null then, so nothing is
            // marked.
            CommandItems.CollectionChanged += CommandItems_CollectionChanged;
            CommandItems_Saved = new ObservableCollection<string>();
            // The list starts with one placeholder row. After SelectedFile is set below, the name
            // reads "Untitled" without a '*', even though CommandItems_Saved is empty.
            CommandItems.Add(new commands(this) { ScpiCommand = "NewEntry" });

            //FileHandling
            NewFileCommand = new RelayCommand<string>((param) => { OnExecuteNew(); }, (param) => { return CanExecuteNewCommand(); });
            // Each CanExecute method used here returns true, so none of these commands is disabled
            // through CanExecute.
            OpenFileCommand = new RelayCommand<string>((param) => { OnExecuteOpen(); }, (param) => { return CanExecuteOpenCommand(); });
            SaveCommand = new RelayCommand<string>((param) => { OnExecuteSave(); }, (param) => { return CanExecuteSaveCommand(); });
            SaveAsCommand = new RelayCommand<string>((param) => { OnExecuteSaveAs(); }, (param) => { return CanExecuteSaveAsCommand(); });

            RunCommand = new RelayCommand<string>((param) => { OnExecuteRun(); }, (param) => { return CanExecuteRunCommand(); });
            AbortCommand = new RelayCommand<string>((param) => { OnExecuteAbort(); }, (param) => { return CanExecuteAbortCommand(); });
            MoveUpCommand = new RelayCommand<string>((param) => { OnExecuteMoveUp(); }, (param) => { return CanExecuteMoveUpCommand(); });
            MoveDownCommand = new RelayCommand<string>((param) => { OnExecuteMoveDown(); }, (param) => { return CanExecuteMoveDownCommand(); });
            StepCommand = new RelayCommand<string>((param) => { OnExecuteStepCommand(); }, (param) => { return CanExecuteStepCommand(); });
            InsertCommand = new RelayCommand<commands>((commandArgument) => { OnInsertCommand(commandArgument); }, (commandArgument) => { return CanInsertCommand(commandArgument); });
            InsertBelowCommand = new RelayCommand<commands>((commandArgument) => { OnInsertBelowCommand(commandArgument); }, (commandArgument) => { return CanInsertBelowCommand(commandArgument); });
            DeleteCommand = new RelayCommand<commands>((commandArgument) => { OnDeleteCommand(commandArgument); }, (commandArgument) => { return CanDeleteCommand(commandArgument); });
            // Enter on the command list sends the current row and moves to the next, as Step does.
            EnterKeyCommand = new RelayCommand<object>((param) => { OnExecuteStepCommand(); });
            // On a fresh instance SelectedFile is still null here, so the display name always
            // becomes "Untitled".
            if (SelectedFile == null)
            {
                SelectedFile = "Untitled";
            }
        }

        /// <summary>
        /// Runs on every add, remove, insert or clear of the CommandItems collection created in the
        /// constructor.
        /// </summary>
        private void CommandItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateFileName_OnDataChange();
        }
        /// <summary>
        /// Decides whether the rows match the last saved snapshot and marks the name with a '*'
        /// when they don't. Both lists must have the same non-zero length and equal texts at every
        /// index. An empty list therefore always counts as changed. For example, saved ["A", "B"]
        /// against rows ["A", "C"] turns "psu.txt" into "psu.txt*", and restoring "B" turns it
        /// back.
        /// </summary>
        public void UpdateFileName_OnDataChange()
        {
            bool SameData = false;

            if (SelectedFileName != null)
            {
                if (CommandItems.Count == CommandItems_Saved.Count && CommandItems.Count != 0)
                {
                    int index = 0;
                    SameData = true;
                    // The non-short-circuit '&' keeps every comparison running. index follows the
                    // row position so each row is compared with the saved text at the same place.
                    CommandItems.ForEach(x => { SameData = (x.ScpiCommand == CommandItems_Saved[index]) & SameData; index++; });
                }
                else
                {
                    SameData = false;
                }

                if (SameData)
                {
                    if (SelectedFileName.EndsWith('*'))
                    {
                        // Replace removes every '*' in the name, not only the trailing one.
                        SelectedFileName = SelectedFileName.Replace("*", "");
                    }
                }
                else
                {
                    if (!SelectedFileName.EndsWith('*'))
                    {
                        SelectedFileName = SelectedFileName + "*";
                    }
                }
            }
        }

        /// <summary>
        /// Asks for confirmation before clearing the rows. The clearing itself happens in
        /// OnDialogClosed, and only for OK. The filename and response are reset after Confirm
        /// returns, whichever button is chosen.
        /// </summary>
        public void OnExecuteNew()
        {
            string ContentText = "Are you sure that you want to clear the command macro list";
            DialogParameters dialog = new()
            {
                // The dialog content/message.
                Content = ContentText,
                // Can customize Ok and Cancel button content. The default value when those properties are not set is "Ok" for the Ok button and "Cancel" for the Cancel button
                OkButtonContent = "OK",
                CancelButtonContent = "Cancel"
            };

            // Assign a handler method to handle the dialog close event.
            dialog.Closed += OnDialogClosed;
            // Owning the dialog by the main window keeps it in front of the application.
            dialog.Owner = Application.Current.MainWindow;
            // Open the RadWindow confirm RadWindow using its static Confirm method passing the DialogParameters.
            MessageBox.Confirm(dialog);

            SelectedFile = "Untitled";
            ResponseString = string.Empty;
        }

        /// <summary>
        /// Handler for the confirmation opened by OnExecuteNew.
        /// </summary>
        private void OnDialogClosed(object? sender, WindowClosedEventArgs e)
        {
            // A null DialogResult, such as a closed window, is treated like Cancel.
            if (e.DialogResult.GetValueOrDefault())
            {
                if (CommandItems != null)
                {
                    // Clearing raises CollectionChanged. With no rows the comparison fails, so the
                    // name gains a '*' until the empty list is saved.
                    CommandItems.Clear();
                }
            }
        }

        /// <summary>
        /// Loads a text file as rows, one line per row. Cancelling the dialog leaves FileName
        /// empty, File.Exists is false, and nothing changes. Multiselect is allowed, but only
        /// FileName, the first selection, is read.
        /// </summary>
        public void OnExecuteOpen()
        {
            try
            {
                // Open FileSelect Dialog to choose file name
                Microsoft.Win32.OpenFileDialog browser = new()
                {
                    Filter = "Text Files (.txt)|*.txt|All Files (*.*)|*.*",
                    FilterIndex = 1,
                    Multiselect = true,
                };
                browser.ShowDialog();

                // Read file if file name is in dialog
                if (File.Exists(browser.FileName))
                {
                    // The path is set before loading, so the name starts without a '*' for the
                    // newly opened file.
                    SelectedFile = browser.FileName;
                    // Open File stream to read data from received file name
                    Stream GetFileStream;
                    GetFileStream = browser.OpenFile();
                    using (var sr = new StreamReader(GetFileStream))
                    {
                        if (CommandItems != null)
                        {
                            // Clear and each Add below raise CollectionChanged, so the name is
                            // marked while the rows are still compared against the previous
                            // snapshot. The star is settled after the snapshot is replaced.
                            CommandItems.Clear();
                        }
                        while (!sr.EndOfStream)
                        {

                            if (CommandItems == null)
                            {
                                CommandItems = new ObservableCollection<commands>();
                            }
                            string tempString = sr.ReadLine();
                            // Each line is its own object, so identical lines stay distinct rows
                            // and are loaded and saved as written.
                            CommandItems.Add(new commands(this) { ScpiCommand = tempString });
                        }

                    }
                    GetFileStream.Close();

                    // Replaces the snapshot with the loaded texts. The call after it then finds
                    // equal lists and removes the '*'. For example, a file holding "*RST" and
                    // "MEAS:VOLT?" gives two rows, a two-entry snapshot and a clean name.
                    CommandItems_Saved.Clear();

                    CommandItems.ForEach(x => CommandItems_Saved.Add(x.ScpiCommand));
                    UpdateFileName_OnDataChange();
                }
            }
            catch (Exception Ex)
            {
                // Chooses the alert text by a case-insensitive substring test on the exception
                // message. Any other failure gets the generic read-error alert.
                if (Ex.Message.ToLower().Contains("it is being used by another process".ToLower()))
                {
                    MessageBox.Alert(new DialogParameters()
                    {
                        Content = "Cannot read file.!" + Environment.NewLine + "it is being used by another process",
                        Owner = System.Windows.Application.Current.MainWindow
                    });
                }
                else
                {
                    MessageBox.Alert(new DialogParameters()
                    {
                        Content = "File Read Error",
                        Owner = System.Windows.Application.Current.MainWindow
                    });
                }
            }

        }

        /// <summary>
        ///  Save Command Macro file if file name is specified. If not call save as procedure to store file
        /// </summary>
        public void OnExecuteSave()
        {
            // An empty path does nothing. A path without ".txt", such as "Untitled", is routed to
            // Save As so the user picks a file.
            if (SelectedFile != string.Empty)
            {
                if (SelectedFile != null && SelectedFile.Contains(".txt"))
                {

                    // StreamWriter on a path overwrites the whole file with the current rows, one
                    // per line.
                    using (var sr = new StreamWriter(SelectedFile))
                    {
                        if (CommandItems != null)
                        {
                            foreach (var item in CommandItems)
                            {
                                sr.WriteLine(item.ScpiCommand);
                            }
                        }
                        sr.Close();
                    }
                    // The trailing '*' is dropped directly, and the snapshot is then refreshed so
                    // later comparisons start from the saved texts.
                    if (SelectedFileName.EndsWith('*'))
                    {
                        SelectedFileName = SelectedFileName.Remove(SelectedFileName.Length - 1).ToString();
                    }
                    CommandItems_Saved.Clear();
                    CommandItems.ForEach(x => CommandItems_Saved.Add(x.ScpiCommand));
                    UpdateFileName_OnDataChange();

                }
                else
                {
                    OnExecuteSaveAs();
                }
            }
        }

        /// <summary>
        /// Opens save file dialog and save Command macro file
        /// </summary>
        public void OnExecuteSaveAs()
        {
            // The dialog is seeded with the current path, so a file never saved yet suggests
            // "Untitled" with the ".txt" default extension.
            Microsoft.Win32.SaveFileDialog browser = new()
            {
                DefaultExt = ".txt",
                Filter = "Command Macro file (*.txt)|*.txt",
                ValidateNames = true,
                FileName = SelectedFile
            };

            //Get input file name from dialog and open the save file dialog
            bool? result = browser.ShowDialog();

            // A cancelled dialog leaves the path, the rows and the '*' untouched.
            if (result is true)
            {
                // Setting SelectedFile renames the display to the chosen file without a '*' before
                // the rows are written.
                SelectedFile = browser.FileName;
                if (SelectedFile != null)
                {
                    using (var sr = new StreamWriter(SelectedFile))
                    {
                        if (CommandItems != null)
                        {
                            foreach (var item in CommandItems)
                            {
                                sr.WriteLine(item.ScpiCommand);
                            }
                        }
                        sr.Close();
                    }
                }
                // The snapshot and comparison run after writing so the name stays unmarked until
                // the next edit.
                CommandItems_Saved.Clear();
                CommandItems.ForEach(x => CommandItems_Saved.Add(x.ScpiCommand));
                UpdateFileName_OnDataChange();
            }

        }

        /// <summary>
        /// Runs the whole list once, or repeatedly while Loop is true. An empty list does nothing
        /// and leaves the controls enabled.
        /// </summary>
        public void OnExecuteRun()
        {
            if (CommandItems.Count > 0)
            {
                // ResponseString is cleared through the dispatcher at Send priority before the
                // first pass starts.
                Application.Current.Dispatcher.Invoke(() => { ResponseString = string.Empty; }, System.Windows.Threading.DispatcherPriority.Send);
                Aborted = false;
                // Besides showing that a run is in progress, false here makes SendCommand keep a
                // "#STOP" setting for the rest of the pass.
                IsControlsEnabled = false;
                if (Loop)
                {
                    // Loop is re-checked before each pass. Clearing it, for example through a
                    // failed plain row, ends the run after the current pass. Aborted ends it as
                    // well.
                    while (!Aborted)
                    {
                        if (!Loop)
                        {
                            break;
                        }
                        RunCommandList();
                    }
                }
                else
                {
                    RunCommandList();
                }
                // Controls are re-enabled only after the final pass returns.
                IsControlsEnabled = true;
                Application.Current.Dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.Send);

            }
        }

        /// <summary>
        /// Only raises the flag. RunCommandList sees it before the next row, so the row in progress
        /// finishes first.
        /// </summary>
        public void OnExecuteAbort()
        {
            Aborted = true;
        }

        public void OnExecuteMoveUp()
        {
            MoveUp();
        }

        public void OnExecuteMoveDown()
        {
            MoveDown();
        }

        /// <summary>
        /// Inserts a "NewEntry" row above the grid's current row. For example, with the current row
        /// at index 2, the new row takes index 2 and the old one moves to 3. Index 0, or -1 when
        /// the current item is not in the list, puts it at the top, as does having no current row.
        /// </summary>
        public void OnInsertCommand(commands commands)
        {
            if (CommandListBox.CurrentCellInfo.Item != null)
            {
                int index = CommandItems.IndexOf(CommandListBox.CurrentCellInfo.Item as commands);
                if (index > 0)
                {
                    CommandItems.Insert(index, new commands(this) { ScpiCommand = "NewEntry" });
                }
                else
                {
                    CommandItems.Insert(0, new commands(this) { ScpiCommand = "NewEntry" });
                }
            }
            else
            {
                CommandItems.Insert(0, new commands(this) { ScpiCommand = "NewEntry" });
            }
        }

        /// <summary>
        /// Moves the current row one place up by removing it and inserting a new commands object
        /// with the same text at index-1. Nothing happens when SelectedCommand is null or the row
        /// is already first. Because the object is replaced, references to the old row no longer
        /// point into the list.
        /// </summary>
        public void MoveUp()
        {
            if ((SelectedCommand == null) || (CommandItems.IndexOf(CommandListBox.CurrentCellInfo.Item as commands) == 0))
            {
                return;
            }
            // The text comes from CurrentItem, while the position comes from CurrentCellInfo.Item.
            string tempScpiCommand = (CommandListBox.CurrentItem as commands).ScpiCommand;
            int tempIndex = CommandItems.IndexOf(CommandListBox.CurrentCellInfo.Item as commands);
            CommandItems.Remove(CommandListBox.CurrentCellInfo.Item as commands);
            CommandItems.Insert(tempIndex-1, new commands(this) { ScpiCommand = tempScpiCommand });
        }

        /// <summary>
        /// Moves the current row one place down. For example, rows [A, B, C] with A current: A is
        /// removed, giving [B, C], and a copy is inserted at 1, giving [B, A, C]. The last row, or
        /// a null SelectedCommand, is left alone.
        /// </summary>
        public void MoveDown()
        {
            if ((SelectedCommand == null) || (CommandItems.IndexOf(CommandListBox.CurrentCellInfo.Item as commands) >= CommandItems.Count-1))
            {
                return;
            }
            string tempScpiCommand = (CommandListBox.CurrentItem as commands).ScpiCommand;
            int tempIndex = CommandItems.IndexOf(CommandListBox.CurrentCellInfo.Item as commands);
            CommandItems.Remove(CommandListBox.CurrentCellInfo.Item as commands);
            CommandItems.Insert(tempIndex+1, new commands(this) { ScpiCommand = tempScpiCommand });

            // The selection then advances one row after the move.
            SelectNextCommand();
        }

        /// <summary>
        /// Advances the selection by one row. It is queued on the dispatcher at Background
        /// priority, and Invoke waits for it to finish. When the selected row is the last in the
        /// grid, selection wraps to row 0 through the grid's SelectedItem. For example, with 3
        /// rows, index 1 moves to 2, and index 2 gives 3 == 3 and wraps to 0. With no selection it
        /// picks the first row if any exists.
        /// </summary>
        private void SelectNextCommand()
        {
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(
                delegate
                {
                    if (SelectedCommand != null)
                    {
                        int index = CommandItems.IndexOf(SelectedCommand);
                        if (index + 1 == CommandListBox.Items.Count)
                        {
                            CommandListBox.SelectedItem = CommandItems[0];
                            CommandListBox.ScrollIndexIntoView(0);
                        }
                        else
                        {
                            SelectedCommand = CommandItems[index + 1];
                            CommandListBox.ScrollIndexIntoView(index + 1);
                        }
                    }
                    else
                    {
                        if (CommandItems.Count > 0)
                        {
                            SelectedCommand = CommandItems[0];
                        }
                    }

                }));
        }

        /// <summary>
        /// Sends the selected row and advances the selection inside SendCommand. The bool result is
        /// ignored, so a failed step only shows the alert that SendCommand may raise.
        /// </summary>
        public void OnExecuteStepCommand()
        {
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => SendCommand()));
        }

        /// <summary>
        /// Returns true, like every CanExecute method below, so the related commands are always
        /// executable.
        /// </summary>
        private bool CanExecuteMoveUpCommand()
        {
            return true;
        }

        private bool CanExecuteAbortCommand()
        {
            return true;
        }

        private bool CanExecuteRunCommand()
        {
            return true;
        }

        private bool CanExecuteSaveAsCommand()
        {
            return true;
        }

        private bool CanExecuteSaveCommand()
        {
            return true;
        }

        private bool CanExecuteOpenCommand()
        {
            return true;
        }

        private bool CanExecuteNewCommand()
        {
            return true;
        }

        private bool CanInsertCommand(commands commands)
        {
            return true;
        }

        private bool CanInsertBelowCommand(commands commands)
        {
            return true;
        }

        private bool CanDeleteCommand(commands commands)
        {
            return true;
        }

        private bool CanExecuteMoveDownCommand()
        {
            return true;
        }

        private bool CanExecuteStepCommand()
        {
            return true;
        }

        /// <summary>
        /// Inserts a "NewEntry" row below the current row. With the current row at index 1, the new
        /// row goes to 2. With no current row, index stays 0 and the row goes to 1, below the
        /// first. A current item not in the list gives IndexOf -1 and inserts at 0. An empty list
        /// also inserts at 0.
        /// </summary>
        public void OnInsertBelowCommand(commands commands)
        {
            int index = 0;
            if (CommandListBox.CurrentCellInfo.Item != null)
            {
                index = CommandItems.IndexOf(CommandListBox.CurrentCellInfo.Item as commands);
            }
            if (CommandItems.Count > 0)
            {
                CommandItems.Insert(index + 1, new commands(this) { ScpiCommand = "NewEntry" });
            }
            else
            {
                CommandItems.Insert(0, new commands(this) { ScpiCommand = "NewEntry" });
            }

        }

        /// <summary>
        /// Removes the grid's current row if it is in CommandItems; otherwise nothing happens. The
        /// removal raises CollectionChanged and so updates the '*' marker.
        /// </summary>
        public void OnDeleteCommand(commands commands)
        {
            if ((CommandListBox.CurrentCellInfo.Item != null) && (CommandItems.Contains(CommandListBox.CurrentCellInfo.Item as commands)))
            {
                CommandItems.Remove(CommandListBox.CurrentCellInfo.Item as commands);
            }
        }

        /// <summary>
        /// Closing handler for the prompt opened by "#INPUT". It writes the stored command, a space
        /// and the typed text. For example, inputCommand "VOLT" and entry "5" send "VOLT 5". A null
        /// PromptResult sends nothing.
        /// </summary>
        private void OnClosed(object? sender, WindowClosedEventArgs e)
        {
            if(e.PromptResult != null )
            {
                SelectedDevice.CommunicationService.Write(inputCommand + " " + e.PromptResult.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        ///  Clear response string on loading command macros view
        /// </summary>
        public void view_Loaded(object sender, RoutedEventArgs e)
        {
            ResponseString = string.Empty;
        }

        /// <summary>
        /// Run command list. Executes each command one by one from command view item list
        /// </summary>
        void RunCommandList()
        {
            // bLoopBreak ends only the current pass. readValue holds what SendCommandMacroToDevice
            // returned for the last #READ, #WRITE or #SAVE and is appended by a later #WRITE.
            var bLoopBreak = false;
            string readValue = string.Empty;
            // Resetting here means a "#STOP" row affects the rows after it for the rest of this
            // pass only.
            bStopOnError = false;

            if (CommandListBox.Items.Count > 0)
            {
                // Selects the first grid row before the pass starts.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(
                    delegate
                    {
                        if (CommandListBox.Items.Count > 0)
                        {
                            CommandListBox.SelectedItem = CommandListBox.Items[0];
                        }

                    }));


                // Rows must not be added, removed or moved while a pass runs, because enumerating
                // an ObservableCollection with foreach throws once the collection changes.
                foreach (commands item in CommandItems)
                {
                    // Assigned before the abort check so SendCommand, used for plain rows, sends
                    // this item.
                    SelectedCommand = item;
                    if (Aborted || bLoopBreak)
                    {
                        break;
                    }
                    // Each row runs inside a blocking Invoke at Background priority. Rows
                    // therefore finish in order, and flags set inside, such as bLoopBreak, are
                    // visible to the next iteration's check.
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(
                    delegate
                    {
                        if (item.ScpiCommand.StartsWith("#"))
                        {
                            // Splitting on space, '(' and ',' separates the directive from its
                            // arguments. For example, "#DELAY 1.5" gives ["#DELAY", "1.5"], and
                            // "#READ(MEAS:VOLT?)" gives ["#READ", "MEAS:VOLT?)"]. Arguments keep a
                            // trailing ')', which the cases below trim.
                            char[] delimiters = new[] { ' ', '(', ',' };
                            string[] MacroCommands = item.ScpiCommand.Split(delimiters);

                            string command = MacroCommands[0].ToUpperInvariant();

                            switch (command)
                            {
                                case "#DELAY":
                                    {
                                        if (MacroCommands.Count() > 1)
                                        {
                                            // The argument is seconds parsed with the invariant
                                            // culture, so "0.25" sleeps 250 ms. The sleep blocks
                                            // the thread running this delegate for that time.
                                            Thread.Sleep(Convert.ToInt32((Convert.ToDouble(MacroCommands[1], CultureInfo.InvariantCulture) * 1000)));
                                        }
                                        break;
                                    }
                                // Ends this pass only. Loop is untouched, so in loop mode
                                // OnExecuteRun starts the next pass from the first row.
                                case "#HALT":
                                    {
                                        {
                                            bLoopBreak = true;
                                        }
                                        break;
                                    }
                                case "#STOP":
                                    {
                                        bStopOnError = true;
                                        break;
                                    }
                                // Sends the argument, usually a query containing '?'. The queried
                                // value lands in ResponseString, and readValue gets the returned
                                // error text or an empty string.
                                case "#READ":
                                    {
                                        if (MacroCommands[1] != null)
                                        {
                                            readValue = SendCommandMacroToDevice(MacroCommands[1].TrimEnd(')'));
                                            // After "#STOP", a "syst:error?" reply containing
                                            // "failed" in any case ends the pass.
                                            if (bStopOnError)
                                            {
                                                string result = null;
                                                result = SendCommandMacroToDevice("syst:error?");
                                                if (result != null)
                                                {
                                                    if (result.ToLowerInvariant().Contains("failed"))
                                                    {
                                                        bLoopBreak = true;
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    }
                                case "#WRITE":
                                    {
                                        if (MacroCommands[1] != null)
                                        {
                                            // The argument, a space and readValue are sent
                                            // together. For example, "#WRITE(VOLT)" with an empty
                                            // readValue sends "VOLT ".
                                            readValue = SendCommandMacroToDevice(MacroCommands[1].TrimEnd(')') + " " + readValue);
                                            if (bStopOnError)
                                            {
                                                string result = null;
                                                result = SendCommandMacroToDevice("syst:error?");
                                                if (result != null)
                                                {
                                                    if (result.ToLowerInvariant().Contains("failed"))
                                                    {
                                                        bLoopBreak = true;
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    }
                                case "#PROMPT":
                                    {
                                        if (MacroCommands[1] != null)
                                        {
                                            string PromptText = string.Empty;
                                            // Joins every token after the directive with single
                                            // spaces. For example, "#PROMPT Connect load" shows
                                            // "Connect load ". A ", " pair produces an empty token
                                            // and so a double space.
                                            for (int CommandCount = 1; CommandCount < MacroCommands.Count(); CommandCount++)
                                            {
                                                PromptText = PromptText + MacroCommands[CommandCount] +" ";
                                            }

                                            MessageBox.Alert(new DialogParameters()
                                            {
                                                Content = PromptText.TrimEnd(')'),
                                                Owner = System.Windows.Application.Current.MainWindow
                                            });
                                        }
                                        break;
                                    }
                                case "#INPUT":
                                    {
                                        if (MacroCommands[1] != null)
                                        {
                                            string InputText = string.Empty;
                                            // All tokens except the last form the prompt text, and
                                            // the last token, minus ')', is the command. For
                                            // example, "#INPUT(Enter voltage, VOLT)" splits into
                                            // ["#INPUT", "Enter", "voltage", "", "VOLT)"], giving
                                            // the prompt "Enter voltage  " and the command "VOLT".
                                            for (int CommandCount = 1; CommandCount < MacroCommands.Count()-1; CommandCount++)
                                            {
                                                InputText = InputText + MacroCommands[CommandCount] +" ";
                                            }
                                            inputCommand = MacroCommands[MacroCommands.Count()-1].TrimEnd(')');
                                            MessageBox.Prompt(((object)InputText), new EventHandler<WindowClosedEventArgs>(OnClosed), "");

                                        }
                                        break;
                                    }
                                case "#SAVE":
                                    {
                                        // Needs a file name and a query. For example,
                                        // "#SAVE(log.txt,MEAS:VOLT?)" gives ["#SAVE", "log.txt",
                                        // "MEAS:VOLT?)"]. With fewer tokens the row is skipped.
                                        if (MacroCommands.Length > 2)
                                        {
                                            // Clearing first ensures the written line holds only
                                            // this query's reply. A query returning nothing writes
                                            // just the command text.
                                            ResponseString = string.Empty;
                                            readValue = SendCommandMacroToDevice(MacroCommands[2].TrimEnd(')'));
                                            // FileMode.Append creates the file if needed and adds
                                            // one line per execution. A relative name resolves
                                            // against the process's current directory.
                                            using (var WS = new FileStream(MacroCommands[1], FileMode.Append, FileAccess.Write))
                                            {
                                                using (var sr = new StreamWriter(WS))
                                                {
                                                    // Command and reply are joined without a separator,
                                                    // for example "MEAS:VOLT?12.5".
                                                    sr.WriteLine(MacroCommands[2].TrimEnd(')')+ResponseString);
                                                }
                                            }
                                            if (bStopOnError)
                                            {
                                                string result = null;
                                                result = SendCommandMacroToDevice("syst:error?");
                                                if (result != null)
                                                {
                                                    if (result.ToLowerInvariant().Contains("failed"))
                                                    {
                                                        bLoopBreak = true;
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    }
                            }
                            // Directives advance the selection here; plain rows advance inside
                            // SendCommand.
                            SelectNextCommand();
                        }
                        else
                        {
                            // A false result ends this pass and also clears Loop, so loop mode
                            // stops after it.
                            if (!SendCommand())
                            {
                                bLoopBreak = true;
                                Loop = false;
                            }
                        }
                    }));
                }
            }
        }

        /// <summary>
        /// Send command to Device
        /// </summary>
        /// <returns> False - To Stop the execution of command list when HaltOnError is set and error occurred while executing of command</returns>
        public bool SendCommand()
        {

            // Starts as true and becomes false only when a non-empty error result is seen under
            // ErrorCheck or "#STOP".
            bool bStatusOK = true;
            string result = null;
            string DeviceResponseString = null;

            string[] MacroCommands = null;

            string readValue = string.Empty;
            // The stop flag is reset on every call when commands are sent one at a time, so a
            // "#STOP" only lasts for the step that sets it. During a run it is kept for the pass.
            if (IsControlsEnabled)
            {
                bStopOnError = false;
            }


            if (SelectedCommand != null)
            {
                // Only the text before the first single quote is sent, with spaces trimmed at both
                // ends. For example, "VOLT 5 'set output" sends "VOLT 5".
                MacroCommands = SelectedCommand.ScpiCommand.Split('\'');
                DeviceResponseString = MacroCommands[0].TrimStart(' ');
                DeviceResponseString = DeviceResponseString.TrimEnd(' ');
                // Directives are split again by space, '(' and ','. There is no "#HALT" case here,
                // so stepping over such a row only advances the selection.
                if (SelectedCommand.ScpiCommand.StartsWith("#"))
                {
                    char[] delimiters = new[] { ' ', '(', ',' };
                    MacroCommands = SelectedCommand.ScpiCommand.Split(delimiters);
                    string command = MacroCommands[0].ToUpperInvariant();

                    switch (command)
                    {
                        case "#DELAY":
                            {
                                if (MacroCommands.Count() > 1)
                                {
                                    Thread.Sleep(Convert.ToInt32((Convert.ToDouble(MacroCommands[1], CultureInfo.InvariantCulture) * 1000)));
                                }
                                break;
                            }
                        case "#STOP":
                            {
                                bStopOnError = true;
                                break;
                            }
                        case "#READ":
                            {
                                if (MacroCommands[1] != null)
                                {
                                    readValue = SendCommandMacroToDevice(MacroCommands[1].TrimEnd(')'));
                                    // Here the reply of "syst:error?" is kept in result, and the
                                    // check after the switch turns a non-empty reply into a false
                                    // return.
                                    if (bStopOnError)
                                    {
                                        result = null;
                                        result = SendCommandMacroToDevice("syst:error?");
                                        if (result != null)
                                        {
                                            if (result.ToLowerInvariant().Contains("failed"))
                                            {
                                            }
                                        }
                                    }
                                }
                                break;
                            }
                        case "#WRITE":
                            {
                                if (MacroCommands[1] != null)
                                {
                                    readValue = SendCommandMacroToDevice(MacroCommands[1].TrimEnd(')') + " " + readValue);
                                    if (bStopOnError)
                                    {
                                        result = null;
                                        result = SendCommandMacroToDevice("syst:error?");
                                        if (result != null)
                                        {
                                            if (result.ToLowerInvariant().Contains("failed"))
                                            {
                                            }
                                        }
                                    }
                                }
                                break;
                            }
                        case "#PROMPT":
                            {
                                    if (MacroCommands[1] != null)
                                    {
                                            string PromptText = string.Empty;
                                            for (int CommandCount = 1; CommandCount < MacroCommands.Count(); CommandCount++)
                                            {
                                                PromptText = PromptText + MacroCommands[CommandCount] +" ";
                                            }

                                        MessageBox.Alert(new DialogParameters()
                                        {
                                            Content = PromptText.TrimEnd(')'),
                                            Owner = System.Windows.Application.Current.MainWindow
                                        });
                                    }
                                break;
                            }
                        case "#INPUT":
                            {
                                if (MacroCommands[1] != null)
                                {
                                    string InputText = string.Empty;
                                    for (int CommandCount = 1; CommandCount < MacroCommands.Count()-1; CommandCount++)
                                    {
                                        InputText = InputText + MacroCommands[CommandCount] +" ";
                                    }
                                    inputCommand = MacroCommands[MacroCommands.Count()-1].TrimEnd(')');

                                    MessageBox.Prompt(((object)InputText), new EventHandler<WindowClosedEventArgs>(OnClosed), "");
                                }
                                break;
                            }
                        case "#SAVE":
                            {
                                if (MacroCommands.Length > 2)
                                {
                                    ResponseString = string.Empty;
                                    readValue = SendCommandMacroToDevice(MacroCommands[2].TrimEnd(')'));
                                    using (var WS = new FileStream(MacroCommands[1], FileMode.Append, FileAccess.Write))
                                    {
                                        using (var sr = new StreamWriter(WS))
                                        {
                                            sr.WriteLine(MacroCommands[2].TrimEnd(')')+ResponseString);
                                        }
                                    }
                                    if (bStopOnError)
                                    {
                                        result = null;
                                        result = SendCommandMacroToDevice("syst:error?");
                                        if (result != null)
                                        {
                                            if (result.ToLowerInvariant().Contains("failed"))
                                            {
                                            }
                                        }
                                    }
                                }
                                break;
                            }
                    }

                }
                else if (DeviceResponseString != null)
                {
                    // Plain rows return the communication layer's error message, or an empty
                    // string, into result.
                    result = SendCommandMacroToDevice(DeviceResponseString, ErrorCheck);
                }
                // A null or empty result keeps true. A non-empty result returns false: silently
                // when "#STOP" is active, otherwise after an alert under ErrorCheck. For example,
                // during a run after "#STOP", a write whose error message is non-empty returns
                // false, and RunCommandList ends the pass.
                if (ErrorCheck || bStopOnError)
                {
                    if (result != null)
                    {
                        if (result != string.Empty)
                        {
                            if (bStopOnError)
                            {
                                bStatusOK = false;
                            }
                            else
                            {
                                if (ErrorCheck)
                                {
                                    MessageBox.Alert(new DialogParameters()
                                    {
                                        Content = result,
                                        Owner = System.Windows.Application.Current.MainWindow
                                    });
                                }
                                bStatusOK = false;
                            }
                        }
                    }
                }
                // The selection advances after every send, so repeated Steps walk the list and
                // wrap from the last row to the first.
                SelectNextCommand();
            }
            return bStatusOK;
        }
        /// <summary>
        /// Send command from Command Macros file to device
        /// </summary>
        /// <param name="scipCommand"></param>
        /// <returns></returns>
        public string SendCommandMacroToDevice(string scipCommand,bool errorCheck = false)
        {
            // A null or empty command sends nothing and returns an empty string.
            if (!string.IsNullOrEmpty(scipCommand))
            {

                // Any text containing '?' is treated as a query and read. A non-empty DeviceValue
                // is stored in ResponseString, and the method returns ErrorMessage whether or not
                // a value came back.
                if (scipCommand.EndsWith("?") || scipCommand.Contains("?"))
                {
                    DeviceCommunication.Exceptions.ReadOperationResult readOperationResult = SelectedDevice.CommunicationService.Read(scipCommand);
                    if (!string.IsNullOrEmpty(readOperationResult.DeviceValue))
                    {
                        ResponseString = readOperationResult.DeviceValue;
                    }
                    else
                    {
                        return readOperationResult.ErrorMessage;
                    }
                    return readOperationResult.ErrorMessage;

                }
                else if (scipCommand.ToLowerInvariant() == "outp 1")
                {
                    // "outp 1" and "outp 0" are matched exactly after lower-casing, so "OUTP 1"
                    // matches but "OUTP ON" does not. They go through WriteCommand and always
                    // return an empty string.
                    SelectedDevice.CommunicationService.WriteCommand(scipCommand);
                    return string.Empty;
                }
                else if (scipCommand.ToLowerInvariant() == "outp 0")
                {
                    SelectedDevice.CommunicationService.WriteCommand(scipCommand);
                    return string.Empty;
                }
                else
                {
                    // Every other command is written with Write, and its ErrorMessage is returned.
                    return SelectedDevice.CommunicationService.Write(scipCommand).ErrorMessage;
                }
            }
            return string.Empty;
        }


    }
}
#pragma warning restore IDE1006 // Naming Styles
