/*
 * Holds a device's serial number, voltage and current as text. Each setter stores the value and
 * then raises PropertyChanged with the property's name through the PropertyChangeDetection base,
 * so listeners are notified. Setters do not compare with the old value, so assigning the same
 * string still raises the event, and the name strings must be kept in step with the property
 * names.
 */
using System;

namespace DCRegen.Utility
{
    internal class SingleDevice : PropertyChangeDetection
    {
        #region Data

        private String serialNumber;
        private String voltage;
        private String current;

        #endregion Data

        #region Public Properties

        /// <summary>
        /// Serial Number
        /// </summary>
        public String SerialNumber
        {
            get { return serialNumber; }
            set {
                serialNumber = value;
                RaisePropertyChanged("SerialNumber");
            }
        }

        /// <summary>
        /// Voltage value
        /// </summary>
        public String Voltage
        {
            get { return voltage; }
            set {
                voltage = value;
                RaisePropertyChanged("Voltage");
            }
        }

        /// <summary>
        /// Current Value
        /// </summary>
        public String Current
        {
            get { return current; }
            set {
                current = value;
                RaisePropertyChanged("Current");
            }
        }

        #endregion Public Properties
    }
}
