/*
 * One row of an irradiance list program, bindable through `ObservableObject`. It holds a ramp
 * phase (time, irradiance, temperature), a dwell phase with the same three values, a `GoToLine`
 * target and a `RepeatCycles` count. All of them are doubles.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DCRegen.ViewModel
{
    public class IrradianceListItem : ObservableObject
    {
        private double _lineNumber;
        private double _rampTime;
        private double _rampIrradiance;
        private double _rampTemperature;
        private double _dwellTime;
        private double _dwellIrradiance;
        private double _dwellTemperature;
        private double _goToLine;
        private double _repeatCycles;

        public IrradianceListItem()
        {
            LineNumber = 1;
            RampTime = 0;
            RampTemperature = 0;
            RampIrradiance = 0;
            DwellIrradiance = 0;
            DwellTemperature = 0;
            DwellTime = 0;
            GoToLine = 0;
            RepeatCycles = 0;
        }

        /// <summary>
        /// Line numbers are doubles, so nothing here stops fractional or negative values, or
        /// duplicates across rows.
        /// </summary>
        public double LineNumber
        {
            get => _lineNumber;
            set
            {
                _lineNumber = value;
                // Unlike the toolkit's `SetProperty`, these setters call `OnPropertyChanged`
                // unconditionally, so assigning an equal value still notifies bindings.
                OnPropertyChanged(nameof(LineNumber));
            }
        }

        public double RampTime
        {
            get => _rampTime;
            set
            {
                _rampTime = value;
                OnPropertyChanged(nameof(RampTime));

            }
        }

        public double RampIrradiance
        {
            get => _rampIrradiance;
            set
            {
                _rampIrradiance = value;
                OnPropertyChanged(nameof(RampIrradiance));
            }
        }

        public double RampTemperature
        {
            get => _rampTemperature;
            set
            {
                _rampTemperature = value;
                OnPropertyChanged(nameof(RampTemperature));
            }
        }

        public double DwellTime
        {
            get => _dwellTime;
            set
            {
                _dwellTime = value;
                OnPropertyChanged(nameof(DwellTime));
            }
        }

        public double DwellIrradiance
        {
            get => _dwellIrradiance;
            set
            {
                _dwellIrradiance = value;
                OnPropertyChanged(nameof(DwellIrradiance));
            }
        }

        public double DwellTemperature
        {
            get => _dwellTemperature;
            set
            {
                _dwellTemperature = value;
                OnPropertyChanged(nameof(DwellTemperature));
            }
        }

        /// <summary>
        /// `GoToLine` and `RepeatCycles` default to zero. No check here ties `GoToLine` to an
        /// existing row's `LineNumber`.
        /// </summary>
        public double GoToLine
        {
            get => _goToLine;
            set
            {
                _goToLine = value;
                OnPropertyChanged(nameof(GoToLine));
            }
        }

        public double RepeatCycles
        {
            get => _repeatCycles;
            set
            {
                _repeatCycles = value;
                OnPropertyChanged(nameof(RepeatCycles));
            }
        }

    }
}
