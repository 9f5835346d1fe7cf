using System;
using System.Windows;

namespace PetriNetSharp.Engine
{
    // define a function for when a connection event
    // gets thrown on place
    public delegate void PlaceConnectionEventHandler(Place place);

    // define an interface that any object in this program
    // that can be invalidated can extend - this is to supply
    // proper binding from the model to the UI
    public interface Iinvalidatable
    {
        // define an event for when the model is invalidated
        event Action Invalidated;
        // define a function that forces the model to invalidate
        // the UI state
        void Invalidate();
    }
}
