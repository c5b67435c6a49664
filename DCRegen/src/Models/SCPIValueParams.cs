/*
 * Holds one command entry: a display name, the command text and the latest value as a string.
 * Flags mark whether the entry feeds data logging, graph, table and live updates, plus an
 * IsValueUpdated flag. Each setter raises PropertyChanged on every assignment, even when the value
 * is unchanged, so setting Value to the same text still notifies listeners.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DCRegen.Models
{
    public class SCPIValueParams : ObservableObject
    {
        /// <summary>
        /// The value is kept as a string, so numeric use needs parsing by the reader.
        /// </summary>
        private string _value;
        private string _commandName;
        private string _command;
        private bool _isDatalog;
        private bool _isGraphUpdate;
        private bool _isTableUpdate;
        private bool _isLiveUpdate;
        private bool _isValueUpdated;
        public string Value
        {
            get { return _value; }
            set
            {
                _value = value;
                OnPropertyChanged("Value");

            }
        }
        public string CommandName
        {
            get { return _commandName; }
            set
            {
                _commandName = value;
                OnPropertyChanged("CommandName");
            }
        }
        public string Command
        {
            get { return _command; }
            set
            {
                _command = value;
                OnPropertyChanged("Command");
            }
        }

        public bool IsDatalog
        {
            get { return _isDatalog; }
            set
            {
                _isDatalog = value;
                OnPropertyChanged("IsDatalog");
            }
        }

        public bool IsGraphUpdate
        {
            get { return _isGraphUpdate; }
            set
            {
                _isGraphUpdate = value;
                OnPropertyChanged("IsGraphUpdate");
            }
        }
        public bool IsTableUpdate
        {
            get { return _isTableUpdate; }
            set
            {
                _isTableUpdate = value;
                OnPropertyChanged("IsTableUpdate");
            }
        }
        public bool IsLiveUpdate
        {
            get { return _isLiveUpdate; }
            set
            {
                _isLiveUpdate = value;
                OnPropertyChanged("IsLiveUpdate");
            }
        }
        /// <summary>
        /// IsValueUpdated is a separate flag; nothing in this class sets or clears it when Value
        /// changes.
        /// </summary>
        public bool IsValueUpdated
        {
            get { return _isValueUpdated; }
            set
            {
                _isValueUpdated = value;
                OnPropertyChanged("IsValueUpdated");
            }
        }
        /// <summary>
        /// All strings start null and all flags false until a caller sets them.
        /// </summary>
        public SCPIValueParams()
        {
        }
    }
}
