/*
 * Holds the parameters of a multi-device MPPT test run (selected test, stabilization, run and
 * waiting times) and exposes four commands that start and stop the plain and dynamic MPPT tests.
 * Each command's handler sends a new message item through WeakReferenceMessenger.Default, so the
 * model keeps no reference to whatever reacts. Any recipient registered for that message type on
 * the default messenger receives it. Clone copies only the test parameters and IsJustRead.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;

namespace DCRegen.Models
{
    public partial class MultiDeviceParameters : ObservableObject
    {
        public MultiDeviceParameters()
        {
            // Commands are created per instance, so a clone gets its own commands rather than
            // sharing the source's.
            StartMPPTTestCommand = new RelayCommand(() => OnStartMPPTTest());
            StopMPPTTestCommand = new RelayCommand(() => OnStopMPPTTest());
            StartDynamicMPPTTestCommand = new RelayCommand(() => OnStartDynamicMPPTTest());
            StopDynamicMPPTTestCommand = new RelayCommand(() => OnStopDynamicMPPTTest());
        }

        public RelayCommand StartMPPTTestCommand { get; set; }


        public RelayCommand StartDynamicMPPTTestCommand { get; set; }

        public RelayCommand StopMPPTTestCommand { get; set; }


        public RelayCommand StopDynamicMPPTTestCommand { get; set; }

        private void OnStartMPPTTest()
        {
            // A fresh message object is sent on each execution; with no registered recipient the
            // send has no effect.
            WeakReferenceMessenger.Default.Send(new MultiDeviceMPPTStartMessageItem());
        }

        private void OnStopMPPTTest()
        {
            WeakReferenceMessenger.Default.Send(new MultiDeviceMPPTStopMessageItem());
        }

        private void OnStartDynamicMPPTTest()
        {
            WeakReferenceMessenger.Default.Send(new MultiDeviceDynamicMPPTStartMessageItem());
        }

        private void OnStopDynamicMPPTTest()
        {
            WeakReferenceMessenger.Default.Send(new MultiDeviceDynamicMPPTStopMessageItem());
        }

        private string selectedTest;
        public string SelectedTest
        {
            get => selectedTest;

            set
            {
                // SelectedTest, like IsVisible, notifies only on change, whereas the three time
                // setters notify on every assignment.
                if (value != selectedTest)
                {
                    selectedTest = value;
                    OnPropertyChanged(nameof(SelectedTest));
                }
            }
        }

        private double _stabilizationTime;
        public double StabilizationTime
        {
            get
            {
                return _stabilizationTime;
            }

            set
            {
                _stabilizationTime = value;
                OnPropertyChanged(nameof(StabilizationTime));
            }

        }

        private double runTime;
        public double RunTime
        {
            get => runTime;

            set
            {
                runTime = value;
                OnPropertyChanged(nameof(RunTime));
            }
        }

        private double waitingTime;
        public double WaitingTime
        {
            get => waitingTime;

            set
            {
                waitingTime = value;
                OnPropertyChanged(nameof(WaitingTime));
            }
        }

        public bool IsJustRead { get; set; }

        /// <summary>
        /// IsVisible and IsEnabled are not copied, so both start false in the clone.
        /// </summary>
        public MultiDeviceParameters Clone()
        {
            return new MultiDeviceParameters
            {
                StabilizationTime = this.StabilizationTime,
                RunTime = this.RunTime,
                WaitingTime = this.WaitingTime,
                SelectedTest = this.SelectedTest,
                IsJustRead = this.IsJustRead,
            };
        }

        /// <summary>
        /// Private auto-property used as a backing store; it defaults to false because the
        /// constructor never sets it, and the same holds for _isEnabled.
        /// </summary>
        private bool _isVisible { get; set; }
        public bool IsVisible
        {
            get => _isVisible;

            set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    OnPropertyChanged(nameof(IsVisible));
                }
            }
        }

        private bool _isEnabled { get; set; }
        public bool IsEnabled
        {
            get => _isEnabled;

            set
            {
                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

    }
}
