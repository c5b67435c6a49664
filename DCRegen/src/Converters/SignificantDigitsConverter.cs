/*
 * Formats a double for WPF bindings with about a set number of significant digits, five unless the
 * parameter gives another number; any other value passes through unchanged, and conversion back is
 * ignored.
 */
using System.Globalization;
using System.Windows.Data;
using System;

namespace DCRegen.Converters
{
    public class SignificantDigitsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int digits = 5;
            if (parameter != null)
            {
                digits = System.Convert.ToInt32(parameter);
            }


            // Retrieve the input as a Double.
            if (value is not double input)
            {
                // not a number.
                return value;
            }

            // Special cases.
            if (input == 0)
            {
                return input.ToString("F" + (digits - 1), culture);
            }

            double absInput = Math.Abs(input);
            // Values below one count as one figure, so 0.00123 at five digits gets four decimals
            // and shows "0.0012".
            int figures = absInput >= 1
                ? (int)Math.Floor(Math.Log10(absInput)) + 1
                : 1;
            // 123.456 at five digits has 3 figures, so it gets 2 decimals and shows "123.46".
            int decimalPlaces = Math.Max(0, digits - figures);

            return input.ToString("F" + decimalPlaces, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
