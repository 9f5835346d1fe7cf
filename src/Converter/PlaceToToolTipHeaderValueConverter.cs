/*
 * Formats a place name as a tooltip header, so "P1" becomes "Place: P1"; a value that is not a
 * string becomes null and gives "Place: ", and converting back always throws
 * NotImplementedException.
 */
using System;
using System.Text;
using System.Globalization;
using System.Windows.Data;


namespace PetriNetSharp.Converter
{
    class PlaceToToolTipHeaderValueConverter : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            String placeName = value as String;
            return String.Format("Place: {0}", placeName);
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
