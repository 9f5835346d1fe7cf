/*
 * Negates a boolean in both binding directions, so a two-way binding can show and accept the
 * opposite of its source value; the two methods are identical.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;

namespace PetriNetSharp.Converter
{
    class InvertBooleanValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            //debug assertion
            Debug.Assert(value is bool, "InvertBooleanConvert passed value not of type Boolean", "InvertBooleanValueConverter Convert was called with parameter value not being of type Boolean");

            // Debug assertions are compiled out of release builds, so there a non-bool value
            // throws InvalidCastException here and null throws NullReferenceException.
            return !(bool)value;
            
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            //debug assertion
            Debug.Assert(value is bool, "InvertBooleanConvert passed value not of type Boolean", "InvertBooleanValueConverter ConvertBack was called with parameter value not being of type Boolean");

            return !(bool)value;
        }
    }
}
