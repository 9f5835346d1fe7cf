/*
 * Builds an Arc from two clicks on petri objects and draws a WPF Line that previews it.
 * StartNewArc begins a session and resets the start, end and line. The first AddPetriObject sets
 * the start and the line's first point. The second call either cancels, when both objects share a
 * type, or sets the end and passes to FinishArc. FinishArc raises ArcFinished, or ArcCancelled for
 * a pair that is already connected; both paths then start a fresh arc, so creation continues until
 * StopArcCreation.
 */
using System;
using PetriNetSharp.Engine;
using PetriNetSharp.Controller;
using System.Windows.Shapes;
using System.Windows;
using System.Windows.Media;
using System.Diagnostics;
namespace PetriNetSharp
{
    public class ArcFactory
    {

        /// <summary>
        /// Each event starts with an empty handler, so raising it with no subscribers does not
        /// throw.
        /// </summary>
        public event ArcFinishedEvent ArcFinished = delegate { };
        public event ArcCancelledEvent ArcCancelled = delegate { };
        public event Action StartingPetriNetObjectAdded = delegate { };
        private Line lineArc;
        private bool isArcBeingCreated;

        private Arc arc;
        private PetriObject start;
        private PetriObject end;

        public ArcFactory()
        {
            // The factory begins idle, and no line exists until StartNewArc runs.
            StopArcCreation();
        }


        #region PROPS
        public bool ArcHasStart
        {
            get { return start != null; }
        }

        public bool IsArcBeingCreated
        {
            get { return isArcBeingCreated;  }
            set 
            {
                if (isArcBeingCreated != value)//if no change is proposed then stop right now
                {
                    if (value)
                        StartNewArc();
                    else
                        StopArcCreation();
                }

            }
        }

        public Line ArcLine
        {
            get 
            {
                Debug.Assert(IsArcBeingCreated, "Cannot get Arc Line when no arc is currently being created", "Get ArcLine was called when IsArcBeingCreated was false");
                return lineArc;
            }
        }

        #endregion

        #region PUBLIC METHODS
        public void AddPetriObject(PetriObject petri)
        {
            Debug.Assert(IsArcBeingCreated, "Cannot add petri object to arc when no arc is being created", "AddPetriObject was called when IsArcBeingCreated was false");

            if (start == null)
            {
                start = petri;
                lineArc.X1 = start.Location.X;
                lineArc.Y1 = start.Location.Y;
                StartingPetriNetObjectAdded();

            }
            else if (start.GetType().Equals(petri.GetType()))
            {
                // Two places or two transitions cannot be joined; cancelling also restarts, so the
                // chosen start is dropped.
                CancelArc("Start and End cannot be the same type for an Arc");

            }
            else
            {
                end = petri;
                lineArc.X2 = end.Location.X;
                lineArc.Y2 = end.Location.Y;

                FinishArc();
            }
        }

        private void FinishArc()
        {

            // AddPetriObject has already made sure start and end differ in type, and the casts to
            // Place depend on that; the check runs from whichever end is the transition.
            if (
                start is Transition && ((Transition)start).IsConnectedToPlace((Place)end)
                ||
                end is Transition && ((Transition)end).IsConnectedToPlace((Place)start)
                )
            {
                CancelArc("That place and tranisition are already connected");
                return;
            }

            arc = new Arc(start, end);
            ArcFinished(arc);
            // Resets for the next arc, so the caller can keep creating arcs without toggling
            // IsArcBeingCreated.
            StartNewArc();
        }

        public void StartNewArc()
        {
            isArcBeingCreated = true;
            lineArc = new Line();
            lineArc.Stroke = (Brush)lineArc.FindResource("ArcCreationBrush");
            lineArc.StrokeThickness = ArcController.ARC_STROKE_THICKNESS;
            arc = null;
            start = null;
            end = null;
        }


        public void StopArcCreation()
        {
            // Listeners get an empty message here, unlike with CancelArc.
            ArcCancelled("");

            isArcBeingCreated = false;
        }

        public void CancelArc(String message)
        {
            ArcCancelled(message);
            StartNewArc();
        }
        #endregion

    }
}
