/*
 * Links one Place and one Transition and takes the direction from which end is the Place: a Place
 * start makes an input arc, a Transition start an output arc. The arc listens to both ends'
 * Invalidated events and raises its own, so anything watching the arc learns when either endpoint
 * is invalidated.
 */
using System;
using System.Diagnostics;
using System.Windows;


namespace PetriNetSharp.Engine
{
    public class Arc : Iinvalidatable
    {
        private PetriObject start;
        private PetriObject end;

        /// <summary>
        /// The check that the two ends differ in type runs only in debug builds; Place and
        /// Transition cast on that assumption.
        /// </summary>
        public Arc(PetriObject start, PetriObject end)
        {
            Debug.Assert(!start.GetType().Equals(end.GetType()), "Start and End cannot be the same type", "An arc was constructed with start and end being the same type");

            this.start = start;
            this.end = end;
            start.Invalidated += new Action(Invalidate);
            end.Invalidated += new Action(Invalidate);
        }

        /// <summary>
        /// Reads the endpoint's current Location on every call, so callers always get the latest
        /// positions.
        /// </summary>
        public Point StartingPoint
        {
            get
            {
                return start.Location;
            }
        }

        public Point EndingPoint
        {
            get
            {
                return end.Location;
            }
        }

        public PetriObject Start
        {
            get
            {
                return start;
            }
        }

        public PetriObject End
        {
            get
            {
                return end;
            }
        }

        /// <summary>
        /// Returns whichever end is the Place, whatever the arc's direction.
        /// </summary>
        public Place Place
        {
            get
            {
                if (IsInputArc)
                    return (Place)start;
                else
                    return (Place)end;
            }
        }

        public Transition Transition
        {
            get
            {
                if (IsInputArc)
                    return (Transition)end;
                else
                    return (Transition)start;
            }
        }

        /// <summary>
        /// Direction rests only on the start: the arc is an input arc when it runs from a Place
        /// into a Transition.
        /// </summary>
        public bool IsInputArc
        {
            get
            {
                return start is Place;
            }
        }

        public bool IsOutputArc
        {
            get
            {
                return !IsInputArc;
            }
        }

        /// <summary>
        /// Two arcs are equal when they join the same Place and Transition; direction is not
        /// compared, so an input arc and an output arc between the same pair count as equal.
        /// Objects that are not arcs fall back to reference equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is Arc)
            {
                Arc otherArc = obj as Arc;
                if (otherArc.Place.Equals(this.Place) && otherArc.Transition.Equals(this.Transition))
                    return true;
                else
                    return false;
            }
            else
                return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public event Action Invalidated;

        /// <summary>
        /// Runs when either endpoint raises Invalidated, or when called directly; does nothing if
        /// there are no listeners.
        /// </summary>
        public void Invalidate()
        {
            if (Invalidated != null)
                Invalidated();
        }
    }
}
