/*
 * Turns a place's token count into tooltip text for a one-way binding; converting back always
 * throws.
 */
using System;
using System.Text;
using System.Windows.Data;
using System.Globalization;
using System.Windows;
using PetriNetSharp.Engine;

namespace PetriNetSharp.Converter
{
    public class PlaceToToolTipTextValueConverter : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing needs a boxed int exactly: 5 gives "Tokens: 5", while a long or a string
            // throws InvalidCastException.
            int tokens = (int)value;

            return String.Format("Tokens: {0}", tokens);
            
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
