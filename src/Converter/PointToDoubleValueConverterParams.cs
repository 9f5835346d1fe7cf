using System;

namespace PetriNetSharp.Converter
{
    // define the type of params it can convert into a double
    /// <summary>
    /// This enum is to be combined with 
    /// Parameter.
    /// </summary>
    public enum PointToDoubleValueConverterParams
    {
        /// <summary>
        /// Indiciates that the system should convert the Point to the X value 
        /// Picks the X part of a Point, for the X1 and X2 line bindings.
        /// </summary>
        X,
        /// <summary>
        /// /// Indiciates that the system should convert the point to the Y value
        /// </summary>
        Y
    };
}
