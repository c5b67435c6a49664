/*
 * Holds a unit's rating limits as doubles: voltage, current, negative current, power, negative
 * power and sink resistance. Each setter raises PropertyChanged with its property name on every
 * assignment, and all values start at 0. DeviceModel.UpdateDevice fills Volt, Curr and Power with
 * integer values parsed from the instrument, and leaves the negative limits and SinkResistance
 * untouched.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DCRegen.Models
{
    public class UnitRating : ObservableObject
    {
        private double voltRating;
        private double currRating;
        private double currNegRating;
        private double powerRating;
        private double powerNegRating;
        /// <summary>
        /// The field is spelled SinkresistanceRating, but it backs the SinkResistance property,
        /// which is the name used in notifications.
        /// </summary>
        private double SinkresistanceRating;
        public double Volt
        {
            get
            {
                return voltRating;
            }
            set
            {
                voltRating = value;
                OnPropertyChanged("Volt");
            }
        }
        public double Curr
        {
            get
            {
                return currRating;
            }
            set
            {
                currRating = value;
                OnPropertyChanged("Curr");
            }
        }
        public double CurrNeg
        {
            get
            {
                return currNegRating;
            }
            set
            {
                currNegRating = value;
                OnPropertyChanged("CurrNeg");
            }
        }
        public double Power
        {
            get
            {
                return powerRating;
            }
            set
            {
                powerRating = value;
                OnPropertyChanged("Power");
            }
        }
        public double PowerNeg
        {
            get
            {
                return powerNegRating;
            }
            set
            {
                powerNegRating = value;
                OnPropertyChanged("PowerNeg");
            }
        }
        public double SinkResistance
        {
            get
            {
                return SinkresistanceRating;
            }
            set
            {
                SinkresistanceRating = value;
                OnPropertyChanged("SinkResistance");
            }
        }
    }
}
