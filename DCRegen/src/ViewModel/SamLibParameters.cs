/*
 * Holds one module row as bindable text: a device name and five numeric fields kept as unparsed
 * strings. Parsing happens only when the import window applies a row, so a malformed value is
 * accepted here and fails there with a format error.
 */
using Telerik.Windows.Core;

namespace DCRegen.ViewModel
{
    public class SamLibParameters : PropertyChangedBase
    {
        private string deviceName;
        public string DeviceName
        {
            get { return deviceName; }
            set { deviceName = value; OnPropertyChanged(nameof(DeviceName)); }
        }

        private string _Voc;
        public string Voc
        {
            get { return _Voc; }
            set { _Voc = value; OnPropertyChanged(nameof(Voc)); }
        }


        private string _Isc;
        public string Isc
        {
            get { return _Isc; }
            set { _Isc = value; OnPropertyChanged(nameof(Isc)); }
        }

        private string _Vmp;
        public string Vmp
        {
            get { return _Vmp; }
            set { _Vmp = value; OnPropertyChanged(nameof(Vmp)); }
        }

        private string _Imp;
        public string Imp
        {
            get { return _Imp; }
            set { _Imp = value; OnPropertyChanged(nameof(Imp)); }
        }

        /// <summary>
        /// Kept as read from the file; the import window divides it by Voc and multiplies by 100.
        /// </summary>
        private string _beta;
        public string Beta
        {
            get { return _beta; }
            set { _beta = value; OnPropertyChanged(nameof(Beta)); }
        }
    }
}
