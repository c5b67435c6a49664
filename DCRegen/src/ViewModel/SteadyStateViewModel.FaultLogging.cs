/*
 * Reads, clears and shows device faults, saves and recalls steady-state settings by index, and
 * dumps debug fault readings to a log file. Fault refresh and the fault window share
 * FollowerChassisCollection and SelectedFollowerUnit: OnShowDetails builds one entry per chassis,
 * and OnRefreshFault later re-marks those same entries from a fresh device reading. Each chassis
 * index i is matched with position i of a list built from the hex reply to SystFaultChassisNumber.
 * LogFaultData runs its device queries on a background task and appends blocks to one timestamped
 * file through LogDebugFaultData. Progress and errors go out as MessageItem messages on the
 * default WeakReferenceMessenger.
 */
using CommunityToolkit.Mvvm.Messaging;
using DCRegen.Models;
using DCRegen.Utility;
using DCRegen.Views.SubViews.SteadyState;
using DeviceCommunication.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Telerik.Windows.Controls;

namespace DCRegen.ViewModel
{
    public partial class SteadyStateViewModel : ViewModelBase
    {
        /// <summary>
        /// Recall steady state
        /// </summary>
        /// <param name="parameter"></param>
        private void OnRecallFromDevice(string parameter)
        {
            // The parameter is ignored; the slot comes from SaveRecallSelectedIndex. The recall
            // command is written first, so ReadSettings only runs after the device has been told
            // which slot to load.
            RecallSteadyStateFromDevice(SaveRecallSelectedIndex);
            // Re-reading here brings the local settings in line with the slot just recalled.
            ReadSettings();
        }

        /// <summary>
        /// Save steady state value from local copy to device.
        /// </summary>
        /// <param name="index">Index to save</param>
        public void SaveSteadyStateToDevice(int index)
        {
            // The index is appended after a single space with no range check. For example, index 3
            // sends the built save command followed by " 3", and the device decides whether that
            // slot exists.
            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.SaveToDevice,
                SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + index);
        }

        /// <summary>
        /// Recall STEADY STATE from the device.
        /// </summary>
        /// <param name="index"></param>
        public void RecallSteadyStateFromDevice(int index)
        {
            // This builds the same command as the save method but with the recall name. Nothing is
            // read back here; OnRecallFromDevice reads the settings afterwards.
            SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.RecallFromDevice,
                SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + index);
        }

        /// <summary>
        /// Refresh Sysem Fault.
        /// </summary>
        private void OnRefreshFault()
        {
            // Any failure in the reads below, including a reply that can't be parsed as hex, is
            // caught and logged. Faults already set on the model and collection stay as they were
            // when that happens.
            try
            {
                // One status string drives the whole refresh. CheckFault decides whether it
                // reports a fault, and only then does GetFaults parse it into the fault model.
                var faultstatus = ReadValue.ReadString(SelectedDevice, CommandNames.SystemFaultStatus);
                if (SelectedDevice.Module.DeviceFault.CheckFault(faultstatus))
                {
                    SelectedDevice.Module.DeviceFault.GetFaults(faultstatus);
                }
                // Per-chassis marking applies only to parallel systems. A single chassis skips
                // straight to copying HasFault into SelectedFollowerFault.
                if (SelectedDevice.Module.ChassisCount > 1)
                {
                    if (SelectedDevice.Module.DeviceFault.HasFault)
                    {
                        // The reply's "#H" prefix is stripped and the rest is parsed as base 16.
                        // For example, "#H5" becomes "5", which parses to 5. After Reverse, entry
                        // i of the converted list is compared with 1 to mark chassis i.
                        List<int> faultNumberResult = ConvertIntegerToBinaryArray(Convert.ToInt32(ReadValue.ReadString(SelectedDevice, CommandNames.SystFaultChassisNumber).Replace("#H", ""), 16))
                        .Reverse().ToList<int>();
                        // The collection exists only after OnShowDetails has built it. Without
                        // that, a refresh updates the fault model but marks no chassis.
                        if (FollowerChassisCollection != null)
                        {
                            for (int i = 0; i < FollowerChassisCollection.Count(); i++)
                            {
                                // Entry 0 is the leader, and it is marked faulted whenever the
                                // system reports a fault. Its bit in the list is not consulted.
                                if (i == 0)
                                {
                                    FollowerChassisCollection[i].HasFault = true;
                                }
                                else
                                {
                                    // Each follower takes its flag from the entry at its own
                                    // index. For example, if entry 2 is 1, the third chassis ("3 -
                                    // Follower") shows a fault.
                                    FollowerChassisCollection[i].HasFault = faultNumberResult[i].ToString() == "1" ? true : false;
                                }
                            }
                            // The selection is reset to the leader after every refresh, so a
                            // follower the user picked before is dropped.
                            SelectedFollowerUnit = FollowerChassisCollection.FirstOrDefault();
                        }
                    }
                    else
                    {
                        // With no system fault, every chassis, the leader included, is cleared
                        // without reading the chassis number register.
                        if (FollowerChassisCollection != null)
                        {
                            for (int i = 0; i < FollowerChassisCollection.Count(); i++)
                            {
                                FollowerChassisCollection[i].HasFault = false;
                            }
                            SelectedFollowerUnit = FollowerChassisCollection.FirstOrDefault();
                        }
                    }
                }
                // This runs for single and parallel systems alike, so the selected-follower flag
                // mirrors the overall fault state after each refresh.
                SelectedDevice.Module.DeviceFault.SelectedFollowerFault = SelectedDevice.Module.DeviceFault.HasFault;
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "On Refresh Fault - " + ex.Message);
            }
        }

        /// <summary>
        /// Clear system faults.
        /// </summary>
        public void OnClearFault()
        {
            // Any exception in the write or the refresh is logged here. It never reaches the
            // caller.
            try
            {
                // The clear command is written first so that the refresh that follows reads the
                // device's state after clearing.
                SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.ClearError,
                    SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress));

                // Update fault UI.
                OnRefreshFault();

                /// Clear fault UI.
                if (SelectedDevice.IsDemoDevice)
                {
                    // A demo device gets its displayed fault state reset by hand after the
                    // refresh. Dispatcher.Invoke runs that reset synchronously on the
                    // application's UI thread.
                    Application.Current.Dispatcher.Invoke((Action)delegate
                    {
                        // Each of the three fault groups is reset as a pair: its flag goes to
                        // false and its list is emptied.
                        SelectedDevice.Module.DeviceFault.IsRegulationFault = false;
                        SelectedDevice.Module.DeviceFault.Regulation_Faults.Clear();

                        SelectedDevice.Module.DeviceFault.IsModuleFault = false;
                        SelectedDevice.Module.DeviceFault.ModuleFaults.Clear();

                        SelectedDevice.Module.DeviceFault.IsModuleOTP_Fault = false;
                        SelectedDevice.Module.DeviceFault.Module_OTP_Faults.Clear();
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "On Clear Fault - " + ex.Message);
            }
        }

        /// <summary>
        /// Allow to display fault page.
        /// </summary>
        public void OnShowDetails()
        {
            // The window is created once. Later calls either restore it from minimised or bring it
            // to the front, and the chassis list is not rebuilt while faultWindow is non-null.
            try
            {
                if (faultWindow == null)
                {
                    // With more than one chassis, the view works in parallel mode and gets one
                    // selectable entry per chassis.
                    if (SelectedDevice.Module.ChassisCount > 1)
                    {
                        SelectedDevice.Module.IsParallelUnit = true;
                        // This replaces any earlier collection, so OnRefreshFault then marks the
                        // new entries.
                        FollowerChassisCollection = new ObservableCollection<FaultStatusMode>();
                        // The loop runs from 0 to ChassisCount - 1. For example, a count of 3
                        // gives "1 - Leader ", "2 - Follower" and "3 - Follower", each name using
                        // the 1-based chassis number.
                        for (int i = 0; i <= SelectedDevice.Module.ChassisCount - 1; i++)
                        {
                            if (i > 0)
                                FollowerChassisCollection.Add(new FaultStatusMode { Name = (i + 1).ToString() + " - Follower" });
                            else
                                FollowerChassisCollection.Add(new FaultStatusMode { Name = "1 - Leader " });
                        }
                        // This parses the same hex reply in the same way as OnRefreshFault, so
                        // positions in this list line up with the entries just built.
                        List<int> faultNumberResult = ConvertIntegerToBinaryArray(Convert.ToInt32(ReadValue.ReadString(SelectedDevice, CommandNames.SystFaultChassisNumber).Replace("#H", ""), 16))
                            .Reverse().ToList<int>();
                        for (int i = 0; i < FollowerChassisCollection.Count(); i++)
                        {
                            // Unlike OnRefreshFault, this marks the leader as faulted without
                            // checking whether the system reports a fault.
                            if (i == 0)
                            {
                                FollowerChassisCollection[i].HasFault = true;
                            }
                            else
                            {
                                FollowerChassisCollection[i].HasFault = faultNumberResult[i].ToString() == "1" ? true : false;
                            }
                        }
                        // The leader is preselected when the window opens.
                        SelectedFollowerUnit = FollowerChassisCollection.FirstOrDefault();
                    }
                    else
                    {
                        SelectedDevice.Module.IsParallelUnit = false;
                        // A single chassis loads its fault data for chassis 1 directly instead of
                        // building a chassis list.
                        this.getSelectedFaultData(1);
                    }
                    faultWindow = new FaultWindow();
                    // The window binds to this view model, so it sees FollowerChassisCollection,
                    // SelectedFollowerUnit and the device's fault model.
                    faultWindow.DataContext = this;
                    faultWindow.Visibility = Visibility.Visible;

                    faultWindow.Title = SelectedDevice.DeviceInfo.ChassisName + " Fault Status";
                    // faultWindow_Closed is hooked before Show so that it is attached for the
                    // window's whole lifetime.
                    faultWindow.Closed += faultWindow_Closed;
                    faultWindow.ResizeMode = ResizeMode.CanResize;
                    faultWindow.Show();
                }
                else if (faultWindow.WindowState == WindowState.Minimized)
                {
                    faultWindow.WindowState = WindowState.Normal;
                }
                else
                {
                    faultWindow.Activate();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "On Show Fault Details - " + ex.Message);
            }
        }

        /// <summary>
        /// Directory setup happens on the calling thread. All device queries and file writes then
        /// run on a thread-pool task, so the method returns before logging finishes.
        /// </summary>
        private void LogFaultData()
        {
            string DefaultLogPath = String.Empty;
            try
            {
                // The folder is relative to the process's current directory, so its location
                // follows wherever that directory points at run time.
                DefaultLogPath = Path.Combine(Environment.CurrentDirectory, "FaultLog");
                if (!Directory.Exists(DefaultLogPath))
                {
                    Directory.CreateDirectory(DefaultLogPath);
                }
                // The catch below covers only the directory setup and starting this task. An
                // exception raised inside the task is not handled by it, and no completion message
                // is sent in that case.
                Task.Run(() =>
                {
                    WeakReferenceMessenger.Default.Send(new MessageItem
                    {
                        MessageType = MessageType.Information,
                        Data = string.Format("Fault data logging started.")
                    });

                    // A parallel system is logged chassis by chassis into one file. A single
                    // chassis uses a fixed "SYST1" prefix in the branch below.
                    if (SelectedDevice.Module.ChassisCount > 1)
                    {
                        // The file name is "DebugFault." followed by the timestamp and ".log".
                        // Every block written during this run is appended to this same file.
                        string LogFilePath = Path.Combine(DefaultLogPath, string.Format("{0}.{1}.log", "DebugFault", DateTime.Now.ToString("yy_MM_dd-hh-mm_ss")));
                        // The fault report of every faulted chassis opens the file, ahead of the
                        // debug readings.
                        writeFaultDatatoFile1(LogFilePath);
                        // i is the 0-based chassis index. Every query for that chassis is prefixed
                        // with "SYST" plus i + 1.
                        for (int i = 0; i < SelectedDevice.Module.ChassisCount; i++)
                        {
                            // This configuration query carries no chassis prefix and is re-sent on
                            // each pass of the loop. The variable is later reused for each debug
                            // read.
                            DeviceCommunication.Exceptions.ReadOperationResult result = SelectedDevice.CommunicationService.ReadWithoutUpdatingBusMonitor("CAL:MOD:COUNT:CONF?");
                            // If this read fails, the chassis is skipped and nothing is written
                            // for it.
                            if (result.IsOperationSuccessful)
                            {
                                List<string> nCommands = new List<string>();
                                // The reply picks one of three query lists. A reply of 3 selects
                                // 44 queries covering units 1 to 3.
                                if (Convert.ToInt32(result.DeviceValue) == 3)
                                {
                                    nCommands.Add(":FAULT:STATUS?");
                                    nCommands.Add(":OUTP:REG:FAULT?");
                                    nCommands.Add(":MOD1:FAULT:STATUS?");
                                    nCommands.Add(":MOD2:FAULT:STATUS?");
                                    nCommands.Add(":MOD3:FAULT:STATUS?");
                                    nCommands.Add(":DEBUG:PRIMARY1:STATUS?");
                                    nCommands.Add(":DEBUG:PRIMARY2:STATUS?");
                                    nCommands.Add(":DEBUG:PRIMARY3:STATUS?");
                                    nCommands.Add(":DEBUG:SECONDARY1:STATUS?");
                                    nCommands.Add(":DEBUG:SECONDARY2:STATUS?");
                                    nCommands.Add(":DEBUG:SECONDARY3:STATUS?");
                                    nCommands.Add(":DEBUG:PRIMARY1:PFC:FAULT?");
                                    nCommands.Add(":DEBUG:PRIMARY1:DAB:FAULT?");
                                    nCommands.Add(":DEBUG:SECONDARY1:FAULT?");
                                    nCommands.Add(":DEBUG:PRIMARY2:PFC:FAULT?");
                                    nCommands.Add(":DEBUG:PRIMARY2:DAB:FAULT?");
                                    nCommands.Add(":DEBUG:SECONDARY2:FAULT?");
                                    nCommands.Add(":DEBUG:PRIMARY3:PFC:FAULT?");
                                    nCommands.Add(":DEBUG:PRIMARY3:DAB:FAULT?");
                                    nCommands.Add(":DEBUG:SECONDARY3:FAULT?");
                                    nCommands.Add(":DEBUG:CONTROL:SIG?");
                                    nCommands.Add(":DEBUG:INTERFACE:LOG:DATA?");
                                    nCommands.Add(":DEBUG:PRIMARY1:LOG:DATA?");
                                    nCommands.Add(":DEBUG:PRIMARY2:LOG:DATA?");
                                    nCommands.Add(":DEBUG:PRIMARY3:LOG:DATA?");
                                    nCommands.Add(":DEBUG:PRIMARY1:DAB:LOG:DATA?");
                                    nCommands.Add(":DEBUG:PRIMARY2:DAB:LOG:DATA?");
                                    nCommands.Add(":DEBUG:PRIMARY3:DAB:LOG:DATA?");
                                    nCommands.Add(":DEBUG:SECONDARY1:BUCK:LOG:DATA?");
                                    nCommands.Add(":DEBUG:SECONDARY2:BUCK:LOG:DATA?");
                                    nCommands.Add(":DEBUG:SECONDARY3:BUCK:LOG:DATA?");
                                    nCommands.Add(":DEBUG:PRIMARY1:TEMPERATURE:LOG:DATA?");
                                    nCommands.Add(":DEBUG:PRIMARY2:TEMPERATURE:LOG:DATA?");
                                    nCommands.Add(":DEBUG:PRIMARY3:TEMPERATURE:LOG:DATA?");
                                    nCommands.Add(":DEBUG:SECONDARY1:TEMPERATURE:LOG:DATA?");
                                    nCommands.Add(":DEBUG:SECONDARY2:TEMPERATURE:LOG:DATA?");
                                    nCommands.Add(":DEBUG:SECONDARY3:TEMPERATURE:LOG:DATA?");
                                    nCommands.Add(":INTERFACE:STATE?");
                                    nCommands.Add(":DEBUG:PRIMARY1:STATE?");
                                    nCommands.Add(":DEBUG:PRIMARY2:STATE?");
                                    nCommands.Add(":DEBUG:PRIMARY3:STATE?");
                                    nCommands.Add(":DEBUG:SECONDARY1:STATE?");
                                    nCommands.Add(":DEBUG:SECONDARY2:STATE?");
                                    nCommands.Add(":DEBUG:SECONDARY3:STATE?");
                                }
                                else if (Convert.ToInt32(result.DeviceValue) == 2)
                                {
                                    nCommands.Add(":FAULT:STATUS?");
                                    nCommands.Add(":OUTP:REG:FAULT?");
                                    nCommands.Add(":MOD1:FAULT:STATUS?");
                                    nCommands.Add(":MOD2:FAULT:STATUS?");
                                    nCommands.Add(":DEBUG:PRIMARY1:STATUS?");
                                    nCommands.Add(":DEBUG:PRIMARY2:STATUS?");
                                    nCommands.Add(":DEBUG:SECONDARY1:STATUS?");
                                    nCommands.Add(":DEBUG:SECONDARY2:STATUS?");
                                    nCommands.Add(":DEBUG:PRIMARY1:PFC:FAULT?");
                                    nCommands.Add(":DEBUG:PRIMARY1:DAB:FAULT?");
                                    nCommands.Add(":DEBUG:SECONDARY1:FAULT?");
                                    nCommands.Add(":DEBUG:PRIMARY2:PFC:FAULT?");
                                    nCommands.Add(":DEBUG:PRIMARY2:DAB:FAULT?");
                                    nCommands.Add(":DEBUG:SECONDARY2:FAULT?");
                                    nCommands.Add(":DEBUG:CONTROL:SIG?");
                                    nCommands.Add(":DEBUG:INTERFACE:LOG:DATA?");
                                    nCommands.Add(":DEBUG:PRIMARY1:LOG:DATA?");
                                    nCommands.Add(":DEBUG:PRIMARY2:LOG:DATA?");
                                    nCommands.Add(":DEBUG:PRIMARY1:DAB:LOG:DATA?");
                                    nCommands.Add(":DEBUG:PRIMARY2:DAB:LOG:DATA?");
                                    nCommands.Add(":DEBUG:SECONDARY1:BUCK:LOG:DATA?");
                                    nCommands.Add(":DEBUG:SECONDARY2:BUCK:LOG:DATA?");
                                    nCommands.Add(":DEBUG:PRIMARY1:TEMPERATURE:LOG:DATA?");
                                    nCommands.Add(":DEBUG:PRIMARY2:TEMPERATURE:LOG:DATA?");
                                    nCommands.Add(":DEBUG:SECONDARY1:TEMPERATURE:LOG:DATA?");
                                    nCommands.Add(":DEBUG:SECONDARY2:TEMPERATURE:LOG:DATA?");
                                    nCommands.Add(":INTERFACE:STATE?");
                                    nCommands.Add(":DEBUG:PRIMARY1:STATE?");
                                    nCommands.Add(":DEBUG:PRIMARY2:STATE?");
                                    nCommands.Add(":DEBUG:SECONDARY1:STATE?");
                                    nCommands.Add(":DEBUG:SECONDARY2:STATE?");
                                }
                                else if (Convert.ToInt32(result.DeviceValue) == 1)
                                {
                                    nCommands.Add(":FAULT:STATUS?");
                                    nCommands.Add(":OUTP:REG:FAULT?");
                                    nCommands.Add(":MOD1:FAULT:STATUS?");
                                    nCommands.Add(":DEBUG:PRIMARY1:STATUS?");
                                    nCommands.Add(":DEBUG:SECONDARY1:STATUS?");
                                    nCommands.Add(":DEBUG:PRIMARY1:PFC:FAULT?");
                                    nCommands.Add(":DEBUG:PRIMARY1:DAB:FAULT?");
                                    nCommands.Add(":DEBUG:SECONDARY1:FAULT?");
                                    nCommands.Add(":DEBUG:CONTROL:SIG?");
                                    nCommands.Add(":DEBUG:INTERFACE:LOG:DATA?");
                                    nCommands.Add(":DEBUG:PRIMARY1:LOG:DATA?");
                                    nCommands.Add(":DEBUG:PRIMARY1:DAB:LOG:DATA?");
                                    nCommands.Add(":DEBUG:SECONDARY1:BUCK:LOG:DATA?");
                                    nCommands.Add(":DEBUG:PRIMARY1:TEMPERATURE:LOG:DATA?");
                                    nCommands.Add(":DEBUG:SECONDARY1:TEMPERATURE:LOG:DATA?");
                                    nCommands.Add(":INTERFACE:STATE?");
                                    nCommands.Add(":DEBUG:PRIMARY1:STATE?");
                                    nCommands.Add(":DEBUG:SECONDARY1:STATE?");
                                }
                                // The full query list is read twice for each chassis. Each pass
                                // becomes its own block, so two snapshots of the same chassis
                                // follow one after the other in the file.
                                for (int j = 0; j < 2; j++)
                                {
                                    List<string> faultData = new List<string>();
                                    foreach (string cmd in nCommands)
                                    {
                                        // The chassis prefix goes directly before the list entry.
                                        // For example, chassis index 1 and ":FAULT:STATUS?" give
                                        // "SYST2:FAULT:STATUS?".
                                        result = SelectedDevice.CommunicationService.ReadWithoutUpdatingBusMonitor("SYST" + (i + 1) + cmd);
                                        // The pause comes after every query, so one pass of the
                                        // 44-query list takes at least 220 ms on top of the read
                                        // time.
                                        Thread.Sleep(5);
                                        if (result.IsOperationSuccessful)
                                        {
                                            faultData.Add(result.DeviceValue);
                                        }
                                        else
                                        {
                                            // A failed read still adds a line, so each reading
                                            // keeps the same position in the block as its query in
                                            // the list.
                                            faultData.Add("error getting fault");
                                        }
                                    }
                                    // The 1-based chassis number is passed so that the block
                                    // header names the chassis the readings came from.
                                    LogDebugFaultData(LogFilePath, faultData, i + 1);
                                }
                            }
                        }
                        // This completion message is sent even if some or all chassis were skipped
                        // because the configuration read failed.
                        WeakReferenceMessenger.Default.Send(new MessageItem
                        {
                            MessageType = MessageType.Information,
                            Data = string.Format("Fault data logging completed.")
                        });
                    }
                    else
                    {
                        string LogFilePath = Path.Combine(DefaultLogPath, string.Format("{0}.{1}.log", "DebugFault", DateTime.Now.ToString("yy_MM_dd-hh-mm_ss")));
                        // The fault report of this chassis opens the file, ahead of the debug
                        // readings.
                        writeFaultDatatoFile(LogFilePath);
                        // In the single-chassis path, a failed configuration read means no debug
                        // block and no completion message are written.
                        DeviceCommunication.Exceptions.ReadOperationResult result = SelectedDevice.CommunicationService.ReadWithoutUpdatingBusMonitor("CAL:MOD:COUNT:CONF?");
                        if (result.IsOperationSuccessful)
                        {
                            List<string> nCommands = new List<string>();
                            if (Convert.ToInt32(result.DeviceValue) == 3)
                            {
                                nCommands.Add(":FAULT:STATUS?");
                                nCommands.Add(":OUTP:REG:FAULT?");
                                nCommands.Add(":MOD1:FAULT:STATUS?");
                                nCommands.Add(":MOD2:FAULT:STATUS?");
                                nCommands.Add(":MOD3:FAULT:STATUS?");
                                nCommands.Add(":DEBUG:PRIMARY1:STATUS?");
                                nCommands.Add(":DEBUG:PRIMARY2:STATUS?");
                                nCommands.Add(":DEBUG:PRIMARY3:STATUS?");
                                nCommands.Add(":DEBUG:SECONDARY1:STATUS?");
                                nCommands.Add(":DEBUG:SECONDARY2:STATUS?");
                                nCommands.Add(":DEBUG:SECONDARY3:STATUS?");
                                nCommands.Add(":DEBUG:PRIMARY1:PFC:FAULT?");
                                nCommands.Add(":DEBUG:PRIMARY1:DAB:FAULT?");
                                nCommands.Add(":DEBUG:SECONDARY1:FAULT?");
                                nCommands.Add(":DEBUG:PRIMARY2:PFC:FAULT?");
                                nCommands.Add(":DEBUG:PRIMARY2:DAB:FAULT?");
                                nCommands.Add(":DEBUG:SECONDARY2:FAULT?");
                                nCommands.Add(":DEBUG:PRIMARY3:PFC:FAULT?");
                                nCommands.Add(":DEBUG:PRIMARY3:DAB:FAULT?");
                                nCommands.Add(":DEBUG:SECONDARY3:FAULT?");
                                nCommands.Add(":DEBUG:CONTROL:SIG?");
                                nCommands.Add(":DEBUG:INTERFACE:LOG:DATA?");
                                nCommands.Add(":DEBUG:PRIMARY1:LOG:DATA?");
                                nCommands.Add(":DEBUG:PRIMARY2:LOG:DATA?");
                                nCommands.Add(":DEBUG:PRIMARY3:LOG:DATA?");
                                nCommands.Add(":DEBUG:PRIMARY1:DAB:LOG:DATA?");
                                nCommands.Add(":DEBUG:PRIMARY2:DAB:LOG:DATA?");
                                nCommands.Add(":DEBUG:PRIMARY3:DAB:LOG:DATA?");
                                nCommands.Add(":DEBUG:SECONDARY1:BUCK:LOG:DATA?");
                                nCommands.Add(":DEBUG:SECONDARY2:BUCK:LOG:DATA?");
                                nCommands.Add(":DEBUG:SECONDARY3:BUCK:LOG:DATA?");
                                nCommands.Add(":DEBUG:PRIMARY1:TEMPERATURE:LOG:DATA?");
                                nCommands.Add(":DEBUG:PRIMARY2:TEMPERATURE:LOG:DATA?");
                                nCommands.Add(":DEBUG:PRIMARY3:TEMPERATURE:LOG:DATA?");
                                nCommands.Add(":DEBUG:SECONDARY1:TEMPERATURE:LOG:DATA?");
                                nCommands.Add(":DEBUG:SECONDARY2:TEMPERATURE:LOG:DATA?");
                                nCommands.Add(":DEBUG:SECONDARY3:TEMPERATURE:LOG:DATA?");
                                nCommands.Add(":INTERFACE:STATE?");
                                nCommands.Add(":DEBUG:PRIMARY1:STATE?");
                                nCommands.Add(":DEBUG:PRIMARY2:STATE?");
                                nCommands.Add(":DEBUG:PRIMARY3:STATE?");
                                nCommands.Add(":DEBUG:SECONDARY1:STATE?");
                                nCommands.Add(":DEBUG:SECONDARY2:STATE?");
                                nCommands.Add(":DEBUG:SECONDARY3:STATE?");
                            }
                            else if (Convert.ToInt32(result.DeviceValue) == 2)
                            {
                                nCommands.Add(":FAULT:STATUS?");
                                nCommands.Add(":OUTP:REG:FAULT?");
                                nCommands.Add(":MOD1:FAULT:STATUS?");
                                nCommands.Add(":MOD2:FAULT:STATUS?");
                                nCommands.Add(":DEBUG:PRIMARY1:STATUS?");
                                nCommands.Add(":DEBUG:PRIMARY2:STATUS?");
                                nCommands.Add(":DEBUG:SECONDARY1:STATUS?");
                                nCommands.Add(":DEBUG:SECONDARY2:STATUS?");
                                nCommands.Add(":DEBUG:PRIMARY1:PFC:FAULT?");
                                nCommands.Add(":DEBUG:PRIMARY1:DAB:FAULT?");
                                nCommands.Add(":DEBUG:SECONDARY1:FAULT?");
                                nCommands.Add(":DEBUG:PRIMARY2:PFC:FAULT?");
                                nCommands.Add(":DEBUG:PRIMARY2:DAB:FAULT?");
                                nCommands.Add(":DEBUG:SECONDARY2:FAULT?");
                                nCommands.Add(":DEBUG:CONTROL:SIG?");
                                nCommands.Add(":DEBUG:INTERFACE:LOG:DATA?");
                                nCommands.Add(":DEBUG:PRIMARY1:LOG:DATA?");
                                nCommands.Add(":DEBUG:PRIMARY2:LOG:DATA?");
                                nCommands.Add(":DEBUG:PRIMARY1:DAB:LOG:DATA?");
                                nCommands.Add(":DEBUG:PRIMARY2:DAB:LOG:DATA?");
                                nCommands.Add(":DEBUG:SECONDARY1:BUCK:LOG:DATA?");
                                nCommands.Add(":DEBUG:SECONDARY2:BUCK:LOG:DATA?");
                                nCommands.Add(":DEBUG:PRIMARY1:TEMPERATURE:LOG:DATA?");
                                nCommands.Add(":DEBUG:PRIMARY2:TEMPERATURE:LOG:DATA?");
                                nCommands.Add(":DEBUG:SECONDARY1:TEMPERATURE:LOG:DATA?");
                                nCommands.Add(":DEBUG:SECONDARY2:TEMPERATURE:LOG:DATA?");
                                nCommands.Add(":INTERFACE:STATE?");
                                nCommands.Add(":DEBUG:PRIMARY1:STATE?");
                                nCommands.Add(":DEBUG:PRIMARY2:STATE?");
                                nCommands.Add(":DEBUG:SECONDARY1:STATE?");
                                nCommands.Add(":DEBUG:SECONDARY2:STATE?");
                            }
                            else if (Convert.ToInt32(result.DeviceValue) == 1)
                            {
                                nCommands.Add(":FAULT:STATUS?");
                                nCommands.Add(":OUTP:REG:FAULT?");
                                nCommands.Add(":MOD1:FAULT:STATUS?");
                                nCommands.Add(":DEBUG:PRIMARY1:STATUS?");
                                nCommands.Add(":DEBUG:SECONDARY1:STATUS?");
                                nCommands.Add(":DEBUG:PRIMARY1:PFC:FAULT?");
                                nCommands.Add(":DEBUG:PRIMARY1:DAB:FAULT?");
                                nCommands.Add(":DEBUG:SECONDARY1:FAULT?");
                                nCommands.Add(":DEBUG:CONTROL:SIG?");
                                nCommands.Add(":DEBUG:INTERFACE:LOG:DATA?");
                                nCommands.Add(":DEBUG:PRIMARY1:LOG:DATA?");
                                nCommands.Add(":DEBUG:PRIMARY1:DAB:LOG:DATA?");
                                nCommands.Add(":DEBUG:SECONDARY1:BUCK:LOG:DATA?");
                                nCommands.Add(":DEBUG:PRIMARY1:TEMPERATURE:LOG:DATA?");
                                nCommands.Add(":DEBUG:SECONDARY1:TEMPERATURE:LOG:DATA?");
                                nCommands.Add(":INTERFACE:STATE?");
                                nCommands.Add(":DEBUG:PRIMARY1:STATE?");
                                nCommands.Add(":DEBUG:SECONDARY1:STATE?");
                            }
                            // As in the parallel path, two passes are made and each one produces a
                            // separate block in the file.
                            for (int i = 0; i < 2; i++)
                            {
                                List<string> faultData = new List<string>();
                                foreach (string cmd in nCommands)
                                {
                                    // The prefix is always "SYST1" here. For example,
                                    // ":FAULT:STATUS?" is sent as "SYST1:FAULT:STATUS?".
                                    result = SelectedDevice.CommunicationService.ReadWithoutUpdatingBusMonitor("SYST" + 1 + cmd);
                                    Thread.Sleep(5);
                                    if (result.IsOperationSuccessful)
                                    {
                                        faultData.Add(result.DeviceValue);
                                    }
                                    else
                                    {
                                        faultData.Add("error getting fault");
                                    }
                                }
                                LogDebugFaultData(LogFilePath, faultData, 1);
                            }
                            WeakReferenceMessenger.Default.Send(new MessageItem
                            {
                                MessageType = MessageType.Information,
                                Data = string.Format("Fault data logging completed.")
                            });
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                // Only failures in creating the log folder or starting the task reach this
                // handler.
                Logger.Log(Logger.LogSeverity.Error, "Error in writing Fault Data to file. " + ex.Message);
                WeakReferenceMessenger.Default.Send(new MessageItem
                {
                    MessageType = MessageType.Information,
                    Data = string.Format("Error logging fault data.")
                });
            }
        }

        /// <summary>
        /// Each call appends one block: a blank line, a header, and then the readings in the order
        /// they were queried. The caller must keep that order aligned with its query list.
        /// </summary>
        private void LogDebugFaultData(string LogFilePath, List<string> DebugFaultData, int chassisNumber)
        {
            // Log fault data to file.
            StreamWriter sw = new StreamWriter(LogFilePath, append: true);
            // The leading blank line separates this block from whatever was written before it in
            // the file.
            sw.WriteLine();
            // Invariant culture keeps the date format the same whatever the machine's regional
            // settings.
            sw.WriteLine("Date : " + DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture));
            // Only this line varies with chassisNumber. The operating mode, firmware and
            // controller lines below all come from SelectedDevice, whichever chassis the block is
            // for.
            sw.WriteLine("Chassis : " + chassisNumber.ToString());
            sw.WriteLine("Operating Mode : " + SelectedDevice.Module.OperatingMode.Name);
            sw.WriteLine("Programming Type : " + SelectedDevice.Module.ProgrammingType.Name);
            sw.WriteLine("Regulation Setting : " + SelectedDevice.Module.RegMode.Name);
            // This line makes a live device read each time a block is written, so its value can
            // differ between the two passes.
            sw.WriteLine("Displed : " + ReadValue.ReadStringLiveUpdate(SelectedDevice, CommandNames.DispLed, CancellationToken.None));
            sw.WriteLine("Communication Controller : " + SelectedDevice.DeviceInfo.CommunicationController);
            sw.WriteLine("System Interface : " + SelectedDevice.DeviceInfo.SystemInterface);
            sw.WriteLine("Primary Controller_1 : " + SelectedDevice.DeviceInfo.PrimaryController_Mod1);
            sw.WriteLine("Secondary Controller_1 : " + SelectedDevice.DeviceInfo.SecondaryController_Mod1);
            sw.WriteLine("Primary Controller_2 : " + SelectedDevice.DeviceInfo.PrimaryController_Mod2);
            sw.WriteLine("Secondary Controller_2 : " + SelectedDevice.DeviceInfo.SecondaryController_Mod2);
            sw.WriteLine("Primary Controller_3 : " + SelectedDevice.DeviceInfo.PrimaryController_Mod3);
            sw.WriteLine("Secondary Controller_3 : " + SelectedDevice.DeviceInfo.SecondaryController_Mod3);
            sw.WriteLine("Front Panel : " + SelectedDevice.DeviceInfo.FrontPanel);
            // Readings are written as bare lines with no labels. Their meaning comes only from
            // their position in the query list used by LogFaultData.
            foreach (string error in DebugFaultData) { sw.WriteLine(error); }
            // Closing the writer flushes the block, so the next call can open the same file and
            // append after it.
            sw.Close();
        }
    }
}
