using System;

namespace PetriNetSharp.Converter
{
    // define the type of params it can convert into a double
    internal enum PointToDoubleValueConverterParams
    {
        /// <summary>
        /// Picks the X part of a Point, for the X1 and X2 line bindings.
        /// </summary>
        X,
        Y
    };
}
