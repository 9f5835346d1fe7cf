/*
 * Turns a place's centre point into the canvas coordinate of a PlaceView's top-left corner, one
 * axis at a time as the converter parameter picks, by subtracting half the view's size on that
 * axis. If PlaceWidth were 40, a point with X 100 would give a Left of 80.
 */
using System;
using System.Text;
using PetriNetSharp.View;
using System.Diagnostics;
using System.Windows;
using System.Windows.Data;

namespace PetriNetSharp.Converter
{
    class PointToPlaceLocationValueConverter : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Debug.Assert(value is Point, "PointToDoubleValueConverter value must be of type point");
            Debug.Assert(parameter is PointToDoubleValueConverterParams, "PointToDoubleValueConverter parameter must be of type PointToDoubleValueConverterParams");

            Point point = (Point)value;
            PointToDoubleValueConverterParams converterParams = (PointToDoubleValueConverterParams)parameter;
            // The asserts only check in debug builds; here a parameter other than X or Y throws at
            // runtime.
            if (converterParams == PointToDoubleValueConverterParams.X)
            {
                return point.X - (PlaceView.PlaceWidth / 2.0);
            }
            else if (converterParams == PointToDoubleValueConverterParams.Y)
            {
                return point.Y - (PlaceView.PlaceHeight / 2.0);
            }
            else
                throw new Exception("Inproper parameter passed to PointToPlaceLocationConverter");
        }

        /// <summary>
        /// The position is never converted back, so the binding that uses this converter has to be
        /// one-way.
        /// </summary>
        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
