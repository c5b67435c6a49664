/*
 * Pairs a device model with the WPF view that shows it, raises PropertyChanged when either is
 * replaced, and tags each instance with its own identifier.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Windows.Controls;

namespace DCRegen.Models
{
    public class DCRegenDevice : ObservableObject
    {
        private UserControl _view;

        public DCRegenDevice()
        {
            // Each instance gets a fresh Guid, so two wrappers around equal devices still have
            // different DeviceID values.
            DeviceID = Guid.NewGuid();
        }

        public UserControl View
        {
            get => _view;
            set
            {
                _view = value;
                OnPropertyChanged(nameof(View));
            }
        }

        private DeviceModel _device;
        public DeviceModel Device
        {
            get => _device;
            set
            {
                _device = value;
                OnPropertyChanged(nameof(Device));
            }
        }

        public Guid DeviceID { get; set; }
    }
}
