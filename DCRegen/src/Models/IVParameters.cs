/*
 * Holds Voc, Isc, Vmp, Imp and the βv and βp values as plain properties; only SelectedCurve raises
 * PropertyChanged when set.
 */
using System.ComponentModel.Design;
using Telerik.Windows.Core;

namespace DCRegen.Models
{
    public class IVParameters : PropertyChangedBase
    {
        public double Voc { get; set; }
        public double Isc { get; set; }
        public double Vmp { get; set; }
        public double Imp { get; set; }
                
        public double βv { get; set; }

        public double βp { get; set; }

        private string _selectedcurve;

        /// <summary>
        /// Notifies on every assignment, even when the same string is assigned again, since no
        /// equality check is made.
        /// </summary>
        public string SelectedCurve
        {
            get { return _selectedcurve; }
            set { _selectedcurve = value; OnPropertyChanged(nameof(SelectedCurve)); }
        }
    }
}
