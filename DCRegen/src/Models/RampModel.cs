/*
 * Holds the settings and live readings of one ramp run: the from and to levels, duration, limits,
 * trigger and initial slew choice, measured voltage and current, and a DispatcherTimer. Most
 * properties raise PropertyChanged on every assignment, even when the value is unchanged;
 * RampType, RampState, RampTimer, Triggers, InitialSlewTypes and RampEngaged do not notify. The
 * constructor fills the two choice lists and points each selection at its list's first entry.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Windows.Threading;


namespace DCRegen.Models
{
    /// <summary>
    /// Pairs a display name with its enum value, shown as one option in Triggers.
    /// </summary>
    public class RampTrigger
    {
        public string Name { get; set; }
        public RampTriggerType Type { get; set; }
    }

    /// <summary>
    /// Pairs a display name with its enum value, shown as one option in InitialSlewTypes.
    /// </summary>
    public class RampInitialSlew
    {
        public string Name { get; set; }
        public RampInitialSlewType Type { get; set; }
    }

    public class RampModel : ObservableObject
    {
        public DispatcherTimer RampTimer { get; set; }
        public RampType RampType { get; set; }
        public RampState RampState { get; set; }
        private double fromRamp;
        public double FromRamp
        {
            get => fromRamp;
            set
            {
                fromRamp = value;
                OnPropertyChanged(nameof(FromRamp));
            }
        }

        private double toRamp;
        public double ToRamp
        {
            get => toRamp;
            set
            {
                toRamp = value;
                OnPropertyChanged(nameof(ToRamp));
            }
        }

        private DeviceSettingRangeModel _duration;
        public DeviceSettingRangeModel Duration
        {
            get => _duration;
            set
            {
                _duration = value;
                OnPropertyChanged(nameof(Duration));
            }
        }

        private double _HighLimitValue;
        public double HighLimitValue
        {
            get => _HighLimitValue;
            set
            {
                _HighLimitValue = value;
                OnPropertyChanged(nameof(HighLimitValue));
            }
        }

        private double _LowLimitValue;
        public double LowLimitValue
        {
            get => _LowLimitValue;
            set
            {
                _LowLimitValue = value;
                OnPropertyChanged(nameof(LowLimitValue));
            }
        }

        private RampTrigger _trigger;
        public RampTrigger Trigger
        {
            get => _trigger;
            set
            {
                _trigger = value;
                OnPropertyChanged(nameof(Trigger));
            }
        }

        public List<RampTrigger> Triggers { get; set; }

        public RampModel()
        {
            // Duration starts with a default range, so bindings to its members find an object
            // rather than null.
            Duration = new DeviceSettingRangeModel();

            Triggers = new List<RampTrigger>();
            Triggers.Add(new RampTrigger { Name = "Software", Type = RampTriggerType.Software });
            Triggers.Add(new RampTrigger { Name = "Hardware", Type = RampTriggerType.Hardware });

            IsRampRunning = false;
            // This must follow the two Adds: Triggers[0] is Software, the default trigger, and
            // indexing an empty list would throw.
            Trigger = Triggers[0];

            InitialSlewTypes = new List<RampInitialSlew>();
            InitialSlewTypes.Add(new RampInitialSlew { Name = "UserDefined", Type = RampInitialSlewType.UserDefined });
            InitialSlewTypes.Add(new RampInitialSlew { Name = "Max", Type = RampInitialSlewType.Max });
            // The default is UserDefined, the first entry; as above, the list must be filled
            // before it is indexed.
            InitialSlewType = InitialSlewTypes[0];

            // The timer is created but not started; a DispatcherTimer ticks on the dispatcher of
            // the thread that created it, so constructing the model on the UI thread makes its
            // Tick run there.
            RampTimer = new DispatcherTimer();
        }
        private bool _isRampRunning;
        public bool IsRampRunning
        {
            get => _isRampRunning;
            set
            {
                _isRampRunning = value;
                OnPropertyChanged(nameof(IsRampRunning));
            }
        }
        private RampInitialSlew _initialSlewType;
        public RampInitialSlew InitialSlewType
        {
            get => _initialSlewType;
            set
            {
                _initialSlewType = value;
                OnPropertyChanged(nameof(InitialSlewType));
            }
        }
        public List<RampInitialSlew> InitialSlewTypes { get; set; }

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

        /// <summary>
        /// This is the text form of the engaged time and it notifies, whereas the numeric
        /// RampEngaged below does not.
        /// </summary>
        private string _rampEngagedTime;
        public string RampEngagedTime
        {
            get => _rampEngagedTime;
            set
            {
                _rampEngagedTime = value;
                OnPropertyChanged(nameof(RampEngagedTime));
            }
        }

        public double RampEngaged { get; set; }

    }
}
