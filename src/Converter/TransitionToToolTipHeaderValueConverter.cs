/*
 * Formats a transition name as a tooltip header, so "T1" becomes "Transition: T1"; a value that is
 * not a string becomes null and gives "Transition: ", and converting back always throws
 * NotImplementedException.
 */
using System;
using System.Text;
using System.Globalization;
using System.Windows.Data;

namespace PetriNetSharp.Converter
{
    public class TransitionToToolTipHeaderValueConverter : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            String transitionName = value as String;
            return String.Format("Transition: {0}", transitionName);
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
