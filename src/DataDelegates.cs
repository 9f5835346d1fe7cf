using PetriNetSharp.Engine;
using System;

namespace PetriNetSharp
{
    //define the event handler for the place connection event
    public delegate void ArcFinishedEvent(Arc finishedArc);

    //define error message handler for errors while the net is drawn
    public delegate void ArcCancelledEvent(String message);
}
