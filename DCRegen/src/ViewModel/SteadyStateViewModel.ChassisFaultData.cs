/*
 * Writes fault reports for one chassis or for every faulted follower chassis to a log file, reads
 * a chassis's fault state from the device into the shared DeviceFault model, and sends sink
 * resistance edits to the instrument. getSelectedFaultData is the core step: it reads the system
 * fault status for a chassis, tests bit masks from FaultList, and fetches only the detailed
 * module, over-temperature and regulation statuses whose mask bits are set. The two file writers
 * then read the populated DeviceFault lists. Because everything goes through
 * SelectedDevice.Module.DeviceFault, each refresh overwrites the data of the chassis read before
 * it, so writing must follow reading for the same chassis.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using DCRegen.Models;
using DCRegen.Views.SubViews.SteadyState;
using DeviceCommunication.Logging;
using DCRegen.Utility;
using Telerik.Windows.Controls;

namespace DCRegen.ViewModel
{
    public partial class SteadyStateViewModel : ViewModelBase
    {
        /// <summary>
        /// Appends one report block for the chassis whose faults are already loaded in
        /// SelectedDevice.Module.DeviceFault, with four sections: system, module, module
        /// over-temperature and regulation faults. It reads DeviceFault as it stands and does no
        /// device I/O of its own.
        /// </summary>
        private void writeFaultDatatoFile(string LogFilePath)
        {
            // The second argument opens the log in append mode, so earlier reports stay in the
            // file and each call adds a block after them.
            StreamWriter sw = new StreamWriter(LogFilePath, true);

            sw.WriteLine();
            sw.WriteLine("Date : " + DateTime.Now.ToString(CultureInfo.InvariantCulture));
            // Nothing is ever added to sbb, so every later sw.WriteLine(sbb.ToString()) writes a
            // blank separator line.
            StringBuilder sbb = new StringBuilder();
            sw.WriteLine(sbb.ToString());

            StringBuilder sb = new StringBuilder();
            // The section header, its line break and a leading tab stay in the builder and are
            // written in the same WriteLine as the first entry. The first entry therefore sits
            // under the header with two leading tabs, and later entries with one.
            sb.Append("\tChassis -" + SelectedDevice.Module.ChassisNumber + "  System Fault \t");
            sb.AppendLine();
            sb.Append("\t");

            // Writes one line per system fault name and clears the builder after each, so each
            // later entry starts with only its own tab.
            foreach (var item in SelectedDevice.Module.DeviceFault.Faults)
            {
                sb.Append("\t");
                sb.Append(item.Name);
                sw.WriteLine(sb.ToString());
                sb.Clear();
            }
            sw.WriteLine(sbb.ToString());
            // If Faults was empty, the header was never written, and this Clear drops it, so the
            // file gets no System Fault heading for that chassis.
            sb.Clear();

            sb.Append("\tChassis -" + SelectedDevice.Module.ChassisNumber + "  Module Fault \t");
            sb.AppendLine();
            sb.Append("\t");

            // Each ModuleFaults row becomes one line of three tab-separated columns, one per
            // module.
            if (SelectedDevice.Module.DeviceFault.IsModuleFault)
            {
                foreach (var item in SelectedDevice.Module.DeviceFault.ModuleFaults)
                {
                    // Two tabs between columns keep them aligned under the section heading.
                    sb.Append("\t");
                    sb.Append(item.Module_1_Fault);
                    sb.Append("\t");
                    sb.Append("\t");
                    sb.Append(item.Module_2_Fault);
                    sb.Append("\t");
                    sb.Append("\t");
                    sb.Append(item.Module_3_Fault);
                    sw.WriteLine(sb.ToString());
                    sb.Clear();
                }

            }
            else
            {
                // When the flag is false, the header is written with a "No Fault" line, so this
                // section always appears in the file.
                sb.Append("\t");
                sb.Append("No Fault");
                sw.WriteLine(sb.ToString());
                sb.Clear();
            }

            sw.WriteLine(sbb.ToString());
            sb.Clear();

            sb.Append("\tChassis -" + SelectedDevice.Module.ChassisNumber + "  Module OTP Fault \t");
            sb.AppendLine();
            sb.Append("\t");

            // Same layout as the module section, but it reads the over-temperature rows from
            // Module_OTP_Faults.
            if (SelectedDevice.Module.DeviceFault.IsModuleOTP_Fault)
            {
                foreach (var item in SelectedDevice.Module.DeviceFault.Module_OTP_Faults)
                {
                    sb.Append("\t");
                    sb.Append(item.Module_1_Fault);
                    sb.Append("\t");
                    sb.Append("\t");
                    sb.Append(item.Module_2_Fault);
                    sb.Append("\t");
                    sb.Append("\t");
                    sb.Append(item.Module_3_Fault);
                    sw.WriteLine(sb.ToString());
                    sb.Clear();
                }

            }
            else
            {
                sb.Append("\t");
                sb.Append("No Fault");
                sw.WriteLine(sb.ToString());
                sb.Clear();
            }

            sw.WriteLine(sbb.ToString());
            sb.Clear();

            sb.Append("\tChassis -" + SelectedDevice.Module.ChassisNumber + "  Regulation Fault \t");
            sb.AppendLine();
            sb.Append("\t");

            // Regulation faults are listed one name per line, like the system faults, with "No
            // Fault" when the flag is false.
            if (SelectedDevice.Module.DeviceFault.IsRegulationFault)
            {
                foreach (var item in SelectedDevice.Module.DeviceFault.Regulation_Faults)
                {
                    sb.Append("\t");
                    sb.Append(item.Name);
                    sw.WriteLine(sb.ToString());
                    sb.Clear();
                }

            }
            else
            {
                sb.Append("\t");
                sb.Append("No Fault");
                sw.WriteLine(sb.ToString());
                sb.Clear();
            }

            sw.WriteLine(sbb.ToString());
            sb.Clear();
            // sb was just cleared, so this adds a second blank line to close the block before
            // Close flushes and releases the file.
            sw.WriteLine(sb.ToString());
            sw.Close();
        }
        /// <summary>
        /// Writes one report block covering every follower chassis whose HasFault is set. For each
        /// one it reloads the device data before writing, so the file shows each chassis's own
        /// current faults and not a cached view.
        /// </summary>
        private void writeFaultDatatoFile1(string LogFilePath)
        {
            StreamWriter sw = new StreamWriter(LogFilePath, true);
            sw.WriteLine();
            sw.WriteLine("Date : " + DateTime.Now.ToString(CultureInfo.InvariantCulture));
            StringBuilder sbb = new StringBuilder();
            sw.WriteLine(sbb.ToString());

            StringBuilder sb = new StringBuilder();
            // Chassis without HasFault are skipped completely and leave no header in the file.
            foreach (var item in FollowerChassisCollection)
            {
                if (item.HasFault)
                {
                    // Chassis numbers are 1-based positions in the collection; for example, the
                    // third entry is reported as chassis 3. IndexOf returns the first equal item,
                    // so duplicate entries would share a number.
                    int ChassisNumber = FollowerChassisCollection.IndexOf(item) + 1;
                    // Must run before the sections below, because they read the shared DeviceFault
                    // state that this call rewrites. After the loop, DeviceFault holds the data of
                    // the last faulted chassis.
                    getSelectedFaultData(ChassisNumber);

                    sb.Append("\tChassis -" + ChassisNumber + "  System Fault \t");
                    sb.AppendLine();
                    sb.Append("\t");
                    foreach (var item1 in SelectedDevice.Module.DeviceFault.Faults)
                    {
                        sb.Append("\t");
                        sb.Append(item1.Name);
                        sw.WriteLine(sb.ToString());
                        sb.Clear();
                    }
                    sw.WriteLine(sbb.ToString());
                    sb.Clear();

                    sb.Append("\tChassis -" + ChassisNumber + "  Module Fault \t");
                    sb.AppendLine();
                    sb.Append("\t");

                    if (SelectedDevice.Module.DeviceFault.IsModuleFault)
                    {
                        foreach (var item1 in SelectedDevice.Module.DeviceFault.ModuleFaults)
                        {
                            sb.Append("\t");
                            sb.Append(item1.Module_1_Fault);
                            sb.Append("\t");
                            sb.Append("\t");
                            sb.Append(item1.Module_2_Fault);
                            sb.Append("\t");
                            sb.Append("\t");
                            sb.Append(item1.Module_3_Fault);
                            sw.WriteLine(sb.ToString());
                            sb.Clear();
                        }

                    }
                    else
                    {
                        sb.Append("\t");
                        sb.Append("No Fault");
                        sw.WriteLine(sb.ToString());
                        sb.Clear();
                    }

                    sw.WriteLine(sbb.ToString());
                    sb.Clear();

                    sb.Append("\tChassis -" + ChassisNumber + "  Module OTP Fault \t");
                    sb.AppendLine();
                    sb.Append("\t");
                    if (SelectedDevice.Module.DeviceFault.IsModuleOTP_Fault)
                    {
                        foreach (var item1 in SelectedDevice.Module.DeviceFault.Module_OTP_Faults)
                        {
                            sb.Append("\t");
                            sb.Append(item1.Module_1_Fault);
                            sb.Append("\t");
                            sb.Append("\t");
                            sb.Append(item1.Module_2_Fault);
                            sb.Append("\t");
                            sb.Append("\t");
                            sb.Append(item1.Module_3_Fault);
                            sw.WriteLine(sb.ToString());
                            sb.Clear();
                        }

                    }
                    else
                    {
                        sb.Append("\t");
                        sb.Append("No Fault");
                        sw.WriteLine(sb.ToString());
                        sb.Clear();
                    }

                    sw.WriteLine(sbb.ToString());
                    sb.Clear();

                    sb.Append("\tChassis -" + ChassisNumber + "  Regulation Fault \t");
                    sb.AppendLine();
                    sb.Append("\t");
                    if (SelectedDevice.Module.DeviceFault.IsRegulationFault)
                    {
                        foreach (var item1 in SelectedDevice.Module.DeviceFault.Regulation_Faults)
                        {
                            sb.Append("\t");
                            sb.Append(item1.Name);
                            sw.WriteLine(sb.ToString());
                            sb.Clear();
                        }

                    }
                    else
                    {
                        sb.Append("\t");
                        sb.Append("No Fault");
                        sw.WriteLine(sb.ToString());
                        sb.Clear();
                    }

                    sw.WriteLine(sbb.ToString());
                    sb.Clear();
                }

            }
            // The builder is empty after each chassis, so this writes a closing blank line. If no
            // chassis had a fault, the block holds only the date and blank lines.
            sw.WriteLine(sb.ToString());

            sw.Close();
        }

        /// <summary>
        /// Returns the 32 bits of number as 0/1 values, most significant bit first at index 0.
        /// </summary>
        public static int[] ConvertIntegerToBinaryArray(int number)
        {
            int length = 32;
            int[] result = new int[length];

            for (int i = 0; i < length; i++)
            {
                // Bit i goes to index 31 - i. For example, 5 (binary 101) gives 1, 0, 1 in the
                // last three slots and 0 elsewhere, and a negative number has a 1 at index 0 from
                // its sign bit.
                result[length - 1 - i] = (number >> i) & 1;
            }

            return result;
        }

        /// <summary>
        /// Reloads DeviceFault for one chassis. It reads the system status word, then reads
        /// detailed statuses only for the module, over-temperature and foldback bits that are set,
        /// and clears the lists of modules that are not set or not present. Any exception is logged
        /// and stops the refresh, which can leave DeviceFault partly updated.
        /// </summary>
        private void getSelectedFaultData(int ChassisNumber)
        {
            try
            {
                // 0 is treated as chassis 1, which also covers a caller passing IndexOf(-1) + 1.
                if (ChassisNumber == 0)
                    ChassisNumber = 1;
                int num_modules = 0;
                // The configured module count decides how many per-module statuses are queried
                // below. Passing it as a literal query bypasses the bus monitor.
                var countCOnf = SelectedDevice.CommunicationService.ReadWithoutUpdatingBusMonitor("CAL:MOD:COUNT:CONF?");
                if (SelectedDevice.IsDemoDevice)
                {
                    // Demo devices always report three modules, so every module path can be
                    // exercised without hardware.
                    countCOnf.DeviceValue = "3";
                }
                // If the read fails, num_modules stays 0 and control later falls into the final
                // else branch, which handles module 1 only. A non-numeric value makes Convert
                // throw, which the catch logs.
                if (countCOnf.IsOperationSuccessful)
                {
                    num_modules = Convert.ToInt32(countCOnf.DeviceValue);
                }


                // The raw status string, for example "#H0005", is parsed as hex below and is also
                // handed to GetFaults at the end.
                string readVlaueFLTStatus = ReadValue.ReadErrorString(SelectedDevice, CommandNames.SystemFaultStatus, ChassisNumber);

                // This is an assignment: CheckFault's result is stored in SelectedFollowerFault
                // and also decides the branch. When it is false, none of the lists below are
                // refreshed and they keep their previous contents.
                if (SelectedDevice.Module.DeviceFault.SelectedFollowerFault = SelectedDevice.Module.DeviceFault.CheckFault(readVlaueFLTStatus))
                {
                    // Resets the summary flags before the detail reads. The Get... calls below are
                    // what set them again, so stale true values from a previous chassis do not
                    // carry over.
                    SelectedDevice.Module.DeviceFault.IsModuleFault = false;
                    SelectedDevice.Module.DeviceFault.IsModuleOTP_Fault = false;
                    SelectedDevice.Module.DeviceFault.IsRegulationFault = false;
                    SelectedDevice.Module.DeviceFault.IsModule1Fault = false;
                    SelectedDevice.Module.DeviceFault.IsModule2Fault = false;
                    SelectedDevice.Module.DeviceFault.IsModule3Fault = false;
                    SelectedDevice.Module.DeviceFault.IsModule1OTP_Fault = false;
                    SelectedDevice.Module.DeviceFault.IsModule2OTP_Fault = false;
                    SelectedDevice.Module.DeviceFault.IsModule3OTP_Fault = false;
                    // getHexValue strips the "#H" or "0x" prefix so the string can be parsed as
                    // hexadecimal, for example "#H0005" becomes 5.
                    bool b = UInt64.TryParse(getHexValue(readVlaueFLTStatus), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out UInt64 hexvaue);
                    bool b1;
                    bool b2;
                    bool b3;
                    bool b4;
                    bool b5;
                    bool b6;
                    bool b7;
                    // Three modules query all six detail statuses, two modules query four and
                    // clear module 3, and any other count queries only module 1 and clears modules
                    // 2 and 3.
                    if (num_modules == 3)
                    {
                        // The bit mask for each fault comes from FaultList by a case-insensitive
                        // name match, so the masks follow the list and not constants in this file.
                        var module1 = SelectedDevice.Module.FaultList.FirstOrDefault(x => x.Name.ToLowerInvariant() == "module 1 fault".ToLowerInvariant()).HexValue;
                        b1 = UInt64.TryParse(getHexValue(module1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out UInt64 module_1_hexvaue);
                        // The test passes only when every bit of the mask is set in the status.
                        // For example, status 0x5 and mask 0x4 give 0x5 & 0x4 = 0x4, which equals
                        // the mask, so the Module 1 detail status is read.
                        if ((hexvaue & module_1_hexvaue) == module_1_hexvaue)
                        {
                            string readVlaueFault_1 = ReadValue.ReadErrorString(SelectedDevice, CommandNames.Module1FaultStatus, ChassisNumber);
                            SelectedDevice.Module.DeviceFault.GetModule_1Faults(readVlaueFault_1);
                        }
                        else
                        {
                            // Clearing keeps a module that is no longer faulted from showing an
                            // earlier chassis's entries.
                            SelectedDevice.Module.DeviceFault.Module_1_Faults.Clear();
                        }


                        var module2 = SelectedDevice.Module.FaultList.FirstOrDefault(x => x.Name.ToLowerInvariant() == "module 2 fault".ToLowerInvariant()).HexValue;
                        b2 = UInt64.TryParse(getHexValue(module2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out UInt64 module_2_hexvaue);
                        if ((hexvaue & module_2_hexvaue) == module_2_hexvaue)
                        {
                            string readVlaueModule_2 = ReadValue.ReadErrorString(SelectedDevice, CommandNames.Module2FaultStatus, ChassisNumber);
                            SelectedDevice.Module.DeviceFault.GetModule_2Faults(readVlaueModule_2);
                        }
                        else
                        {
                            SelectedDevice.Module.DeviceFault.Module_2_Faults.Clear();
                        }

                        var module3 = SelectedDevice.Module.FaultList.FirstOrDefault(x => x.Name.ToLowerInvariant() == "module 3 fault".ToLowerInvariant()).HexValue;
                        b3 = UInt64.TryParse(getHexValue(module3), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out UInt64 module_3_hexvaue);
                        if ((hexvaue & module_3_hexvaue) == module_3_hexvaue)
                        {
                            string readVlaueModule_3 = ReadValue.ReadErrorString(SelectedDevice, CommandNames.Module3FaultStatus, ChassisNumber);
                            SelectedDevice.Module.DeviceFault.GetModule_3Faults(readVlaueModule_3);
                        }
                        else
                        {
                            SelectedDevice.Module.DeviceFault.Module_3_Faults.Clear();
                        }


                        // Runs after all three module fault lists are settled and before the
                        // over-temperature reads, because it rebuilds ModuleFaults_New from
                        // Module_1/2/3_Faults only.
                        getModuleFaults();

                        // The over-temperature checks repeat the mask test with each module's
                        // "over temperature fault" entry and fill the Module_OTP_Faults_n lists.
                        var module1Temp = SelectedDevice.Module.FaultList.FirstOrDefault(x => x.Name.ToLowerInvariant() == "module 1 over temperature fault".ToLowerInvariant()).HexValue;
                        var module1TempHex = getHexValue(module1Temp);
                        b4 = UInt64.TryParse(module1TempHex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out UInt64 module_1_temp_hexvaue);
                        if ((hexvaue & module_1_temp_hexvaue) == module_1_temp_hexvaue)
                        {
                            string readVlaueOTP_1 = ReadValue.ReadErrorString(SelectedDevice, CommandNames.Module1OTP_FaultStatus, ChassisNumber);
                            SelectedDevice.Module.DeviceFault.GetModuleOTPFaults_1(readVlaueOTP_1);
                        }
                        else
                        {
                            SelectedDevice.Module.DeviceFault.Module_OTP_Faults_1.Clear();
                        }

                        var module2Temp = SelectedDevice.Module.FaultList.FirstOrDefault(x => x.Name.ToLowerInvariant() == "module 2 over temperature fault".ToLowerInvariant()).HexValue;
                        var module2TempHex = getHexValue(module2Temp);
                        b5 = UInt64.TryParse(module2TempHex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out UInt64 module_2_temp_hexvaue);
                        if ((hexvaue & module_2_temp_hexvaue) == module_2_temp_hexvaue)
                        {
                            string readVlaueOTP_2 = ReadValue.ReadErrorString(SelectedDevice, CommandNames.Module2OTP_FaultStatus, ChassisNumber);
                            SelectedDevice.Module.DeviceFault.GetModuleOTPFaults_2(readVlaueOTP_2);
                        }
                        else
                        {
                            SelectedDevice.Module.DeviceFault.Module_OTP_Faults_2.Clear();
                        }

                        var module3Temp = SelectedDevice.Module.FaultList.FirstOrDefault(x => x.Name.ToLowerInvariant() == "module 3 over temperature fault".ToLowerInvariant()).HexValue;
                        b6 = UInt64.TryParse(getHexValue(module3Temp), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out UInt64 module_3_temp_hexvaue);

                        if ((hexvaue & module_3_temp_hexvaue) == module_3_temp_hexvaue)
                        {
                            string readVlaueOTP_3 = ReadValue.ReadErrorString(SelectedDevice, CommandNames.Module3OTP_FaultStatus, ChassisNumber);
                            SelectedDevice.Module.DeviceFault.GetModuleOTPFaults_3(readVlaueOTP_3);
                        }
                        else
                        {
                            SelectedDevice.Module.DeviceFault.Module_OTP_Faults_3.Clear();
                        }
                    }
                    else if (num_modules == 2)
                    {
                        // Two-module layout: modules 1 and 2 are checked as in the three-module
                        // case, and module 3's lists are emptied.
                        var module1 = SelectedDevice.Module.FaultList.FirstOrDefault(x => x.Name.ToLowerInvariant() == "module 1 fault".ToLowerInvariant()).HexValue;
                        b1 = UInt64.TryParse(getHexValue(module1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out UInt64 module_1_hexvaue);
                        if ((hexvaue & module_1_hexvaue) == module_1_hexvaue)
                        {
                            string readVlaueFault_1 = ReadValue.ReadErrorString(SelectedDevice, CommandNames.Module1FaultStatus, ChassisNumber);
                            SelectedDevice.Module.DeviceFault.GetModule_1Faults(readVlaueFault_1);
                        }
                        else
                        {
                            SelectedDevice.Module.DeviceFault.Module_1_Faults.Clear();
                        }


                        var module2 = SelectedDevice.Module.FaultList.FirstOrDefault(x => x.Name.ToLowerInvariant() == "module 2 fault".ToLowerInvariant()).HexValue;
                        b2 = UInt64.TryParse(getHexValue(module2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out UInt64 module_2_hexvaue);
                        if ((hexvaue & module_2_hexvaue) == module_2_hexvaue)
                        {
                            string readVlaueModule_2 = ReadValue.ReadErrorString(SelectedDevice, CommandNames.Module2FaultStatus, ChassisNumber);
                            SelectedDevice.Module.DeviceFault.GetModule_2Faults(readVlaueModule_2);
                        }
                        else
                        {
                            SelectedDevice.Module.DeviceFault.Module_2_Faults.Clear();
                        }

                        // Cleared before getModuleFaults so the merged list cannot include a
                        // module 3 that is not configured.
                        SelectedDevice.Module.DeviceFault.Module_3_Faults.Clear();

                        getModuleFaults();

                        var module1Temp = SelectedDevice.Module.FaultList.FirstOrDefault(x => x.Name.ToLowerInvariant() == "module 1 over temperature fault".ToLowerInvariant()).HexValue;
                        var module1TempHex = getHexValue(module1Temp);
                        b4 = UInt64.TryParse(module1TempHex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out UInt64 module_1_temp_hexvaue);
                        if ((hexvaue & module_1_temp_hexvaue) == module_1_temp_hexvaue)
                        {
                            string readVlaueOTP_1 = ReadValue.ReadErrorString(SelectedDevice, CommandNames.Module1OTP_FaultStatus, ChassisNumber);
                            SelectedDevice.Module.DeviceFault.GetModuleOTPFaults_1(readVlaueOTP_1);
                        }
                        else
                        {
                            SelectedDevice.Module.DeviceFault.Module_OTP_Faults_1.Clear();
                        }

                        var module2Temp = SelectedDevice.Module.FaultList.FirstOrDefault(x => x.Name.ToLowerInvariant() == "module 2 over temperature fault".ToLowerInvariant()).HexValue;
                        var module2TempHex = getHexValue(module2Temp);
                        b5 = UInt64.TryParse(module2TempHex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out UInt64 module_2_temp_hexvaue);
                        if ((hexvaue & module_2_temp_hexvaue) == module_2_temp_hexvaue)
                        {
                            string readVlaueOTP_2 = ReadValue.ReadErrorString(SelectedDevice, CommandNames.Module2OTP_FaultStatus, ChassisNumber);
                            SelectedDevice.Module.DeviceFault.GetModuleOTPFaults_2(readVlaueOTP_2);
                        }
                        else
                        {
                            SelectedDevice.Module.DeviceFault.Module_OTP_Faults_2.Clear();
                        }

                        // The third over-temperature list is cleared for the same reason, since
                        // module 3 is absent here.
                        SelectedDevice.Module.DeviceFault.Module_OTP_Faults_3.Clear();
                    }
                    else
                    {
                        // Reached for one module and also for a count of 0 or any unexpected
                        // value, so at least module 1 is always examined.
                        var module1 = SelectedDevice.Module.FaultList.FirstOrDefault(x => x.Name.ToLowerInvariant() == "module 1 fault".ToLowerInvariant()).HexValue;
                        b1 = UInt64.TryParse(getHexValue(module1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out UInt64 module_1_hexvaue);
                        if ((hexvaue & module_1_hexvaue) == module_1_hexvaue)
                        {
                            string readVlaueFault_1 = ReadValue.ReadErrorString(SelectedDevice, CommandNames.Module1FaultStatus, ChassisNumber);
                            SelectedDevice.Module.DeviceFault.GetModule_1Faults(readVlaueFault_1);
                        }
                        else
                        {
                            SelectedDevice.Module.DeviceFault.Module_1_Faults.Clear();
                        }

                        // Both higher modules are emptied before the merge so only module 1
                        // entries reach ModuleFaults_New.
                        SelectedDevice.Module.DeviceFault.Module_2_Faults.Clear();
                        SelectedDevice.Module.DeviceFault.Module_3_Faults.Clear();

                        getModuleFaults();

                        var module1Temp = SelectedDevice.Module.FaultList.FirstOrDefault(x => x.Name.ToLowerInvariant() == "module 1 over temperature fault".ToLowerInvariant()).HexValue;
                        b4 = UInt64.TryParse(getHexValue(module1Temp), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out UInt64 module_1_temp_hexvaue);
                        if ((hexvaue & module_1_temp_hexvaue) == module_1_temp_hexvaue)
                        {
                            string readVlaueOTP_1 = ReadValue.ReadErrorString(SelectedDevice, CommandNames.Module1OTP_FaultStatus, ChassisNumber);
                            SelectedDevice.Module.DeviceFault.GetModuleOTPFaults_1(readVlaueOTP_1);
                        }
                        else
                        {
                            SelectedDevice.Module.DeviceFault.Module_OTP_Faults_1.Clear();
                        }

                        SelectedDevice.Module.DeviceFault.Module_OTP_Faults_2.Clear();
                        SelectedDevice.Module.DeviceFault.Module_OTP_Faults_3.Clear();
                    }


                    // The foldback bit gates the regulation status read, whatever the module
                    // count.
                    var foldBack = SelectedDevice.Module.FaultList.FirstOrDefault(x => x.Name.ToLowerInvariant() == "foldback fault".ToLowerInvariant()).HexValue;
                    b7 = UInt64.TryParse(getHexValue(foldBack), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out UInt64 fold_hexvaue);
                    if ((hexvaue & fold_hexvaue) == fold_hexvaue)
                    {
                        string readVlaueRegulate = ReadValue.ReadErrorString(SelectedDevice, CommandNames.RegulationFaultStatus, ChassisNumber);
                        SelectedDevice.Module.DeviceFault.GetRegulationFaults(readVlaueRegulate);
                    }
                    else
                    {
                        SelectedDevice.Module.DeviceFault.Regulation_Faults.Clear();
                    }

                    // Decodes the top-level system fault list from the same status string after
                    // all the detail lists are in place.
                    SelectedDevice.Module.DeviceFault.GetFaults(readVlaueFLTStatus);

                }
            }
            catch (Exception ex)
            {
                // Logged and not rethrown, so callers such as writeFaultDatatoFile1 go on and
                // write whatever DeviceFault now holds.
                Logger.Log(Logger.LogSeverity.Error, "On Showing selected chassis fault - " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the hex digits of a status value by removing its prefix.
        /// </summary>
        private string getHexValue(string readVlaueFLTStatus)
        {
            string hexValue = "";

            // For "#H1A", the text after the first "H" is taken, giving "1A". Any "H" earlier in
            // the string would move that cut point.
            if (readVlaueFLTStatus.Contains("#H"))
            {
                hexValue = readVlaueFLTStatus.Substring(readVlaueFLTStatus.IndexOf("H") + 1);
            }
            else if (readVlaueFLTStatus.Contains("0x"))
            {
                // For "0x1A", every "0x" is removed, giving "1A".
                hexValue = readVlaueFLTStatus.Replace("0x", "");
            }
            else
            {
                // Strings with neither prefix are returned unchanged and are assumed to already be
                // bare hex.
                hexValue = readVlaueFLTStatus;
            }
            return hexValue;
        }

        /// <summary>
        /// Merges the three per-module fault lists into ModuleFaults_New, keeping each entry's
        /// fields and tagging it "Module-1", "Module-2" or "Module-3", in module order.
        /// </summary>
        private void getModuleFaults()
        {
            // Cleared first so repeated refreshes replace the merged list instead of adding to it.
            SelectedDevice.Module.DeviceFault.ModuleFaults_New.Clear();

            foreach (var item in SelectedDevice.Module.DeviceFault.Module_1_Faults)
            {
                SelectedDevice.Module.DeviceFault.ModuleFaults_New.Add(new ModuleFaultNewItem
                {
                    HexValue = item.HexValue,
                    Name = item.Name,
                    Explanation = item.Explanation,
                    Actions = item.Actions,
                    Module = "Module-1"
                });
            }
            foreach (var item in SelectedDevice.Module.DeviceFault.Module_2_Faults)
            {
                SelectedDevice.Module.DeviceFault.ModuleFaults_New.Add(new ModuleFaultNewItem
                {
                    HexValue = item.HexValue,
                    Name = item.Name,
                    Explanation = item.Explanation,
                    Actions = item.Actions,
                    Module = "Module-2"
                });
            }
            foreach (var item in SelectedDevice.Module.DeviceFault.Module_3_Faults)
            {
                SelectedDevice.Module.DeviceFault.ModuleFaults_New.Add(new ModuleFaultNewItem
                {
                    HexValue = item.HexValue,
                    Name = item.Name,
                    Explanation = item.Explanation,
                    Actions = item.Actions,
                    Module = "Module-3"
                });
            }
        }

        /// <summary>
        /// Handles a new follower selection. It records the 1-based chassis number, reloads that
        /// chassis's fault data, and resets the open fault window to its first tab.
        /// </summary>
        private void onSelecteedFollowerUnitChanged(FaultStatusMode selectedUnit)
        {
            try
            {
                // If the unit is not in the collection, IndexOf gives -1. The stored number then
                // becomes 0, and getSelectedFaultData maps 0 to chassis 1.
                int index = FollowerChassisCollection.IndexOf(selectedUnit);
                SelectedFollowerChassisNumber = index + 1;
                getSelectedFaultData(index + 1);
                // The window's controls belong to the UI thread, so the tab reset is marshalled
                // there with a synchronous Invoke.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (faultWindow != null && faultWindow.IsEnabled)
                        faultWindow.Fault.SelectedIndex = 0;
                });
            }
            catch (Exception ex) { Logger.Log(Logger.LogSeverity.Error, "On Showing selected chassis fault - " + ex.Message); }


        }

        /// <summary>
        /// Clearing the reference makes the null check in onSelecteedFollowerUnitChanged skip a
        /// window that has been closed.
        /// </summary>
        private void faultWindow_Closed(object sender, EventArgs e)
        {
            faultWindow = null;
        }

        /// <summary>
        /// Refreshes only the top-level system fault list of the selected device, with no chassis
        /// number and no module or regulation detail.
        /// </summary>
        public void getSystFaultData()
        {
            try
            {
                // CancellationToken.None means this read cannot be cancelled by the caller.
                var readVlaueFLTStatus = ReadValue.ReadStringLiveUpdate(SelectedDevice, CommandNames.SystemFaultStatus, CancellationToken.None);
                // When no fault is reported, GetFaults is not called and the existing Faults list
                // is left as it was.
                if (SelectedDevice.Module.DeviceFault.CheckFault(readVlaueFLTStatus))
                {
                    SelectedDevice.Module.DeviceFault.GetFaults(readVlaueFLTStatus);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "On get fault - " + ex.Message);
            }
        }

        /// <summary>
        /// Sends a new sink resistance to the instrument when its Value changes.
        /// </summary>
        private void Resistance_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Notifications for other properties are ignored, so only value edits cause a device
            // write.
            if (e.PropertyName == "Value")
            {
                // When IsBackgroundUpdate is set, the change came from a device read-back, so
                // nothing is written back to the device.
                if (!SelectedDevice.Module.SinkResistance.IsBackgroundUpdate)
                {
                    try
                    {
                        // The value is formatted with the invariant culture, so the command always
                        // uses "." as the decimal separator whatever the PC locale.
                        var isSet = SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.SinkResistance,
                            SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.SinkResistance.Value.ToString(CultureInfo.InvariantCulture));
                        // Reads the value the device actually accepted and stores it through
                        // BackgroundUpdateValue, so the model shows the device's value after any
                        // clamping.
                        SelectedDevice.Module.SinkResistance.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.SinkResistance));
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(Logger.LogSeverity.Error, "Error While Sink Resistence Property Changed - " + ex.Message);
                    }
                }
                // Reset after every Value notification, so a background update suppresses at most
                // one write and the next user edit is sent.
                SelectedDevice.Module.SinkResistance.IsBackgroundUpdate = false;
            }
        }

        /// <summary>
        /// Same write-then-read-back flow as Resistance_PropertyChanged, applied to the resistance
        /// soft limit.
        /// </summary>
        private void ResistanceSoftLimit_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (!SelectedDevice.Module.SinkResistanceSoftLimit.IsBackgroundUpdate)
                {
                    try
                    {
                        var isSet = SelectedDevice.CommunicationService.Write(SCPICommandNames.SetSCPICommand(CommandNames.SinkResistanceLimit,
                            SelectedDevice.DeviceParam, SelectedDevice.DeviceInfo.ChassisAddress) + " " + SelectedDevice.Module.SinkResistanceSoftLimit.Value.ToString(CultureInfo.InvariantCulture));
                        SelectedDevice.Module.SinkResistanceSoftLimit.BackgroundUpdateValue(ReadValue.ReadDouble(SelectedDevice, CommandNames.SinkResistanceLimit));
                        // The read-back limit becomes the sink resistance's maximum, so the
                        // resistance cannot be set above the soft limit. This is skipped if the
                        // write or read throws.
                        SelectedDevice.Module.SinkResistance.MaxValue = SelectedDevice.Module.SinkResistanceSoftLimit.Value;
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(Logger.LogSeverity.Error, "Error While Sink Resistence SoftLimit Property Changed - " + ex.Message);
                    }
                }
                // Cleared on each Value notification, as for SinkResistance, so the next user
                // change to the limit is written.
                SelectedDevice.Module.SinkResistanceSoftLimit.IsBackgroundUpdate = false;
            }
        }
    }
}
