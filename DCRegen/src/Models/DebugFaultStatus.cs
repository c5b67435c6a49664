/*
 * Holds bindable row objects for module debug faults, statuses and data, plus a model that keeps a
 * device and builds the ordered list of query commands used to read them. Every property with a
 * backing field raises PropertyChanged through the toolkit's ObservableObject when set, so a bound
 * view refreshes. The plain auto-properties, such as Limit, Unit, CommandName and ModuleCount,
 * raise nothing, so a change made after binding does not reach the view. DebugFaultStatus starts
 * with four empty lists and fills only FultCommandList, through getFaultCommandList.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Generic;

namespace DCRegen.Models
{
    /// <summary>
    /// One row of a module debug fault table, holding the hex code, name, explanation and status
    /// together with a data reading and its name. Limit and Unit have no backing field, so setting
    /// them raises no change notice, unlike the other six properties.
    /// </summary>
    public class ModuleDebugFaultItem : ObservableObject
    {
        private string _hexValue;
        private string _faultName;
        private string _explanation;
        private string _status;
        private string _data;
        private string _dataName;

        public string HexValue 
        { 
            get { return _hexValue; }
            // The property name is passed as a string literal here and in every setter below, so
            // renaming a property without editing its string stops bound views from updating.
            set { _hexValue = value; OnPropertyChanged("HexValue"); }
        }
        public string FaultName 
        {
            get { return _faultName; }
            set { _faultName = value; OnPropertyChanged("FaultName"); } 
        }
        public string Explanation 
        {
            get { return _explanation; }
            set { _explanation = value; OnPropertyChanged("Explanation"); }
        }
        public string Status
        {
            get { return _status; }
            set { _status = value; OnPropertyChanged("Status"); }
        }
        public string Limit { get; set; }
        public string Data
        {
            get { return _data; }
            set { _data = value; OnPropertyChanged("Data"); }
        }
        public string DataName
        {
            get { return _dataName; }
            set { _dataName = value; OnPropertyChanged("DataName"); }
        }

        public string Unit { get; set; }
    }

    /// <summary>
    /// Has the same notifying fields as ModuleDebugFaultItem, without the data reading, limit or
    /// unit, for rows that report a status only.
    /// </summary>
    public class ModuleDebugStatusItem : ObservableObject
    {
        private string _hexValue;
        private string _faultName;
        private string _explanation;
        private string _status;

        public string HexValue
        {
            get { return _hexValue; }
            set { _hexValue = value; OnPropertyChanged("HexValue"); }
        }
        public string FaultName
        {
            get { return _faultName; }
            set { _faultName = value; OnPropertyChanged("FaultName"); }
        }
        public string Explanation
        {
            get { return _explanation; }
            set { _explanation = value; OnPropertyChanged("Explanation"); }
        }
        public string Status
        {
            get { return _status; }
            set { _status = value; OnPropertyChanged("Status"); }
        }
    }
    /// <summary>
    /// A row for a named data reading; FaultName, Explanation and Data notify when set, and Unit
    /// does not.
    /// </summary>
    public class ModuleDebugDataItem : ObservableObject
    {
        private string _faultName;
        private string _explanation;
        private string _data;

        public string FaultName
        {
            get { return _faultName; }
            set { _faultName = value; OnPropertyChanged("FaultName"); }
        }
        public string Explanation
        {
            get { return _explanation; }
            set { _explanation = value; OnPropertyChanged("Explanation"); }
        }
        public string Data
        {
            get { return _data; }
            set { _data = value; OnPropertyChanged("Data"); }
        }
        public string Unit { get; set; }
    }
    /// <summary>
    /// Pairs a query command with the module count it was added with. Neither property notifies, so
    /// values should be set before the item is bound, as getFaultCommandList does with object
    /// initializers.
    /// </summary>
    public class FultCommandItem : ObservableObject
    {
        public string CommandName { get; set; }
        public int ModuleCount { get; set; }
    }

    /// <summary>
    /// FaultName and ModuleNo are plain properties, and only Data raises a change notice, so a
    /// reading can be refreshed in place while the row stays bound.
    /// </summary>
    public class DebugFaultItem : ObservableObject
    {
        private string _data;
        public string FaultName { get; set; }
        public int ModuleNo { get; set; }
        public string Data
        {
            get { return _data; }
            set { _data = value; OnPropertyChanged("Data"); }
        }
    }

    /// <summary>
    /// The limits are held as strings, so a caller must parse HighLineLimit and LowLineLimit before
    /// comparing them with a reading.
    /// </summary>
    public class FaultDataLimitItem : ObservableObject
    {
        public string FaultName { get; set; }
        public string FaultType { get; set; }
        public string HighLineLimit { get; set; }
        public string LowLineLimit { get; set; }
    }


    public class DebugFaultStatus : ObservableObject
    {
        DeviceModel SelectedDevice;
        public List<ModuleDebugFaultItem> ModuleDebugFaultList { get; set; }
        public List<ModuleDebugStatusItem> ModuleDebugStatusList { get; set; }
        public List<ModuleDebugDataItem> ModuleDebugDataList { get; set; }
        public List<FultCommandItem> FultCommandList { get; set; }

        /// <summary>
        /// All four lists are created here, so they are non-null and empty right after
        /// construction; the device argument is stored as given.
        /// </summary>
        public DebugFaultStatus(DeviceModel Device) 
        {
            SelectedDevice = Device;
            ModuleDebugFaultList = new List<ModuleDebugFaultItem>();
            ModuleDebugStatusList = new List<ModuleDebugStatusItem>();
            ModuleDebugDataList = new List<ModuleDebugDataItem>();
            FultCommandList = new List<FultCommandItem>();
        }

        /// <summary>
        /// Appends 37 commands in a fixed order: the first five with ModuleCount -1, then 32 debug
        /// queries tagged with the caller's moduleCount. The list is not cleared first, so a second
        /// call leaves 74 entries with each command appearing twice. If moduleCount is itself -1,
        /// the two groups can no longer be told apart by ModuleCount. Example:
        /// getFaultCommandList(3) gives entries 0 to 4 with -1 and entries 5 to 36 with 3.
        /// </summary>
        public void getFaultCommandList(int moduleCount)
        {
            // These first five entries carry -1 instead of moduleCount, which sets them apart from
            // the debug queries added below.
            FultCommandList.Add(new FultCommandItem() { CommandName = ":FAULT:STATUS?", ModuleCount = -1 });
            FultCommandList.Add(new FultCommandItem() { CommandName = ":OUTP:REG:FAULT?", ModuleCount = -1 });
            FultCommandList.Add(new FultCommandItem() { CommandName = ":MOD1:FAULT:STATUS?", ModuleCount = -1 });
            FultCommandList.Add(new FultCommandItem() { CommandName = ":MOD2:FAULT:STATUS?", ModuleCount = -1 });
            FultCommandList.Add(new FultCommandItem() { CommandName = ":MOD3:FAULT:STATUS?", ModuleCount = -1 });
            // From here on every entry carries moduleCount: status queries, then fault,
            // control-signal and log-data queries for numbered primaries and secondaries 1 to 3.
            FultCommandList.Add(new FultCommandItem() { CommandName = ":DEBUG:PRIMARY1:STATUS?", ModuleCount = moduleCount });
            FultCommandList.Add(new FultCommandItem() { CommandName = ":DEBUG:PRIMARY2:STATUS?", ModuleCount = moduleCount });
            FultCommandList.Add(new FultCommandItem() { CommandName = ":DEBUG:PRIMARY3:STATUS?", ModuleCount = moduleCount });
            FultCommandList.Add(new FultCommandItem() { CommandName = ":DEBUG:SECONDARY1:STATUS?", ModuleCount = moduleCount });
            FultCommandList.Add(new FultCommandItem() { CommandName = ":DEBUG:SECONDARY2:STATUS?", ModuleCount = moduleCount });
            FultCommandList.Add(new FultCommandItem() { CommandName = ":DEBUG:SECONDARY3:STATUS?", ModuleCount = moduleCount });
            FultCommandList.Add(new FultCommandItem() { CommandName = ":DEBUG:PRIMARY1:PFC:FAULT?", ModuleCount = moduleCount });
            FultCommandList.Add(new FultCommandItem() { CommandName = ":DEBUG:PRIMARY1:DAB:FAULT?", ModuleCount = moduleCount });
            FultCommandList.Add(new FultCommandItem() { CommandName = ":DEBUG:SECONDARY1:FAULT?", ModuleCount = moduleCount });
            FultCommandList.Add(new FultCommandItem() { CommandName = ":DEBUG:PRIMARY2:PFC:FAULT?", ModuleCount = moduleCount });
            FultCommandList.Add(new FultCommandItem() { CommandName = ":DEBUG:PRIMARY2:DAB:FAULT?", ModuleCount = moduleCount });
            FultCommandList.Add(new FultCommandItem() { CommandName = ":DEBUG:SECONDARY2:FAULT?", ModuleCount = moduleCount });
            FultCommandList.Add(new FultCommandItem() { CommandName = ":DEBUG:PRIMARY3:PFC:FAULT?", ModuleCount = moduleCount });
            FultCommandList.Add(new FultCommandItem() { CommandName = ":DEBUG:PRIMARY3:DAB:FAULT?", ModuleCount = moduleCount });
            FultCommandList.Add(new FultCommandItem() { CommandName = ":DEBUG:SECONDARY3:FAULT?", ModuleCount = moduleCount });
            FultCommandList.Add(new FultCommandItem() { CommandName = ":DEBUG:CONTROL:SIG?", ModuleCount = moduleCount });
            FultCommandList.Add(new FultCommandItem() { CommandName = ":DEBUG:INTERFACE:LOG:DATA?", ModuleCount = moduleCount });
            FultCommandList.Add(new FultCommandItem() { CommandName = ":DEBUG:PRIMARY1:LOG:DATA?", ModuleCount = moduleCount });
            FultCommandList.Add(new FultCommandItem() { CommandName = ":DEBUG:PRIMARY2:LOG:DATA?", ModuleCount = moduleCount });
            FultCommandList.Add(new FultCommandItem() { CommandName = ":DEBUG:PRIMARY3:LOG:DATA?", ModuleCount = moduleCount });
            FultCommandList.Add(new FultCommandItem() { CommandName = ":DEBUG:PRIMARY1:DAB:LOG:DATA?", ModuleCount = moduleCount });
            FultCommandList.Add(new FultCommandItem() { CommandName = ":DEBUG:PRIMARY2:DAB:LOG:DATA?", ModuleCount = moduleCount });
            FultCommandList.Add(new FultCommandItem() { CommandName = ":DEBUG:PRIMARY3:DAB:LOG:DATA?", ModuleCount = moduleCount });
            FultCommandList.Add(new FultCommandItem() { CommandName = ":DEBUG:SECONDARY1:BUCK:LOG:DATA?", ModuleCount = moduleCount });
            FultCommandList.Add(new FultCommandItem() { CommandName = ":DEBUG:SECONDARY2:BUCK:LOG:DATA?", ModuleCount = moduleCount });
            FultCommandList.Add(new FultCommandItem() { CommandName = ":DEBUG:SECONDARY3:BUCK:LOG:DATA?", ModuleCount = moduleCount });
            FultCommandList.Add(new FultCommandItem() { CommandName = ":DEBUG:PRIMARY1:TEMPERATURE:LOG:DATA?", ModuleCount = moduleCount });
            FultCommandList.Add(new FultCommandItem() { CommandName = ":DEBUG:PRIMARY2:TEMPERATURE:LOG:DATA?", ModuleCount = moduleCount });
            FultCommandList.Add(new FultCommandItem() { CommandName = ":DEBUG:PRIMARY3:TEMPERATURE:LOG:DATA?", ModuleCount = moduleCount });
            FultCommandList.Add(new FultCommandItem() { CommandName = ":DEBUG:SECONDARY1:TEMPERATURE:LOG:DATA?", ModuleCount = moduleCount });
            FultCommandList.Add(new FultCommandItem() { CommandName = ":DEBUG:SECONDARY2:TEMPERATURE:LOG:DATA?", ModuleCount = moduleCount });
            FultCommandList.Add(new FultCommandItem() { CommandName = ":DEBUG:SECONDARY3:TEMPERATURE:LOG:DATA?", ModuleCount = moduleCount });
        }
    }
}
