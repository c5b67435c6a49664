/*
 * Lookup tables that turn raw status and fault registers into named conditions. LEDBitValues maps
 * names to 64-bit masks, and the module, over-temperature and regulation tables map text to 32-bit
 * masks. Every mask has exactly one bit set, so a register is decoded by AND-ing it with each mask
 * and keeping the entries whose result is nonzero. Each instance builds its own table in its
 * constructor, and because Add throws on a repeated key, a duplicate name would make construction
 * fail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace DCRegen.Models
{
    /// <summary>
    /// Masks follow the bit positions of a 64-bit status word. Bits 12-15, 23-29, 50-55 and 60-63
    /// have no entry, so set bits there map to no name. Example: 0x0000001000000005 matches
    /// LED_OUTP_STAT (0x1), LED_FLT_STAT (0x4) and Module 1 Fault (0x1000000000).
    /// </summary>
    public class LEDBitValues
    {
        /// <summary>
        /// This is a public field, so callers can add or remove entries after construction. Keys
        /// contain spaces and mixed case, and they must be matched exactly because the dictionary
        /// uses the default ordinal, case-sensitive string comparer.
        /// </summary>
        public Dictionary<string, ulong> BitValues = new Dictionary<string, ulong>();
        public LEDBitValues()
        {
            BitValues.Add("LED_OUTP_STAT", 0x0000000000000001);
            BitValues.Add("LED_REM_STAT", 0x0000000000000002);
            BitValues.Add("LED_FLT_STAT", 0x0000000000000004);
            BitValues.Add("LED_CP_STAT", 0x0000000000000008);
            BitValues.Add("LED_CC_STAT", 0x0000000000000010);
            BitValues.Add("LED_CV_STAT", 0x0000000000000020);
            BitValues.Add("LED_LXI_STAT", 0x0000000000000040);
            BitValues.Add("LED_MST_EN", 0x0000000000000080);

            BitValues.Add("AC_INPUT_HIGH_LOW_LINE", 0x0000000000000100);
            BitValues.Add("REM_SENSE", 0x0000000000000200);
            BitValues.Add("Polarity Relay type", 0x0000000000000400);
            BitValues.Add("Isolation Relay type", 0x0000000000000800);

            BitValues.Add("SOURCE OPERATING MODE", 0x0000000000010000);
            BitValues.Add("BI-DIRECTIONAL OPERATING MODE", 0x0000000000020000);
            BitValues.Add("ELOAD OPERATING MODE", 0x0000000000040000);
            BitValues.Add("BATTERY SIMULATOR OPERATING MODE", 0x0000000000080000);
            BitValues.Add("BATTERY TEST OPERATING MODE", 0x0000000000100000);
            BitValues.Add("SAS PV ARRAY OPERATING MODE", 0x0000000000200000);
            BitValues.Add("PROGRAMMING TYPE", 0x0000000000400000);

            BitValues.Add("SAS Profile/Array is executing from Virtual Panel", 0x0000000040000000);
            BitValues.Add("Firmware Update Mode", 0x0000000080000000);

            BitValues.Add("Overvoltage Protection Fault", 0x0000000100000000);
            BitValues.Add("OverCurrent Protection Fault", 0x0000000200000000);
            BitValues.Add("Foldback Fault", 0x0000000400000000);
            BitValues.Add("External Shutdown", 0x0000000800000000);

            BitValues.Add("Module 1 Fault", 0x0000001000000000);
            BitValues.Add("Module 2 Fault", 0x0000002000000000);
            BitValues.Add("Module 3 Fault", 0x0000004000000000);
            BitValues.Add("Module 1 Over temperature fault", 0x0000008000000000);
            BitValues.Add("Module 2 Over temperature fault", 0x0000010000000000);
            BitValues.Add("Module 3 Over temperature fault", 0x0000020000000000);
            BitValues.Add("Remote Analog Programming Error", 0x0000040000000000);
            BitValues.Add("AC input Line Fault", 0x0000080000000000);
            BitValues.Add("Input Phase Missing Fault", 0x0000100000000000);

            BitValues.Add("Fan 1 Fault", 0x0000200000000000);
            BitValues.Add("Fan 2 Fault", 0x0000400000000000);
            BitValues.Add("Fan 3 Fault", 0x0000800000000000);
            BitValues.Add("Calibration Fault", 0x0001000000000000);
            BitValues.Add("Remote Sense Fault", 0x0002000000000000);
            BitValues.Add("Parallel Cable Fault", 0x0100000000000000);

            BitValues.Add("Paralleled System Incompitable", 0x0200000000000000);
            BitValues.Add("Parallel System Fault", 0x0400000000000000);
            BitValues.Add("Parallel chassis current sharing fault", 0x0800000000000000);
        }
    }

    /// <summary>
    /// Each key packs three comma-separated parts (name, explanation and suggested action) with
    /// exactly two commas, so splitting on ',' yields three fields. The mask is kept as 0x-prefixed
    /// hex text and must be parsed before it can be AND-ed with a register. Example: a module
    /// register of 0x00000011 matches PFC fault (0x00000001) and AC line RMS undervoltage fault
    /// (0x00000010).
    /// </summary>
    public class ModuleFaultBitValues
    {
        public Dictionary<string, string> BitValues = new Dictionary<string, string>();
        public ModuleFaultBitValues()
        {
            BitValues.Add("PFC fault,Fault occured at PFC section," +
                                "Try restarting the power supply if the fault persists contact factory", "0x00000001");
            BitValues.Add("DAB fault,Explatation,Action", "0x00000002");
            BitValues.Add("Buck fault,Explatation,Action", "0x00000004");
            BitValues.Add("AC line instantaneous over voltage fault,Explatation,Action", "0x00000008");
            // The adjacent literals are joined at compile time into one key. The explanation ends
            // at the comma after "range", and everything from " 1. Check" onward, including its
            // leading space, is the action field.
            BitValues.Add("AC line RMS undervoltage fault,Input voltage to the module is not in the operating range," +
                " 1. Check if input voltage to the supply is within specified range mentioned in datasheet (voltage range" +
                " Low line: 180-264V High line:  342-528V). Try restarting the power supply if fault persists Contact factory", "0x00000010");
            BitValues.Add("AC line RMS overvoltage fault,Explatation,Action", "0x00000020");
            BitValues.Add("AC line input frequency fault,Explatation,Action", "0x00000040");
            BitValues.Add("Phase missing fault,Explatation,Action", "0x00000080");

            BitValues.Add("PFC overcurrent fault,Explatation,Action", "0x00000100");
            BitValues.Add("PFC DC bus undervoltage fault,Explatation,Action", "0x00000200");
            BitValues.Add("PFC DC bus over voltage fault,Explatation,Action", "0x00000400");
            BitValues.Add("DAB DC bus under voltage fault,Explatation,Action", "0x00000800");
            BitValues.Add("DAB DC bus over voltage fault,Explatation,Action", "0x00001000");
            BitValues.Add("DAB over current fault,Explatation,Action", "0x00002000");
            BitValues.Add("Buck overcurrent fault,Explatation,Action", "0x00004000");
            BitValues.Add("Buck DC bus over voltage fault,Explatation,Action", "0x00008000");

            BitValues.Add("Module startup sequence fault,Explatation,Action", "0x00010000");
            BitValues.Add("Module Auxilary fault,Explatation,Action", "0x00020000");
            BitValues.Add("AC line instantaneous under voltage fault,Explatation,Action", "0x00040000");
            BitValues.Add("Buck current sharing mismatch fault,Explatation,Action", "0x00080000");
            BitValues.Add("RESERVED1,Explatation,Action", "0x00100000");
            BitValues.Add("RESERVED2,Explatation,Action", "0x00200000");
            BitValues.Add("RESERVED3,Explatation,Action", "0x00400000");
            BitValues.Add("RESERVED4,Explatation,Action", "0x00800000");
            BitValues.Add("Module enumeration fault,Explatation,Action", "0x01000000");
        }
    }

    /// <summary>
    /// Masks are hex text, as in ModuleFaultBitValues, but the keys are bare names with no
    /// explanation or action. Bits 0x40, 0x80 and 0x1000-0x8000 have no entry. Example: 0x00000101
    /// matches the PFC side heatsink (0x1) and DAB secondary side heatsink (0x100) faults.
    /// </summary>
    public class ModuleOTPFaultBitValues
    {
        public Dictionary<string, string> BitValues = new Dictionary<string, string>();
        public ModuleOTPFaultBitValues()
        {
            BitValues.Add("PFC side heatsink over temperature fault", "0x00000001");
            BitValues.Add("DAB primary side heatsink over temperature fault", "0x00000002");
            BitValues.Add("DAB transformer winding over temperature fault", "0x00000004");
            BitValues.Add("DAB transformer core over temperature fault", "0x00000008");
            BitValues.Add("DAB leakage inductor winding over temperature fault", "0x00000010");
            BitValues.Add("DAB leakage inductor core over temperature fault", "0x00000020");
            BitValues.Add("DAB secondary side heatsink over temperature fault", "0x00000100");
            BitValues.Add("BUCK side heatsink over temperature fault", "0x00000200");
            BitValues.Add("Buck inductor-1 winding over temperature fault", "0x00000400");
            BitValues.Add("Buck inductor-2 winding over temperature fault", "0x00000800");
            BitValues.Add("Buck inductor-3 winding over temperature fault", "0x00010000");
            BitValues.Add("Buck inductor-4 winding over temperature fault", "0x00020000");
        }
    }

    /// <summary>
    /// Keys are two-element arrays holding a name and then an explanation, and masks are numbers.
    /// Arrays compare by reference, so a lookup with a newly built array never finds an entry;
    /// entries have to be found by enumerating the pairs and testing each mask. Example: a register
    /// value of 0x5 matches Voltage High Limit and Current Positive Limit.
    /// </summary>
    public class RegulationFaultBitValues
    {
        public Dictionary<string[], ulong> BitValues = new Dictionary<string[],ulong>();
        public RegulationFaultBitValues()
        {
            BitValues.Add(new string[] { "Voltage High Limit", "Output voltage reached its Upper limit and caused Fold back operation fault" }, 0x00000001);
            BitValues.Add(new string[] { "Voltage low Limit", "Output voltage reached its lower limit and caused Fold back operation fault" }, 0x00000002);
            BitValues.Add(new string[] { "Current Positive Limit", "Output current reached its positive limit and caused Fold back operation fault" }, 0x00000004);
            BitValues.Add(new string[] { "Current Negative Limit", "Output current reached its negative limit and caused Fold back operation fault" }, 0x00000008);
            BitValues.Add(new string[] { "Power Positive Limit", "Output power reached its positive limit and caused Fold back operation fault" }, 0x00000010);
            BitValues.Add(new string[] { "Power Negative Limit", "Output power reached its negative limit and caused Fold back operation fault" }, 0x00000020);
        }
    }

    
}
