/*
 * Holds the settings and live state of a transient run: the trigger-in type, trigger step
 * behaviour, trigger-out option, from and to times, a status text, measured voltage and current,
 * and a DispatcherTimer. Each of the three choices is a list of small option objects plus a
 * selected entry. The constructor makes each selected entry the same instance that sits first in
 * its list. The option classes can copy themselves, so a selection can be taken and changed apart
 * from the list entries. Among the notifying setters, only SelectedList skips repeated values.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;


namespace DCRegen.Models
{
    /// <summary>
    /// Represents one trigger-in choice, pairing a display Name with its enum value.
    /// </summary>
    public class TransientTrigger : ObservableObject
    {
        public string Name { get; set; }
        public TransientTrigInTypeEnum ModeEnum { get; set; }
        public bool IsJustRead { get; set; }
        /// <summary>
        /// Returns a new instance with the same Name, ModeEnum and IsJustRead, so changing the copy
        /// leaves the original list entry untouched.
        /// </summary>
        public TransientTrigger Clone()
        {
            return new TransientTrigger
            {
                ModeEnum = this.ModeEnum,
                IsJustRead = this.IsJustRead,
                Name = this.Name
            };
        }
    }

    /// <summary>
    /// Represents a trigger step choice; its Clone copies the same three members as
    /// TransientTrigger.Clone.
    /// </summary>
    public class TransientTriggerStep : ObservableObject
    {
        public string Name { get; set; }
        public TrigInStepEnum ModeEnum { get; set; }
        public bool IsJustRead { get; set; }
        public TransientTriggerStep Clone()
        {
            return new TransientTriggerStep
            {
                ModeEnum = this.ModeEnum,
                IsJustRead = this.IsJustRead,
                Name = this.Name
            };
        }
    }
    /// <summary>
    /// Represents a trigger-out choice, built and cloned the same way as the two classes above.
    /// </summary>
    public class TransientOutputTrigger : ObservableObject
    {
        public string Name { get; set; }
        public TrigOutOptionsEnum ModeEnum { get; set; }
        public bool IsJustRead { get; set; }
        public TransientOutputTrigger Clone()
        {
            return new TransientOutputTrigger
            {
                ModeEnum = this.ModeEnum,
                IsJustRead = this.IsJustRead,
                Name = this.Name
            };
        }
    }

    public class TransientModel : ObservableObject
    {
        private ObservableCollection<string> _availableList;
        public ObservableCollection<string> AvailableList
        {
            get => _availableList;
            set
            {
                _availableList = value;
                OnPropertyChanged(nameof(AvailableList));
            }
        }

        private DeviceSettingRangeModel _selectedList;
        public DeviceSettingRangeModel SelectedList
        {
            get => _selectedList;
            set
            {
                // The setter compares against the current value with !=, so assigning an equal
                // value neither stores it nor notifies.
                if (value != SelectedList)
                {
                    _selectedList = value;
                    OnPropertyChanged(nameof(SelectedList));
                }
            }
        }

        public DispatcherTimer Transientimer { get; set; }

        public TransientModel()
        {
            AvailableList = new ObservableCollection<string>();
            // SelectedList starts non-null, so bindings to its members find an object.
            SelectedList = new DeviceSettingRangeModel();
            IsTransientRunning = false;
            TransientTrigger instantTrig = new TransientTrigger { Name = "Immediate", ModeEnum = TransientTrigInTypeEnum.Immediate };
            TransientTrigger softTrig = new TransientTrigger { Name = "Software", ModeEnum = TransientTrigInTypeEnum.Software };
            TransientTrigger hardTrig = new TransientTrigger { Name = "Hardware", ModeEnum = TransientTrigInTypeEnum.Hardware };
            TransientTrigInTypes = new List<TransientTrigger>() { instantTrig, softTrig, hardTrig };
            // This selects the instance held in TransientTrigInTypes, not a copy, so a selection
            // bound against that list matches its first entry, Immediate.
            TrigInSelected = instantTrig;

            TransientTriggerStep trigInAuto = new TransientTriggerStep { Name = "Auto", ModeEnum = TrigInStepEnum.Auto };
            TransientTriggerStep trigInOnce = new TransientTriggerStep { Name = "Once", ModeEnum = TrigInStepEnum.Once };
            TrigInStepOptions = new List<TransientTriggerStep>() { trigInAuto, trigInOnce };
            // Auto is the default step, again the same instance as the list's first entry.
            TrigInStepSelected = trigInAuto;


            TransientOutputTrigger trigOutAll = new TransientOutputTrigger { Name = "OnAllDataPoints", ModeEnum = TrigOutOptionsEnum.OnAllDataPoints };
            TransientOutputTrigger trigOutAssigned = new TransientOutputTrigger { Name = "OnAssignedDataPoints", ModeEnum = TrigOutOptionsEnum.OnAssignedDataPoints };
            TrigOutOptions = new List<TransientOutputTrigger>() { trigOutAll, trigOutAssigned };
            // OnAllDataPoints is the default output trigger, taken from the list in the same way.
            TriggerOutOption = trigOutAll;

            // The timer is created but not started; like any DispatcherTimer, it ticks on the
            // dispatcher of the thread that created it.
            Transientimer = new DispatcherTimer();
        }

        /// <summary>
        /// These are plain auto-properties, so changing them raises no PropertyChanged.
        /// </summary>
        public TransientType TransientType { get; set; }
        public TransientState TransientState { get; set; }

        private double fromTime;
        public double FromTime
        {
            get => fromTime;
            set
            {
                fromTime = value;
                OnPropertyChanged(nameof(FromTime));
            }
        }

        /// <summary>
        /// The status text notifies on every assignment, even when the same string is assigned
        /// again.
        /// </summary>
        private string transientStatus;
        public string TransientStatus
        {
            get => transientStatus;
            set
            {
                transientStatus = value;
                OnPropertyChanged(nameof(TransientStatus));
            }
        }

        private double toTime;
        public double ToTime
        {
            get => toTime;
            set
            {
                toTime = value;
                OnPropertyChanged(nameof(ToTime));
            }
        }

        private TransientTrigger _triggerInSelected;
        public TransientTrigger TrigInSelected
        {
            get => _triggerInSelected;
            set
            {
                _triggerInSelected = value;
                OnPropertyChanged(nameof(TrigInSelected));
            }
        }
        public List<TransientTrigger> TransientTrigInTypes { get; set; }
        public List<TransientTriggerStep> TrigInStepOptions { get; set; }
        public List<TransientOutputTrigger> TrigOutOptions { get; set; }

        private TransientTriggerStep _triggerStep;
        public TransientTriggerStep TrigInStepSelected
        {
            get => _triggerStep;
            set
            {
                _triggerStep = value;
                OnPropertyChanged(nameof(TrigInStepSelected));
            }
        }
        private TransientOutputTrigger _triggerOutOption;
        public TransientOutputTrigger TriggerOutOption
        {
            get => _triggerOutOption;
            set
            {
                _triggerOutOption = value;
                OnPropertyChanged(nameof(TriggerOutOption));
            }
        }
        private bool _isTransientRunning;
        public bool IsTransientRunning
        {
            get => _isTransientRunning;
            set
            {
                _isTransientRunning = value;
                OnPropertyChanged(nameof(IsTransientRunning));
            }
        }

        /// <summary>
        /// Holds the last measured voltage; each assignment notifies, so a bound display updates
        /// even when the reading repeats.
        /// </summary>
        private double _measVolt;
        public double MeasVolt
        {
            get => _measVolt;
            set
            {
                _measVolt = value;
                OnPropertyChanged(nameof(MeasVolt));
            }
        }
        private double _measCurr;
        public double MeasCurr
        {
            get => _measCurr;
            set
            {
                _measCurr = value;
                OnPropertyChanged(nameof(MeasCurr));
            }
        }
    }
}
