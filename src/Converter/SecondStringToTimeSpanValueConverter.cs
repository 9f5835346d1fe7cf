/*
 * Converts between a whole number of seconds, given as anything whose text parses as an int, and a
 * TimeSpan.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Diagnostics;

namespace PetriNetSharp.Converter
{
    public class SecondStringToTimeSpanValueConverter : IValueConverter
    {       
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int result;
            // Release builds drop this whole call, TryParse included, so the value is parsed again
            // below; a null value throws at ToString.
            Debug.Assert(int.TryParse(value.ToString(), out result), "SecondStringToTimeSpan convert value was not an integer", "SecondStringToTimeSpan had Convert called with a value whose ToString() is not an integer");

            // Values that are not integers throw here in release builds.
            result = int.Parse(value.ToString());
            // For example "90" becomes 00:01:30.
            return new TimeSpan(0,0,result);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {

            // Fractional seconds are truncated: 90.7 seconds gives "90".
            return ((int)((TimeSpan)value).TotalSeconds).ToString();
        }
    }
}
