/*
 * Pulls one coordinate out of a Point for a one-way binding, with the binding's converter
 * parameter choosing X or Y; converting back always throws.
 */
using System;
using System.Globalization;
using System.Diagnostics;
using System.Windows;
using System.Windows.Data;

namespace PetriNetSharp.Converter
{
    class PointToDoubleValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Debug.Assert(value is Point, "PointToDoubleValueConverter value must be of type point");
            Debug.Assert(parameter is PointToDoubleValueConverterParams, "PointToDoubleValueConverter parameter must be of type PointToDoubleValueConverterParams");

            Point point = (Point)value;
            // The parameter has to be a boxed PointToDoubleValueConverterParams; a plain string
            // such as "X" fails this cast in release builds, where the assertions are gone.
            PointToDoubleValueConverterParams converterParams = (PointToDoubleValueConverterParams)parameter;

            // Only X and Y are accepted; any other integer cast to the enum reaches the exception
            // below.
            if (converterParams == PointToDoubleValueConverterParams.X)
                return point.X;

            else if (converterParams == PointToDoubleValueConverterParams.Y)
                return point.Y;

            else
                throw new Exception("Inproper parameter passed to PointToDoubleValueConverter");

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
