using System;
using System.Globalization;
using System.Windows.Data;

namespace DCRegen.Converters
{
    public class StatusToColorParameterConditionalConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var tokens = parameter.ToString().Split(':');

            // Matching is case-insensitive, since both the status text and each keyword are
            // lowered before comparing.
            var color = "";
            if (value != null)
            {
                // Checks run in order and the first substring match wins, so "INITIALIZED" and
                // "INITIALIZING" need separate tests and a status holding several words takes the
                // earliest colour.
                if (value.ToString().ToLowerInvariant().Contains("IDLE".ToLowerInvariant())) color = "#5783f2"; // IDLE
                else if (value.ToString().ToLowerInvariant().Contains("VALIDATED".ToLowerInvariant())) color = "CornflowerBlue"; // VALIDATED
                else if (value.ToString().ToLowerInvariant().Contains("INITIALIZED".ToLowerInvariant())) color = "CornflowerBlue";
                else if (value.ToString().ToLowerInvariant().Contains("INITIALIZING".ToLowerInvariant())) color = "ORANGE"; // THIS CASE SHOULD BE TREATED AS **THE IDEAL 'UNDETERMINED STATE'**.
                else if (value.ToString().ToLowerInvariant().Contains("RUNNING".ToLowerInvariant())) color = "ORANGE"; // ACTUALLY, ANY CASE SHOULD BE TREATED AS **THE UNDETERMINED STATE**.
                else if (value.ToString().ToLowerInvariant().Contains("WAITING FOR TRIGGER".ToLowerInvariant())) color = "RED"; // WAITING FOR TRIGGER
                else if (value.ToString().ToLowerInvariant().Contains("Aborted".ToLowerInvariant())) color = "RED"; // TEST-RELATED ERRORS IN INITIALIZATION/EXECUTION
                else if (value.ToString().ToLowerInvariant().Contains("Paused".ToLowerInvariant())) color = "YELLOW";
                else if (value.ToString().ToLowerInvariant().Contains("Stopped".ToLowerInvariant())) color = "YELLOW"; // TEST STOPPED MANUALLY
                else if (value.ToString().ToLowerInvariant().Contains("Discharge".ToLowerInvariant())) color = "#CA3433"; // TEST IN DISCHARING MODE
                else if (value.ToString().ToLowerInvariant().Contains("Charge".ToLowerInvariant())) color = "#4CAF50"; // TEST IN CHARGING MODE
                else if (value.ToString().ToLowerInvariant().Contains("Done".ToLowerInvariant())) color = "CornflowerBlue"; // TEST-RELATION OPERATION COMPLETED SATISFACTORILY
                else if (value.ToString().ToLowerInvariant().Contains("Complete".ToLowerInvariant())) color = "CornflowerBlue"; // TEST-RELATION OPERATION COMPLETED SATISFACTORILY
                else if (value.ToString().ToLowerInvariant().Contains("Tripped".ToLowerInvariant())) color = "Red"; //  FAULTY ERRORS
                else color = "Black"; // DEFAULT VALUE
            }
            // A null value gives an empty string rather than a colour; any non-null value with no
            // match gives "Black".
            return color;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
