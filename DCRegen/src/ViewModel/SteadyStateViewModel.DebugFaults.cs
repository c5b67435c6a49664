/*
 * Unlocks and loads per-module fault diagnostics for the selected device. A numeric entry in the
 * fault window's password box is checked, and a match sets CanBeViewed and starts
 * OnFaultTabChanged. On a background task, OnFaultTabChanged asks the device for its module count,
 * has readDebugfaultData send each fault command into the Mod1, Mod2 and Mod3 lists, then passes
 * those strings by fixed index to the DeviceFault parse methods and builds display collections on
 * the UI thread. OnLoadFaultDataFromFile fills the same three lists from a text file using the
 * same slot layout. All methods share state through SelectedDevice.Module.DeviceFault, so list
 * contents and index order must stay in step across them.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.Input;
using Telerik.Windows.Controls;
using DeviceCommunication.Exceptions;
using DCRegen.Models;
using System.Threading;
using Application = System.Windows.Application;


namespace DCRegen.ViewModel
{
    public partial class SteadyStateViewModel : ViewModelBase
    {

        #region Fault Detection

        /// <summary>
        /// Checks the password for the fault view by parsing the box text as an int and comparing
        /// it with a fixed value held in this method. An empty, non-numeric or out-of-range entry
        /// makes Int32.Parse throw, and the catch treats that the same as a wrong number.
        /// </summary>
        public void OnValidatePasswordCommand()
        {
            int password = 6867;
            int txtPassword = 0;

            try
            {
                var txt = faultWindow.txtCalibrationPassword.Password;
                // Int32.Parse accepts surrounding whitespace and a leading sign, but a decimal
                // point or letters throw and land in the catch.
                txtPassword = Int32.Parse(faultWindow?.txtCalibrationPassword.Password);



                // On a match both flags are set before OnFaultTabChanged runs, because that method
                // does nothing unless CanBeViewed is true.
                if (password == txtPassword)
                {
                    CanBeViewed = true;
                    PasswordError = false;
                    // Starts the background load at once so fault data appears without a further
                    // tab change; this call returns before the load finishes.
                    OnFaultTabChanged();
                }
                else
                {
                    // A wrong number clears CanBeViewed, so a view that was unlocked earlier is
                    // locked again.
                    CanBeViewed = false;
                    PasswordError = true;
                }
            }
            catch (Exception)
            {
                // Parse failures take the same path as a wrong number, and no exception reaches
                // the caller.
                CanBeViewed = false;
                PasswordError = true;
            }

          
        }

        /// <summary>
        /// Loads and decodes fault data for the selected device when the view is unlocked. The work
        /// runs on a thread-pool task so device I/O does not block the UI, and the method returns
        /// immediately. Any exception inside the task is swallowed, and the finally block resets
        /// IsLoading.
        /// </summary>
        public void OnFaultTabChanged()
        {
                 


            // Nothing runs while locked; in this code only the password check sets CanBeViewed to
            // true.
            if (CanBeViewed)
            {
                Task.Run(() =>
                {
                    try
                    {
                        // Set on the background thread and cleared both at the end of the try and
                        // in finally, so it does not stay true after an exception.
                        SelectedDevice.Module.DeviceFault.IsLoading = true;
                        int moduleCount = 0;

                        // Queried first because the count decides how many passes
                        // readDebugfaultData makes and which module branch below runs.
                        var moduleCountResponse = SelectedDevice.CommunicationService.ReadWithoutUpdatingBusMonitor("CAL:MOD:COUNT:CONF?");

                        // For demo devices the reply value is overwritten with three, so they take
                        // the three-module path whenever the read reports success.
                        if (SelectedDevice.IsDemoDevice)
                            moduleCountResponse.DeviceValue = "3";

                       
                            // If the count read fails, no lists are refreshed and the task falls
                            // through to clear IsLoading.
                            if (moduleCountResponse.IsOperationSuccessful)
                            {
                                // Convert.ToInt32 throws on a non-numeric reply; that lands in the
                                // catch before readDebugfaultData runs, so the lists keep their
                                // earlier contents.
                                moduleCount = Convert.ToInt32(moduleCountResponse.DeviceValue);


                            // When there is more than one chassis, the chassis in
                            // SelectedFollowerChassisNumber is queried; otherwise chassis 1 is
                            // used. For example, with follower 2 selected, every command goes out
                            // with a "SYST2" prefix.
                            if (SelectedDevice.Module.ChassisCount > 1)
                                readDebugfaultData(moduleCount, SelectedFollowerChassisNumber);
                            else
                                readDebugfaultData(moduleCount, 1);


 
                            // From here the lists filled above are read by fixed index. Module 1's
                            // list holds 15 entries: five status and fault words, two system
                            // entries, five logs and three states. Modules 2 and 3 hold 12 entries
                            // and have no system entries, so the primary log sits at index 7 for
                            // module 1 but at 5 for the others. An index past the end of a list
                            // throws, which the catch turns into the end of the load.
                            if (moduleCount == 3)
                            {
                                // These flags mark which module sections hold data; a three-module
                                // device sets all three.
                                SelectedDevice.Module.DeviceFault.IsAvaialble_Module1 = true;
                                SelectedDevice.Module.DeviceFault.IsAvaialble_Module2 = true;
                                SelectedDevice.Module.DeviceFault.IsAvaialble_Module3 = true;

                                //Module_1 
                                SelectedDevice.Module.DeviceFault.GetDebugPrimaryStatus(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[0].Data.ToString());
                                // In module 1's layout, indices 0 to 4 are status and fault words,
                                // 5 and 6 are the system entries only this list carries, 7 to 11
                                // are logs and 12 to 14 are states.
                                SelectedDevice.Module.DeviceFault.GetDebugSecondaryStatus(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[1].Data.ToString());
                                SelectedDevice.Module.DeviceFault.GetPFCFaults(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[2].Data.ToString());
                                SelectedDevice.Module.DeviceFault.GetDABFaults(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[3].Data.ToString());
                                SelectedDevice.Module.DeviceFault.GetBUCKFaults(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[4].Data.ToString());

                                SelectedDevice.Module.DeviceFault.GetSystemStatus(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[5].Data.ToString());
                                SelectedDevice.Module.DeviceFault.GetSystem_Data(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[6].Data.ToString());
                                SelectedDevice.Module.DeviceFault.GetPrimaryLog_Data(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[7].Data.ToString());
                                SelectedDevice.Module.DeviceFault.GetPrimaryDABLog_Data(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[8].Data.ToString());
                                SelectedDevice.Module.DeviceFault.GetSecondaryBUCKLog_Data(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[9].Data.ToString());

                                SelectedDevice.Module.DeviceFault.GetPrimaryTempLog_Data(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[10].Data.ToString());
                                SelectedDevice.Module.DeviceFault.GetSecondaryTempLog_Data(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[11].Data.ToString());

                                SelectedDevice.Module.DeviceFault.GetSystemState(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[12].Data.ToString());
                                SelectedDevice.Module.DeviceFault.GetPrimaryState(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[13].Data.ToString());
                                SelectedDevice.Module.DeviceFault.GetSecondaryState(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[14].Data.ToString());

                                // Dispatcher.Invoke is synchronous. The background thread waits
                                // here while module 1's display collections are built on the UI
                                // thread, and only then passes module 2's strings to the same
                                // parse methods. Only module 1's block calls
                                // GetSystem_StatusItems, which matches the system entries only its
                                // list holds.
                                Application.Current.Dispatcher.Invoke(() => 
                                {
                                    SelectedDevice.Module.DeviceFault.GetSystem_StatusItems();
                                    SelectedDevice.Module.DeviceFault.getDebugStatus_Mod1();
                                    SelectedDevice.Module.DeviceFault.getDebugFault_Mod1();
                                    SelectedDevice.Module.DeviceFault.GetDebugLogData_Mod1();
                                    SelectedDevice.Module.DeviceFault.getDebug_Mod1FaultData();
                                    SelectedDevice.Module.DeviceFault.GetModule_1State();
                                });


                                //Module 2
                                SelectedDevice.Module.DeviceFault.GetDebugPrimaryStatus(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod2[0].Data.ToString());
                                // Module 2 uses the 12-entry layout: 0 to 4 are status and faults,
                                // 5 to 9 are logs, and 10 and 11 are primary and secondary state,
                                // so no system parse happens here.
                                SelectedDevice.Module.DeviceFault.GetDebugSecondaryStatus(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod2[1].Data.ToString());
                                SelectedDevice.Module.DeviceFault.GetPFCFaults(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod2[2].Data.ToString());
                                SelectedDevice.Module.DeviceFault.GetDABFaults(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod2[3].Data.ToString());
                                SelectedDevice.Module.DeviceFault.GetBUCKFaults(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod2[4].Data.ToString());
                                SelectedDevice.Module.DeviceFault.GetPrimaryLog_Data(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod2[5].Data.ToString());
                                SelectedDevice.Module.DeviceFault.GetPrimaryDABLog_Data(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod2[6].Data.ToString());
                                SelectedDevice.Module.DeviceFault.GetSecondaryBUCKLog_Data(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod2[7].Data.ToString());
                                SelectedDevice.Module.DeviceFault.GetPrimaryTempLog_Data(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod2[8].Data.ToString());
                                SelectedDevice.Module.DeviceFault.GetSecondaryTempLog_Data(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod2[9].Data.ToString());

                                SelectedDevice.Module.DeviceFault.GetPrimaryState(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod2[10].Data.ToString());
                                SelectedDevice.Module.DeviceFault.GetSecondaryState(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod2[11].Data.ToString());

                                // Built on the UI thread before module 3's strings are parsed, in
                                // the same order as module 1's block.
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    SelectedDevice.Module.DeviceFault.getDebugStatus_Mod2();
                                    SelectedDevice.Module.DeviceFault.getDebugFault_Mod2();
                                    SelectedDevice.Module.DeviceFault.GetDebugLogData_Mod2();
                                    SelectedDevice.Module.DeviceFault.getDebug_Mod2FaultData();
                                    SelectedDevice.Module.DeviceFault.GetModule_2State();
                                });


                                //Module 3

                                SelectedDevice.Module.DeviceFault.GetDebugPrimaryStatus(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod3[0].Data.ToString());
                                // Same 12-entry layout as module 2, read from the module 3 list.
                                SelectedDevice.Module.DeviceFault.GetDebugSecondaryStatus(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod3[1].Data.ToString());
                                SelectedDevice.Module.DeviceFault.GetPFCFaults(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod3[2].Data.ToString());
                                SelectedDevice.Module.DeviceFault.GetDABFaults(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod3[3].Data.ToString());
                                SelectedDevice.Module.DeviceFault.GetBUCKFaults(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod3[4].Data.ToString());
                                SelectedDevice.Module.DeviceFault.GetPrimaryLog_Data(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod3[5].Data.ToString());
                                SelectedDevice.Module.DeviceFault.GetPrimaryDABLog_Data(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod3[6].Data.ToString());
                                SelectedDevice.Module.DeviceFault.GetSecondaryBUCKLog_Data(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod3[7].Data.ToString());
                                SelectedDevice.Module.DeviceFault.GetPrimaryTempLog_Data(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod3[8].Data.ToString());
                                SelectedDevice.Module.DeviceFault.GetSecondaryTempLog_Data(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod3[9].Data.ToString());

                                SelectedDevice.Module.DeviceFault.GetPrimaryState(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod3[10].Data.ToString());
                                SelectedDevice.Module.DeviceFault.GetSecondaryState(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod3[11].Data.ToString());

                                // Last UI step of the three-module path; after it the task clears
                                // IsLoading.
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    SelectedDevice.Module.DeviceFault.getDebugStatus_Mod3();
                                    SelectedDevice.Module.DeviceFault.getDebugFault_Mod3();
                                    SelectedDevice.Module.DeviceFault.GetDebugLogData_Mod3();
                                    SelectedDevice.Module.DeviceFault.getDebug_Mod3FaultData();
                                    SelectedDevice.Module.DeviceFault.GetModule_3State();
                                });
                            }

                            else if (moduleCount == 2)
                            {
                                // With two modules, the third section is marked unavailable and no
                                // module 3 data is read.
                                SelectedDevice.Module.DeviceFault.IsAvaialble_Module1 = true;
                                SelectedDevice.Module.DeviceFault.IsAvaialble_Module2 = true;
                                SelectedDevice.Module.DeviceFault.IsAvaialble_Module3 = false;

                                //Module_1 
                                SelectedDevice.Module.DeviceFault.GetDebugPrimaryStatus(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[0].Data.ToString());
                                // In this path indices 0 to 11 are parsed, but the state entries
                                // at 12 to 14 are not, and the UI block below does not call
                                // GetModule_1State.
                                SelectedDevice.Module.DeviceFault.GetDebugSecondaryStatus(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[1].Data.ToString());
                                SelectedDevice.Module.DeviceFault.GetPFCFaults(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[2].Data.ToString());
                                SelectedDevice.Module.DeviceFault.GetDABFaults(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[3].Data.ToString());
                                SelectedDevice.Module.DeviceFault.GetBUCKFaults(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[4].Data.ToString());

                                SelectedDevice.Module.DeviceFault.GetSystemStatus(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[5].Data.ToString());
                                SelectedDevice.Module.DeviceFault.GetSystem_Data(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[6].Data.ToString());
                                SelectedDevice.Module.DeviceFault.GetPrimaryLog_Data(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[7].Data.ToString());
                                SelectedDevice.Module.DeviceFault.GetPrimaryDABLog_Data(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[8].Data.ToString());
                                SelectedDevice.Module.DeviceFault.GetSecondaryBUCKLog_Data(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[9].Data.ToString());

                                SelectedDevice.Module.DeviceFault.GetPrimaryTempLog_Data(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[10].Data.ToString());
                                SelectedDevice.Module.DeviceFault.GetSecondaryTempLog_Data(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[11].Data.ToString());


                                // Module 1's collections are built before module 2's strings are
                                // parsed, as in the three-module path.
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    SelectedDevice.Module.DeviceFault.GetSystem_StatusItems();
                                    SelectedDevice.Module.DeviceFault.getDebugStatus_Mod1();
                                    SelectedDevice.Module.DeviceFault.getDebugFault_Mod1();
                                    SelectedDevice.Module.DeviceFault.GetDebugLogData_Mod1();
                                    SelectedDevice.Module.DeviceFault.getDebug_Mod1FaultData();
                                });


                                //Module 2
                                SelectedDevice.Module.DeviceFault.GetDebugPrimaryStatus(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod2[0].Data.ToString());
                                // Only indices 0 to 9 are parsed for module 2 here; its state
                                // entries at 10 and 11 are not read and GetModule_2State is not
                                // called.
                                SelectedDevice.Module.DeviceFault.GetDebugSecondaryStatus(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod2[1].Data.ToString());
                                SelectedDevice.Module.DeviceFault.GetPFCFaults(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod2[2].Data.ToString());
                                SelectedDevice.Module.DeviceFault.GetDABFaults(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod2[3].Data.ToString());
                                SelectedDevice.Module.DeviceFault.GetBUCKFaults(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod2[4].Data.ToString());
                                SelectedDevice.Module.DeviceFault.GetPrimaryLog_Data(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod2[5].Data.ToString());
                                SelectedDevice.Module.DeviceFault.GetPrimaryDABLog_Data(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod2[6].Data.ToString());
                                SelectedDevice.Module.DeviceFault.GetSecondaryBUCKLog_Data(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod2[7].Data.ToString());
                                SelectedDevice.Module.DeviceFault.GetPrimaryTempLog_Data(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod2[8].Data.ToString());
                                SelectedDevice.Module.DeviceFault.GetSecondaryTempLog_Data(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod2[9].Data.ToString());

                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    SelectedDevice.Module.DeviceFault.getDebugStatus_Mod2();
                                    SelectedDevice.Module.DeviceFault.getDebugFault_Mod2();
                                    SelectedDevice.Module.DeviceFault.GetDebugLogData_Mod2();
                                    SelectedDevice.Module.DeviceFault.getDebug_Mod2FaultData();
                                });
                            }
                            else
                            {

                                // Reached for any successfully read count other than 2 or 3,
                                // including 0 and 1. With a count of 0, readDebugfaultData makes
                                // no passes and leaves the lists empty, so on a real device the
                                // first index read throws and the catch ends the load.
                                if(!SelectedDevice.IsDemoDevice)
                                {
                                    // A real device on this path uses the full 15-entry module 1
                                    // layout, states included.
                                    SelectedDevice.Module.DeviceFault.IsAvaialble_Module1 = true;
                                    SelectedDevice.Module.DeviceFault.IsAvaialble_Module2 = false;
                                    SelectedDevice.Module.DeviceFault.IsAvaialble_Module3 = false;

                                    //Module_1 
                                    SelectedDevice.Module.DeviceFault.GetDebugPrimaryStatus(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[0].Data.ToString());
                                    SelectedDevice.Module.DeviceFault.GetDebugSecondaryStatus(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[1].Data.ToString());
                                    SelectedDevice.Module.DeviceFault.GetPFCFaults(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[2].Data.ToString());
                                    SelectedDevice.Module.DeviceFault.GetDABFaults(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[3].Data.ToString());
                                    SelectedDevice.Module.DeviceFault.GetBUCKFaults(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[4].Data.ToString());

                                    SelectedDevice.Module.DeviceFault.GetSystemStatus(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[5].Data.ToString());
                                    SelectedDevice.Module.DeviceFault.GetSystem_Data(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[6].Data.ToString());
                                    SelectedDevice.Module.DeviceFault.GetPrimaryLog_Data(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[7].Data.ToString());
                                    SelectedDevice.Module.DeviceFault.GetPrimaryDABLog_Data(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[8].Data.ToString());
                                    SelectedDevice.Module.DeviceFault.GetSecondaryBUCKLog_Data(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[9].Data.ToString());

                                    SelectedDevice.Module.DeviceFault.GetPrimaryTempLog_Data(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[10].Data.ToString());
                                    SelectedDevice.Module.DeviceFault.GetSecondaryTempLog_Data(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[11].Data.ToString());

                                    SelectedDevice.Module.DeviceFault.GetSystemState(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[12].Data.ToString());
                                    SelectedDevice.Module.DeviceFault.GetPrimaryState(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[13].Data.ToString());
                                    SelectedDevice.Module.DeviceFault.GetSecondaryState(SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[14].Data.ToString());
                                }
                              

                                // Demo devices do not read the lists. They pass fixed sample
                                // strings of the same shapes through the same parse methods, so
                                // the display fills without device replies.
                                if(SelectedDevice.IsDemoDevice)
                                {
                                    SelectedDevice.Module.DeviceFault.IsAvaialble_Module1 = true;
                                    SelectedDevice.Module.DeviceFault.IsAvaialble_Module2 = false;
                                    SelectedDevice.Module.DeviceFault.IsAvaialble_Module3 = false;
                                    SelectedDevice.Module.DeviceFault.GetDebugPrimaryStatus("1:#H0000B6F7");
                                    SelectedDevice.Module.DeviceFault.GetDebugSecondaryStatus("1:#H0000000F");
                                    SelectedDevice.Module.DeviceFault.GetPFCFaults("1:#H0000000F");
                                    SelectedDevice.Module.DeviceFault.GetDABFaults("1:#H0000000B");
                                    SelectedDevice.Module.DeviceFault.GetBUCKFaults("1:#H00000240");

                                    SelectedDevice.Module.DeviceFault.GetSystemStatus("CNTLSIG_REGS: 0x00003393, MOD_GOOD_STATUS: 0x0000003F, PRI_SEC_MOD_STATUS: 0x00000FFF, MOD_FLT_REGS: 0x00000000, MAIN_RLY_ONTIME: 0x00000000, SFT_RLY_ONTIME: 0x00000000");
                                    SelectedDevice.Module.DeviceFault.GetSystem_Data("344.00,-297.00,-102.17,3.49,327.16,-9.38,267.29,2910.00,2910.00,2940.00,0.00,-10916.03,0.00,0.00,0.00");
                                    SelectedDevice.Module.DeviceFault.GetPrimaryLog_Data("851.16,0.67,0.11,-0.64,0.00,509.76,10.08,0.15,1.00,-500.84,78.84,405.26,399.75,406.79,398.44,50.37,3.08,498.88,-1.21");
                                    SelectedDevice.Module.DeviceFault.GetPrimaryDABLog_Data("-0.44,-0.27,485.91,1.00,-3.01");
                                    SelectedDevice.Module.DeviceFault.GetSecondaryBUCKLog_Data("-23.84,-27.61,-34.94,-28.87,499.14,336.45,1.13,-0.45,-1.58");

                                    SelectedDevice.Module.DeviceFault.GetPrimaryTempLog_Data("43.18,23.79,50.70,67.13,28.96,27.12");
                                    SelectedDevice.Module.DeviceFault.GetSecondaryTempLog_Data("42.09,38.98,31.53,30.73,30.21,31.87");

                                    // The demo sets the CPU1 system state directly with a fixed
                                    // argument instead of parsing the three state strings.
                                    SelectedDevice.Module.DeviceFault.getSystemState_CPU1(5);
                                    
                                }

                               

                                // Runs for both the real and the demo single-module case, after
                                // their parse calls.
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    SelectedDevice.Module.DeviceFault.GetSystem_StatusItems();
                                    SelectedDevice.Module.DeviceFault.getDebugStatus_Mod1();
                                    SelectedDevice.Module.DeviceFault.getDebugFault_Mod1();
                                    SelectedDevice.Module.DeviceFault.GetDebugLogData_Mod1();
                                    SelectedDevice.Module.DeviceFault.getDebug_Mod1FaultData();
                                    SelectedDevice.Module.DeviceFault.GetModule_1State();
                                });
                            }
                        }

                        // Normal end of the task; the finally block clears IsLoading again, which
                        // changes nothing here.
                        SelectedDevice.Module.DeviceFault.IsLoading = false;
                        return;


                    }
                    catch (Exception ex)
                    {
                        // A bad count reply, an index past a list's end or a parse method throwing
                        // all end the load here without notice, and anything the parse methods had
                        // already set stays as it is.
                        return;
                    }

                    finally
                    {
                        // Runs on every exit from the try, so the loading indicator is always
                        // turned off.
                        SelectedDevice.Module.DeviceFault.IsLoading = false;
                    }
                });
            }
        }

        /// <summary>
        /// Fills the three per-module fault lists by sending each command that getFaultCommandList
        /// builds for the given count. A command whose ModuleCount equals a pass's module number is
        /// sent on that pass, and one with ModuleCount 0 is sent once, on the first pass, into
        /// module 1's list. Commands numbered above the count are never sent. For modules 1 to 3,
        /// every sent command adds one entry, either the reply or the text "error getting fault",
        /// so entry positions follow command-list order even when reads fail. OnFaultTabChanged
        /// relies on those positions.
        /// </summary>
        private void readDebugfaultData(int moduleCount, int chassisNumver)
        {
            
            // All four collections are cleared first so a repeated load starts from empty lists;
            // appending after old entries would shift every index OnFaultTabChanged reads.
            SelectedDevice.Module.DeviceFault.FultCommandList.Clear();
            SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1.Clear();
            SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod2.Clear();
            SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod3.Clear();

            // The command list is rebuilt on each call because it depends on the module count.
            SelectedDevice.Module.DeviceFault.getFaultCommandList(moduleCount);

            // Pass i covers module i + 1; a count of 0 makes no passes and leaves all three data
            // lists empty.
            for (int i = 0; i < moduleCount; i++)
            {

                foreach (var item in SelectedDevice.Module.DeviceFault.FultCommandList)
                {
                    
                    // Only a command whose ModuleCount equals this pass's module number is sent
                    // here; 0 never matches because pass numbers start at 1.
                    if (item.ModuleCount >= 0 && item.ModuleCount == i + 1)
                    {
                        // The query joins "SYST", the chassis number and the command name with no
                        // separator, so on chassis 1 a command goes out as "SYST1" followed by its
                        // name.
                        var response = SelectedDevice.CommunicationService.ReadWithoutUpdatingBusMonitor("SYST" + chassisNumver.ToString() + item.CommandName);
                        // Each read is followed by a 5 ms pause before the next query, so 40
                        // commands cost at least 200 ms in sleeps alone.
                        Thread.Sleep(5);
                        if (response.IsOperationSuccessful)
                        {
                            // The reply goes to the list for this pass: pass 0 to module 1, pass 1
                            // to module 2, pass 2 to module 3.
                            if (i == 0)
                                SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1.Add(new DebugFaultItem() { FaultName = item.CommandName, ModuleNo = i + 1, Data = response.DeviceValue });

                            else if (i == 1)
                                SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod2.Add(new DebugFaultItem() { FaultName = item.CommandName, ModuleNo = i + 1, Data = response.DeviceValue });

                            else if (i == 2)
                                SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod3.Add(new DebugFaultItem() { FaultName = item.CommandName, ModuleNo = i + 1, Data = response.DeviceValue });
                        }

                        else
                        {
                            // A failed read still adds an entry with the error text so later
                            // entries keep their index.
                            if (i == 1)
                                SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod2.Add(new DebugFaultItem() { FaultName = item.CommandName, ModuleNo = i + 1, Data = "error getting fault" });

                            else if (i == 2)
                                SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod3.Add(new DebugFaultItem() { FaultName = item.CommandName, ModuleNo = i + 1, Data = "error getting fault" });

                            else
                                SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1.Add(new DebugFaultItem() { FaultName = item.CommandName, ModuleNo = i + 1, Data = "error getting fault" });
                        }

                    }

                    // Commands with ModuleCount 0 go out only on the first pass and are added to
                    // module 1's list in command-list order alongside module 1's own commands.
                    if (item.ModuleCount == 0 && i == 0)
                    {
                        var response = SelectedDevice.CommunicationService.ReadWithoutUpdatingBusMonitor("SYST" + chassisNumver.ToString() + item.CommandName);
                        Thread.Sleep(5);

                        if (response.IsOperationSuccessful)
                        {
                            SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1.Add(new DebugFaultItem() { FaultName = item.CommandName, ModuleNo = i + 1, Data = response.DeviceValue });
                        }

                        else
                        {
                            // The error entry on failure keeps module 1's indices aligned.
                            SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1.Add(new DebugFaultItem() { FaultName = item.CommandName, ModuleNo = i + 1, Data = "error getting fault" });
                        }

                    }

                }

            }

        }

        /// <summary>
        /// Loads fault strings from a user-chosen text file into the three per-module lists, using
        /// the index layout OnFaultTabChanged reads. All of it, the dialog included, runs inside
        /// Dispatcher.Invoke on the UI thread, so a background caller blocks until the dialog
        /// closes and the lists are filled. It only fills the lists and calls no parse or display
        /// method.
        /// </summary>
        public void OnLoadFaultDataFromFile()
        {
            string FileName = "";
            Application.Current.Dispatcher.Invoke(() =>
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();

                // The dialog opens in Resources\FaultLog under the process's current working
                // directory, which need not be the executable's folder.
                openFileDialog.InitialDirectory = Environment.CurrentDirectory + @"\Resources\FaultLog";

                // The dialog result is ignored; cancelling leaves FileName empty, which the check
                // below treats as no file chosen.
                openFileDialog.ShowDialog();

                if (!string.IsNullOrEmpty(openFileDialog.FileName))
                {
                    FileName = openFileDialog.FileName;

                    var lines = System.IO.File.ReadAllLines(FileName);

                    // The lists are cleared before any line is read by index, so a short file
                    // leaves blank or partly filled slots instead of the earlier data.
                    SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1.Clear();
                    SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod2.Clear();
                    SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod3.Clear();

                    // Fifteen blank slots per list make every fixed index below valid; modules 2
                    // and 3 use only slots 0 to 11, so their last three stay blank.
                    for (int i = 0; i < 15; i++)
                    {
                        SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1.Add(new DebugFaultItem() { FaultName = "", ModuleNo = 0, Data = "" });
                        SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod2.Add(new DebugFaultItem() { FaultName = "", ModuleNo = 0, Data = "" });
                        SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod3.Add(new DebugFaultItem() { FaultName = "", ModuleNo = 0, Data = "" });
                    }


                    SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[0].Data = lines[8].ToString();
                    SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod2[0].Data = lines[9].ToString();
                    SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod3[0].Data = lines[10].ToString();

                    SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[1].Data = lines[11].ToString();
                    SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod2[1].Data = lines[12].ToString();
                    SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod3[1].Data = lines[13].ToString();

                    SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[2].Data = lines[14].ToString();

                    SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[3].Data = lines[15].ToString();

                    SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[4].Data = lines[16].ToString();

                    SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod2[2].Data = lines[17].ToString();

                    SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod2[3].Data = lines[18].ToString();

                    SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod2[4].Data = lines[19].ToString();

                    SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod3[2].Data = lines[20].ToString();

                    SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod3[3].Data = lines[21].ToString();

                    SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod3[4].Data = lines[22].ToString();

                    SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[5].Data = lines[23].ToString();

                    SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[6].Data = lines[24].ToString();
                    SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[7].Data = lines[25].ToString();
                    SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod2[5].Data = lines[26].ToString();
                    SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod3[5].Data = lines[27].ToString();


                    SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[8].Data = lines[28].ToString();
                    SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod2[6].Data = lines[29].ToString();
                    SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod3[6].Data = lines[30].ToString();

                    SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[9].Data = lines[31].ToString();
                    SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod2[7].Data = lines[32].ToString();
                    SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod3[7].Data = lines[33].ToString();

                    SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[10].Data = lines[34].ToString();
                    SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod2[8].Data = lines[35].ToString();
                    SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod3[8].Data = lines[36].ToString();

                    SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[11].Data = lines[37].ToString();
                    SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod2[9].Data = lines[38].ToString();
                    SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod3[9].Data = lines[39].ToString();


                    // The state slots do not come from the file. They get fixed strings of the
                    // form "cpu1 state: n, cpu2 state: n" at module 1 slots 12 to 14 and at slots
                    // 10 and 11 for modules 2 and 3.
                    SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[12].Data = "cpu1 state: 4, cpu2 state: 4";
                    SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[13].Data = "cpu1 state: 6, cpu2 state: 5";
                    SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod2[10].Data = "cpu1 state: 6, cpu2 state: 5";
                    SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod3[10].Data = "cpu1 state: 6, cpu2 state: 5";
                    SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod1[14].Data = "cpu1 state: 3, cpu2 state: 3";
                    SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod2[11].Data = "cpu1 state: 3, cpu2 state: 3";
                    SelectedDevice.Module.DeviceFault.DebugFault_Data_Mod3[11].Data = "cpu1 state: 3, cpu2 state: 3";

                }
            });
        }

        #endregion


    }

}
