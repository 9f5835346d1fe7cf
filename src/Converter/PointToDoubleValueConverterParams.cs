using System;

namespace PetriNetSharp.Converter
{
    /// <summary>
    /// This enum is to be combined with 
    /// Parameter.
    /// </summary>
    public enum PointToDoubleValueConverterParams
    {
        /// <summary>
        /// Indiciates that the system should convert the Point to the X value 
        /// </summary>
        X,
        /// <summary>
        /// /// Indiciates that the system should convert the point to the Y value
        /// </summary>
        Y
    };
}
