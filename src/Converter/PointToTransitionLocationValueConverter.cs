/*
 * Turns a point into the left or top edge of a TransitionWidth by TransitionHeight rectangle
 * centered on that point, with a PointToDoubleValueConverterParams parameter choosing which edge;
 * converting back always throws.
 */
using System;
using System.Text;
using System.Globalization;
using System.Diagnostics;
using System.Windows;
using System.Windows.Data;
using PetriNetSharp.View;

namespace PetriNetSharp.Converter
{
    class PointToTransitionLocationValueConverter : IValueConverter
    {

        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Debug.Assert(value is Point, "PointToDoubleValueConverter value must be of type point");
            Debug.Assert(parameter is PointToDoubleValueConverterParams, "PointToDoubleValueConverter parameter must be of type PointToDoubleValueConverterParams");

            Point point = (Point)value;
            PointToDoubleValueConverterParams converterParams = (PointToDoubleValueConverterParams)parameter;

            if (converterParams == PointToDoubleValueConverterParams.X)
            {
                // Shifts left by half the width: if the width were 40, X = 100 would give 80.
                // TransitionWidth looks its resource up again on every call.
                return point.X - (TransitionView.TransitionWidth/2.0);
            }
            else if (converterParams == PointToDoubleValueConverterParams.Y)
            {
                // Same shift, upward by half of TransitionHeight.
                return point.Y - (TransitionView.TransitionHeight / 2.0);
            }
            else
                throw new Exception("Inproper parameter passed to PointToTransitionLocationValueConverter");

        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
