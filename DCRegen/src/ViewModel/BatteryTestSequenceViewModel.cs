/*
 * Polls a device on each timer tick for the state of its battery test sequence and copies that
 * state into the device's battery test model. The copied state covers the load flag, whether a
 * profile and sequence are running, the status and sub-status text, the Running/Done/Stopped marks
 * on sequence rows and step columns, the editor's selected row and a charging, discharging or idle
 * mode. The status arrives as a comma-separated reply whose first field names the state and whose
 * later "n/m" fields give row and column positions. getstepdata parses profile definitions into
 * the profile collection that the tick searches by name and type to show a charge type, using
 * StringSplitter to split fields. A separate converter maps a bool to one of two gridline setting
 * names.
 */
using DeviceCommunication;
using System.Windows.Threading;
using DCRegen.Models;
using DCRegen.Utility;
using DCRegen.Views;
using DCRegen.Views.SubViews;
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using DeviceCommunication.Logging;
using System.Windows.Data;
using System.Globalization;
using System.Xml.Serialization;
using Telerik.Windows.Controls;
using System.Threading;
using System.Windows.Automation.Peers;
using System.Windows.Resources;

namespace DCRegen.ViewModel
{
    public partial class BatTestSequenceViewModel : ViewModelBase
    {
        /// <summary>
        /// The whole poll runs inside one try block. A failed read, a non-numeric position or an
        /// index past the end of a collection is only logged by its message, and any statuses
        /// already written earlier in the same tick stay as they are. Each position is the integer
        /// before "/" in an "n/m" field, and a negative position is clamped to 0 before it is used
        /// as an index.
        /// </summary>
        private void TestSeqTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                string batStatus = "";
                bool loadedindevice = false;

                // Demo devices report a loaded sequence as "1" and real devices as "Loaded". Both
                // are compared case-insensitively, and any other reply sets BatSeqLoaded to false.
                string BatSeqLoadedDevice = ReadValue.ReadStringLiveUpdate(SelectedDevice, CommandNames.BatTestSeqLoad, CancellationToken.None);
                if(SelectedDevice.IsDemoDevice)
                {
                    SelectedDevice.Module.BatteryTestDeviceModel.BatSeqLoaded = BatSeqLoadedDevice.ToLowerInvariant() == "1".ToLowerInvariant() ? true : false;
                }
                else
                {
                    SelectedDevice.Module.BatteryTestDeviceModel.BatSeqLoaded = BatSeqLoadedDevice.ToLowerInvariant() == "Loaded".ToLowerInvariant() ? true : false;
                }
                if (SelectedDevice.Module.BatteryTestDeviceModel.BatSeqLoaded != loadedindevice)
                {
                    if (loadedindevice)
                    {
                        Application.Current.Dispatcher.Invoke(() => { OnLoadSequenceCommand(); });
                    }
                }
                // This reply picks one of four branches below by substring, tested in order:
                // ABORTED, then Running, then TRIPPED, and otherwise the raw reply is shown as the
                // status.
                string response = ReadValue.ReadStringLiveUpdate(SelectedDevice, CommandNames.BatteryTestStatus, CancellationToken.None);
                if (SelectedDevice.IsDemoDevice)
                {
                    // On a demo device the simulated status is rewritten from the output state:
                    // output off turns a running status into an aborted one, and output on forces
                    // a running one. The response in hand was read before this write, so the
                    // change is seen only on the next tick.
                    if(!SelectedDevice.Module.OutputState.Value)
                    {
                        if (response.ToLower().Contains("running"))
                        {
                            // ToArray()[0] throws when no simulation parameter carries the
                            // BatteryTestStatus name; the catch below logs that and ends the tick.
                            SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.BatteryTestStatus.ToString()).ToArray()[0].Value = "ABORTED,None,0/0,0/0,0/0";                            
                        }
                    }
                    else
                    {
                        SelectedDevice.DeviceParam.SimulationParameter.Where(x => x.ParameterName == CommandNames.BatteryTestStatus.ToString()).ToArray()[0].Value = "Running,0/0,0/0,0/0";
                    }
                }
                // An aborted reply clears both running flags. A reply that also contains NONE is
                // handled with the status taken from field 0 and the positions from fields 3 and
                // 4; for "ABORTED,None,0/0,0/0,0/0" both are 0.
                if (response.ToUpperInvariant().Contains("ABORTED".ToUpperInvariant()))
                {
                    string[] temp = response.Split(',');
                    SelectedDevice.Module.BatteryTestDeviceModel.IsProfileRunning = false;
                    SelectedDevice.Module.BatteryTestDeviceModel.IsSequenceRunning = false;
                    if (response.ToUpperInvariant().Contains("NONE".ToUpperInvariant()))
                    {
                        SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileStatus = temp[0];
                        SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileSubStatus = "";                        
                        int row = Convert.ToInt32(temp[3].Split("/")[0]);
                        int column = Convert.ToInt32(temp[4].Split("/")[0]);
                        if(row <=0)
                        {
                            row = 0;
                        }
                        // The reached row is marked Stopped and every row before it Done. For row
                        // 2, indexes 0 and 1 become Done and index 2 becomes Stopped.
                        SelectedDevice.Module.BatteryTestDeviceModel.TestSequenceTableParams[row].Status = "Stopped";
                        if(row >= 1)
                        {
                            for(int i=0;i<row;i++)
                            {
                                SelectedDevice.Module.BatteryTestDeviceModel.TestSequenceTableParams[i].Status = "Done";
                            }
                        }
                       
                        if (column <= 0)
                        {
                            column = 0;
                        }
                        // The step columns follow the same rule as rows: the reached column is
                        // Stopped and every earlier column is Done.
                        SelectedDevice.Module.BatteryTestDeviceModel.SequenceDataParamsCollection[column].Status = "Stopped";
                        if(column >=1)
                        {
                            for (int i = 0; i < column; i++)
                            {
                                SelectedDevice.Module.BatteryTestDeviceModel.SequenceDataParamsCollection[i].Status = "Done";
                            }
                        }
                    }
                    else
                    {
                        // Here field 1 holds the stop condition, which is matched
                        // case-insensitively and replaced by a short bracketed reason. A condition
                        // that matches nothing leaves the sub-status empty.
                        SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileStatus = "STOPPED";
                        SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileSubStatus = temp[1];
                        if (SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileSubStatus.ToLowerInvariant() == "STOP COND - TERM CURRCHARGE VOLT".ToLowerInvariant()) { 
                            SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileSubStatus = "(Termination Current)"; }
                        else if (SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileSubStatus.ToLowerInvariant() == "STOP COND - DISCHARGE VOLTDISCHARGE CAP".ToLowerInvariant()) { 
                            SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileSubStatus = "(Min Voltage & Capacity Limit)"; }
                        else if (SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileSubStatus.ToLowerInvariant() == "STOP COND - TERM CURR".ToLowerInvariant()) { 
                            SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileSubStatus = "(Termination Current)"; }
                        else if (SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileSubStatus.ToLowerInvariant() == "STOP COND - CHARGE CAP".ToLowerInvariant()) { 
                            SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileSubStatus = "(Max Capacity Limit)"; }
                        else if (SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileSubStatus.ToLowerInvariant() == "STOP COND - TIME".ToLowerInvariant()) { 
                            SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileSubStatus = "(Time)"; }
                        else if (SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileSubStatus.ToLowerInvariant() == "STOP COND - CHARGE VOLT".ToLowerInvariant()) { 
                            SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileSubStatus = "(Max Voltage Limit)"; }
                        else if (SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileSubStatus.ToLowerInvariant() == "STOP COND - DISCHARGE VOLT".ToLowerInvariant()) { 
                            SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileSubStatus = "(Min Voltage Limit)"; }
                        else if (SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileSubStatus.ToLowerInvariant() == "STOP COND - DISCHARGE CAP".ToLowerInvariant()) {
                             SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileSubStatus = "(Min Capacity Limit)"; }
                        else if (SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileSubStatus.ToLowerInvariant() == "STOP COND - TIME".ToLowerInvariant()) { 
                            SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileSubStatus = "(Time Limit)"; }
                        else if (SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileSubStatus.ToLowerInvariant() == "STOP COND - VOLT".ToLowerInvariant()) { 
                            SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileSubStatus = "(Voltage Limit)"; }
                        else if (SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileSubStatus.ToLowerInvariant() == "STOP COND - CAP".ToLowerInvariant()) { 
                            SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileSubStatus = "(Capacity Limit)"; }
                        else { SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileSubStatus = ""; }
                        // Row and column marks for this case change only while the sequence view
                        // is loaded.
                        if (SelectedDevice.Module.BatteryTestDeviceModel.SequenceViewLoaded)
                        {
                            int row = Convert.ToInt32(temp[3].Split("/")[0]);
                            int column = Convert.ToInt32(temp[4].Split("/")[0]);
                            if (row <= 0)
                            {
                                row = 0;
                            }
                            // For row 3, index 2 is set directly and the loop sets indexes 0 and
                            // 1, so every row before index 3 becomes Done. The row at index 3
                            // keeps its current status.
                            if (row >= 1)
                            {
                                SelectedDevice.Module.BatteryTestDeviceModel.TestSequenceTableParams[row - 1].Status = "Done";
                                for (int i = 1; i < row; i++)
                                {
                                    SelectedDevice.Module.BatteryTestDeviceModel.TestSequenceTableParams[i - 1].Status = "Done";
                                }
                            }
                            // A row equal to the row count means every row was passed. The editor
                            // then selects its last item and leaves preview mode; an empty editor
                            // is skipped so that index row - 1 is never read from it.
                            if (SelectedDevice.Module.BatteryTestDeviceModel.TestSequenceTableParams.Count() == row && Views.TestSequenceEditorControl.Items.Count > 0)
                            {
                                Views.TestSequenceEditorControl.SelectedItem = Views.TestSequenceEditorControl.Items[row - 1] as TestSequenceTableParams;
                                IsPreviewProfile = false;
                            }
                            // A column equal to the step count marks every step Done. Otherwise
                            // the step at the column index gets field 0 of the reply as its
                            // status, and the loop marks indexes 0 to column - 2 Done; for column
                            // 3 that is indexes 0 and 1.
                            if (SelectedDevice.Module.BatteryTestDeviceModel.SequenceDataParamsCollection.Count() == column)
                            {
                                for (int i = 0; i < column; i++)
                                {
                                    SelectedDevice.Module.BatteryTestDeviceModel.SequenceDataParamsCollection[i].Status = "Done";
                                }
                            }
                            else
                            {
                                if (column <= 0)
                                {
                                    column = 0;
                                }
                                SelectedDevice.Module.BatteryTestDeviceModel.SequenceDataParamsCollection[column].Status = temp[0];
                                if (column >= 1)
                                {
                                    for (int i = 1; i < column; i++)
                                    {
                                        SelectedDevice.Module.BatteryTestDeviceModel.SequenceDataParamsCollection[i - 1].Status = "Done";
                                    }
                                }
                            }
                        }
                    }
                }
                else if (response.ToUpperInvariant().Contains("Running".ToUpperInvariant()))
                {
                    // Running replies carry the row in field 2 and the column in field 3, one
                    // field earlier than aborted replies, as in "Running,0/0,0/0,0/0".
                    string[] temp = response.Split(',');
                    SelectedDevice.Module.BatteryTestDeviceModel.IsProfileRunning = true;
                    SelectedDevice.Module.BatteryTestDeviceModel.IsSequenceRunning = true;
                    SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileStatus = temp[0];
                    SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileSubStatus = "";
                    int row = Convert.ToInt32(temp[2].Split("/")[0]);
                    int column = Convert.ToInt32(temp[3].Split("/")[0]);
                    if(row<=0)
                    {
                        row = 0;
                    }
                    if(column <=0)
                    {
                        column = 0;
                    }

                    // The indexer throws for a row past the end instead of returning null, so the
                    // null check below only guards against a null entry stored in the collection.
                    SelectedDevice.Module.BatteryTestDeviceModel.TestSequenceTableParams[row].Status = "Running";
                    var ProfileItem = SelectedDevice.Module.BatteryTestDeviceModel.TestSequenceTableParams[row];
                    if (ProfileItem != null)
                    {
                        // The running row's sequence name and profile type are compared
                        // case-insensitively with each parsed profile definition. The last match
                        // sets the shown status to the row's type, " - " and that profile's charge
                        // type, which getstepdata sets to CC or CC/CV.
                        foreach (var item in SelectedDevice.Module.BatteryTestDeviceModel.BatTestSeqProfileDataCollection)
                        {
                            if (ProfileItem.TestSequence.ToLower() == item.ProfileName.ToLowerInvariant() && ProfileItem.TestProfileType.ToLower() == item.ProfileType.ToLowerInvariant())
                            {
                                SelectedDevice.Module.BatteryTestDeviceModel.BattTestSeqStatus = ProfileItem.TestProfileType + " - " + item.ChargeType;
                            }
                        }
                    }
                    // When the editor has items, it selects the running row and leaves preview
                    // mode. Step columns are marked only if that row matches a parsed profile: the
                    // current column becomes Running and all earlier columns become Done.
                    if (Views.TestSequenceEditorControl.Items.Count > 0)
                    {
                        var testingstep = Views.TestSequenceEditorControl.Items[row] as TestSequenceTableParams;
                        Views.TestSequenceEditorControl.SelectedItem = Views.TestSequenceEditorControl.Items[row] as TestSequenceTableParams;
                        IsPreviewProfile = false;
                        if (testingstep != null)
                        {
                            foreach (var item in SelectedDevice.Module.BatteryTestDeviceModel.BatTestSeqProfileDataCollection)
                            {
                                if (testingstep.TestSequence.ToLower()  == item.ProfileName.ToLowerInvariant() && testingstep.TestProfileType.ToLower() == item.ProfileType.ToLowerInvariant())
                                {
                                    SelectedDevice.Module.BatteryTestDeviceModel.SequenceDataParamsCollection[column].Status = "Running";
                                    if(column >=1)
                                    {
                                        for(int i=0;i<column;i++)
                                        {
                                            SelectedDevice.Module.BatteryTestDeviceModel.SequenceDataParamsCollection[i].Status = "Done";
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (Views.TestSequenceEditorControl.Items.Count > 0)
                    {
                        Views.TestSequenceEditorControl.SelectedItem = Views.TestSequenceEditorControl.Items[row] as TestSequenceTableParams;
                        IsPreviewProfile = false;
                    }
                    // Every row before the running one is marked Done.
                    if(row>=1)
                    {
                        for(int i=0;i<row;i++)
                        {
                            SelectedDevice.Module.BatteryTestDeviceModel.TestSequenceTableParams[i].Status = "Done";
                        }
                    }
                }
                else if(response.ToUpperInvariant().Contains("TRIPPED".ToUpperInvariant()))
                {
                    // Tripped replies use the same field layout as running replies: status in
                    // field 0, row in field 2 and column in field 3.
                    string[] temp = response.Split(',');
                    SelectedDevice.Module.BatteryTestDeviceModel.IsProfileRunning = false;
                    SelectedDevice.Module.BatteryTestDeviceModel.IsSequenceRunning = false;
                    SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileStatus = temp[0];
                    SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileSubStatus = "";
                    if (SelectedDevice.Module.BatteryTestDeviceModel.SequenceViewLoaded)
                    {
                        int row = Convert.ToInt32(temp[2].Split("/")[0]);
                        int column = Convert.ToInt32(temp[3].Split("/")[0]);
                        if (row <= 0)
                        {
                            row = 0;
                        }
                        // The reached row becomes Stopped, and the loop marks indexes 0 to row - 2
                        // Done; for row 3 that is indexes 0 and 1. Columns are handled the same
                        // way below.
                        SelectedDevice.Module.BatteryTestDeviceModel.TestSequenceTableParams[row].Status = "Stopped";
                        if(row >=1)
                        {
                            for(int i=1;i<row;i++)
                            {
                                SelectedDevice.Module.BatteryTestDeviceModel.TestSequenceTableParams[i-1].Status = "Done";
                            }
                        }
                        if (column <= 0)
                        {
                            column = 0;
                        }
                        SelectedDevice.Module.BatteryTestDeviceModel.SequenceDataParamsCollection[column].Status = "Stopped";
                        if(column >=1)
                        {
                            for (int i = 1; i < column; i++)
                            {
                                SelectedDevice.Module.BatteryTestDeviceModel.SequenceDataParamsCollection[i-1].Status = "Done";
                            }
                        }
                    }
                }
                else
                {
                    // Any other reply is shown word for word as the status, with "-" as the
                    // sequence status. IsSequenceRunning is cleared only while the sequence view
                    // is loaded.
                    SelectedDevice.Module.BatteryTestDeviceModel.IsProfileRunning = false;
                    SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileStatus = response;
                    SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestProfileSubStatus = "";
                    SelectedDevice.Module.BatteryTestDeviceModel.BattTestSeqStatus = "-";
                    if (SelectedDevice.Module.BatteryTestDeviceModel.SequenceViewLoaded)
                    {
                        SelectedDevice.Module.BatteryTestDeviceModel.IsSequenceRunning = false;
                    }
                }
                //BatteryTestSOCStatus
                if (SelectedDevice.IsDemoDevice)
                {                    
                        batStatus = BatterySOCStatusEnum.CHARGING.ToString();                    
                }
                else
                {
                    batStatus = BatterySOCStatusEnum.IDLE.ToString();
                }
                if (SelectedDevice.Module.BatteryTestDeviceModel.IsProfileRunning)
                {
                    if (SelectedDevice.Module.Curr.Measurement <= 0)
                    {
                        batStatus = BatterySOCStatusEnum.DISCHARGING.ToString();
                    }
                    else
                    {
                        batStatus = BatterySOCStatusEnum.CHARGING.ToString();
                    }
                }
                // Every mode carries IsJustRead while the selected mode is assigned, and the flag
                // is cleared on all of them right after, so the assignment is bracketed by the
                // flag.
                SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestSOCStatusModes.ForEach((x) =>
                {
                    x.IsJustRead = true;
                });
                // The mode is looked up in the test mode list by enum name, ignoring case.
                // The result is null when no mode matches.
                SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestSOCStatus = SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestSOCStatusModes.FirstOrDefault(x => x.ModeEnum.ToString().ToUpper() == batStatus.ToUpper());
                SelectedDevice.Module.BatteryTestDeviceModel.BatteryTestSOCStatusModes.ForEach((x) =>
                {
                    x.IsJustRead = false;
                });
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, ex.Message);
            }
        }
        
        /// <summary>
        /// Parses one profile definition reply and adds it as a ProfileData entry to the collection
        /// that TestSeqTimer_Tick searches. Each field is "key:value", and only the text between
        /// the first and second colon is kept. Fields 0 and 3 are never read. An 11-field reply
        /// includes the termination current and a charge flag, a 9-field reply has neither, and any
        /// other field count adds nothing.
        /// </summary>
        private void getstepdata(string response)
        {
            string[] temp = StringSplitter.SplitMainString(response);

            string[] rows = temp;
            // Current and stop-voltage values may be wrapped in parentheses, so those characters
            // and spaces are stripped from both ends of the value.
            char[] trim = new char[] { '(', ')',' ' };
            if (temp.Length == 11)
            {
                string Proftype = rows[1].Split(":")[1].ToString().Trim();
                string profname = rows[2].Split(":")[1].ToString().Trim();
                // Numbers are parsed with the invariant culture, so a period is the decimal
                // separator on any machine locale. Text that does not parse throws to the caller.
                double voltage = Convert.ToDouble(rows[4].Split(":")[1].ToString().Trim(), CultureInfo.InvariantCulture);
                string currval = rows[5].Split(":")[1].Trim(trim);
                string stopVolt = rows[6].Split(":")[1].Trim(trim);
                double termcurr = Convert.ToDouble(rows[7].Split(":")[1].Trim(), CultureInfo.InvariantCulture);
                // A flag of "1" means CC/CV, and any other value means CC.
                string chargeType = rows[8].Split(":")[1].Trim().ToLowerInvariant() == "1".ToLowerInvariant() ? "CC/CV" : "CC";
                double capa = Convert.ToDouble(rows[9].Split(":")[1].Trim(), CultureInfo.InvariantCulture);
                double time = Convert.ToDouble(rows[10].Split(":")[1].Trim(), CultureInfo.InvariantCulture);
                SelectedDevice.Module.BatteryTestDeviceModel.BatTestSeqProfileDataCollection.Add(new ProfileData
                {
                    Voltage = voltage,
                    Capacity = capa,
                    Time = time,
                    TermCurrent = termcurr,
                    StopVolt = stopVolt,
                    BatteryCurrent = currval,
                    ProfileName = profname,
                    ProfileType = Proftype,
                    ChargeType = chargeType,
                });
            }
            else if(temp.Length==9)
            {
                // In the 9-field layout, capacity and time move up to fields 7 and 8. TermCurrent
                // keeps its default value, and ChargeType is always CC.
                string Proftype = rows[1].Split(":")[1].ToString().Trim();
                string profname = rows[2].Split(":")[1].ToString().Trim();
                double voltage = Convert.ToDouble(rows[4].Split(":")[1].ToString().Trim(), CultureInfo.InvariantCulture);
                string currval = rows[5].Split(":")[1].Trim(trim);
                string stopVolt = rows[6].Split(":")[1].Trim(trim);
                double capa = Convert.ToDouble(rows[7].Split(":")[1].Trim(), CultureInfo.InvariantCulture);
                double time = Convert.ToDouble(rows[8].Split(":")[1].Trim(), CultureInfo.InvariantCulture);
                SelectedDevice.Module.BatteryTestDeviceModel.BatTestSeqProfileDataCollection.Add(new ProfileData
                {
                    Voltage = voltage,
                    Capacity = capa,
                    Time = time,                    
                    StopVolt = stopVolt,
                    BatteryCurrent = currval,
                    ProfileName = profname,
                    ProfileType = Proftype,
                    ChargeType = "CC",
                });
            }
        }
        
        /// <summary>
        /// Splits a reply on commas that are not inside parentheses, so a value such as "(1,2)"
        /// stays in one field.
        /// </summary>
        public class StringSplitter
        {
            /// <summary>
            /// The pattern skips a comma when a ")" follows it with no "(" or ")" in between, which
            /// is the case for a comma inside a parenthesised group. For "a:1,b:(2,3),c:4" the
            /// result is "a:1", "b:(2,3)" and "c:4". Each piece is then trimmed of surrounding
            /// whitespace.
            /// </summary>
            public static string[] SplitMainString(string input)
            {
                // Define the regular expression pattern
                string pattern = @",(?![^()]*\))";

                // Split the input string using the regular expression pattern
                string[] subStrings = Regex.Split(input, pattern);


                for (int i = 0; i < subStrings.Length; i++)
                {
                    subStrings[i] = subStrings[i].Trim();
                }
                return subStrings;                
            }
        }
        
    }
    /// <summary>
    /// Turns a bound bool into one of two gridline setting names, "none" for false and "XY" for
    /// true by default. Both values are public fields, so a binding can supply other values.
    /// </summary>
    public class BoolToValueConverter : IValueConverter
    {
        public object FalseValue = GridlinesVisibility.none.ToString();

        public object TrueValue = GridlinesVisibility.XY.ToString();
        /// <summary>
        /// Null and false both give FalseValue, and true gives TrueValue. A non-null value that is
        /// not a bool throws InvalidCastException when it is unboxed.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            if (value == null)
                return FalseValue;

            if (!(bool)value)
                return FalseValue;

            return TrueValue;

        }

        /// <summary>
        /// Returns true only when the value equals TrueValue; FalseValue, null and anything else
        /// give false.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && value.Equals(TrueValue);
        }
    }
}
