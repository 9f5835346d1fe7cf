/*
 * Holds the places, transitions and arcs of a petri net and runs it. AddArc also connects the
 * arc's place to its transition as an input or output, and DeleteArc disconnects them. Start puts
 * every place and transition into running mode. After that, FireAllTransitions fires each
 * transition that can fire and Reset restores place tokens, until Stop. New places and transitions
 * get a random prefixed UID that is unique within their own collection, and static helpers tell
 * the two kinds apart by that prefix.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;

namespace PetriNetSharp.Engine
{
    public class PetriNetGraph
    {
        public event Action IsRunningChanged = delegate { };
        public event Action Fired = delegate { };
        public event Action AboutToFire = delegate { };
        public event Action Resetted = delegate { };

        /// <summary>
        /// A UID is the prefix followed by a number from 0 to 9999, for example "P42" or "T7".
        /// </summary>
        private const int MAX_UID_NUMBER = 10000;
        private const string TRANSITION_UID_PREFIX = "T";
        private const string PLACE_UID_PREFIX = "P";

        /// <summary>
        /// Passed to every transition created by AddTransition(Point).
        /// </summary>
        private const int DEFAULT_TOKENS_TO_TRANSFER = 1;

        private ObservableCollection<Place> places;
        private ObservableCollection<Transition> transitions;
        private ObservableCollection<Arc> arcs;

        private bool isRunning;


        public PetriNetGraph()
        {
            places = new ObservableCollection<Place>();
            transitions = new ObservableCollection<Transition>();
            arcs = new ObservableCollection<Arc>();
            isRunning = false;
        }

        #region PROPERTIES
        public ReadOnlyObservableCollection<Place> Places
        {
            // Each get wraps the live collection in a new read-only view, so callers see later
            // changes and collection events but cannot add or remove items.
            get { return new ReadOnlyObservableCollection<Place>(places); }
        }
        public ReadOnlyObservableCollection<Transition> Transitions
        {
            get { return new ReadOnlyObservableCollection<Transition>(transitions); }
        }
        public ReadOnlyObservableCollection<Arc> Arcs
        {
            get { return new ReadOnlyObservableCollection<Arc>(arcs); }
        }

        public bool IsRunning
        {
            get { return isRunning; }
            private set
            {
                // IsRunningChanged fires only when the value actually changes.
                if (isRunning != value)
                {
                    isRunning = value;
                    IsRunningChanged();
                }
            }
        }
        #endregion

        #region RUNNING METHODS
        public void Start()
        {
            // Like every Debug.Assert here, this check runs only in debug builds.
            Debug.Assert(!IsRunning, "Start called when the PetriNetGraph was already running", "Start() in PetriNetGraph was called when IsRunning is true");
            foreach (Place place in places)
                place.Start();

            foreach (Transition transition in transitions)
                transition.Start();

            // Set last, so IsRunningChanged listeners run after every place and transition has
            // started.
            IsRunning = true;
        }

        public void Stop()
        {
            Debug.Assert(IsRunning, "Stop called when the PetriNetGraph was not running", "Stop() in PetriNetGraph was called when IsRunning is false");
            // Here the flag drops first, so listeners run before places and transitions stop.
            IsRunning = false;
            foreach (Place place in places)
                place.Stop();

            foreach (Transition transition in transitions)
                transition.Stop();
        }

        public void Reset()
        {
            // Valid only while running; the tokens are reset but the net keeps running.
            Debug.Assert(IsRunning, "Reset called when IsRunning is false", "Reset() in PetriNetGraph was called when the graph was not currently running");

            foreach (Place place in places)
                place.ResetTokens();

            Resetted();
        }
        #endregion

        #region ADDS

        public Place AddPlace(Point location)
        {
            // The display name uses the current count, so the third place is named "P2"; its UID
            // is drawn separately at random.
            string name = PLACE_UID_PREFIX + places.Count;
            
            Place place = new Place(location, name, GeneratePlaceUID());
            places.Add(place);
            return place;
        }

        public void AddPlace(Place place)
        {
            // Unlike AddPlace(Point), this keeps the place's own name and UID.
            Debug.Assert(!places.Contains(place), 
                "AddPlace called when place was already in PetriNet", 
                "AddPlace was called when the parameter: place was already in the PetriNet");
            places.Add(place);
        }

        public Transition AddTransition(Point location)
        {
            string name = TRANSITION_UID_PREFIX + transitions.Count;
            Transition transition = new Transition(name, location, GenerateTransitionUID(), DEFAULT_TOKENS_TO_TRANSFER);
            transitions.Add(transition);
            return transition;
        }

        public void AddTransition(Transition transition)
        {
            Debug.Assert(!transitions.Contains(transition),
                "AddTransition called when transition was already in PetriNet",
                "AddTransition was called when the parameter: transition was already in the PetriNet");
            transitions.Add(transition);
        }

        public void AddArc(Arc arc)
        {
            // Both ends of the arc must already be in the graph.
            Debug.Assert(transitions.Contains(arc.Transition),
                "Arc was added whose transition was not part of PetriNet Graph",
                String.Format("AddArc was called with an Arc whose transition: {0} is not in the PetriNet Graph",arc.Transition.Name)
                );
            Debug.Assert(places.Contains(arc.Place),
                "Arc was added whose place was not part of PetriNetGraph",
                String.Format("AddArc was called with an Arc whose place: {0} is not in the PetriNetGraph",arc.Place.Name)
                );
            // The arc is stored before its ends are joined; IsInputArc decides whether the place
            // feeds the transition or receives from it.
            arcs.Add(arc);
            if (arc.IsInputArc)
                arc.Transition.ConnectInputPlace(arc.Place);
            else
                arc.Transition.ConnectOutputPlace(arc.Place);


        }
        #endregion

        #region REMOVES
        public void DeleteTransition(Transition transition)
        {
            Debug.Assert(transitions.Contains(transition),
                String.Format("Transition {0} does not exist in this petri net graph",transition.Name),
                "Cannot remove a tranisition from this PetriGraph if the tranisition is not contained in this PetriGraph");
            
                // Only the transitions collection changes here.
                transitions.Remove(transition);
        }

        public void DeletePlace(Place place)
        {
            Debug.Assert(places.Contains(place),
                String.Format("Place {0} does not exist in this petri net graph",place.Name),
                "Cannot remove a place from this PetriGraph if the place is not contained in this PetriGraph");
            
            places.Remove(place);
        }

        public void DeleteArc(Arc arc)
        {
            // The arc stops listening to its ends, which stay in the net.
            arc.Start.Invalidated -= arc.Invalidate;
            arc.End.Invalidated -= arc.Invalidate;
            // Reverses the ConnectInputPlace or ConnectOutputPlace call made in AddArc.
            arc.Transition.DisconnectPlace(arc.Place);
            arcs.Remove(arc);
        }
        #endregion

        public bool CanFire
        {
            get
            {
                // Returns true as soon as any transition can fire; an empty net gives false.
                foreach (Transition transition in transitions)
                {
                    if (transition.CanFire)
                        return true;
                }

                return false;
            }
        }

        public void FireAllTransitions()
        {
            Debug.Assert(IsRunning, 
                "FireAllTransitions called when IsRunning is false",
                "PetriNetGraph had FireAllTransitions() called when IsRunning is false");
            Debug.Assert(this.CanFire, 
                "FireAllTransitions called when CanFire is false",
                "PetriNetGraph had FireAllTransitions() called when CanFire is false");

            AboutToFire();
            // Each transition's CanFire is read when the loop reaches it, between AboutToFire and
            // Fired.
            foreach (Transition transition in transitions)
            {
                if (transition.CanFire)
                    transition.Fire();
            }
            Fired();
        }

        #region UID Generation
        protected string GenerateTransitionUID()
        {
            string uid = "";
            bool found = false;
            while (!found)
            {
                // found stays true only if no existing transition has the drawn UID; otherwise the
                // loop draws again.
                found = true;
                uid = TRANSITION_UID_PREFIX + new Random().Next(MAX_UID_NUMBER).ToString();
                foreach (Transition t in transitions)
                    found = found && !t.UID.Equals(uid);
            }

            return uid;
        }

        protected string GeneratePlaceUID()
        {
            string uid = "";
            bool found = false;
            while (!found)
            {
                found = true;
                // Same draw as for transitions but checked against places only, so a place and a
                // transition can share a number.
                uid = PLACE_UID_PREFIX + new Random().Next(MAX_UID_NUMBER).ToString();
                foreach (Place p in places)
                    found = found && !p.UID.Equals(uid);
            }

            return uid;
        }

        /**
         * Return a transitin from this petri net graph
         * based on its uid. Return null if the transition
         * was not found
         */
        public Transition GetTransition(string UID)
        {
            foreach (Transition transition in transitions)
            {
                if (transition.UID.Equals(UID))
                    return transition;
            }
            return null;
        }

        /**
         * Return a place from this petri net graph
         * based on its uid. Return null if the place
         * was not foudn
         */
        public Place GetPlace(string UID)
        {
            // Linear search that returns the first match.
            foreach (Place place in places)
            {
                if (place.UID.Equals(UID))
                    return place;
            }
            return null;
        }
        #endregion UID Generation

        #region STATIC
        public static bool IsTransitionUID(string UID)
        {
            // Only the leading characters are checked: "T12" is a transition UID and "P12" is not.
            if (UID.StartsWith(TRANSITION_UID_PREFIX))
                return true;
            else
                return false;
        }

        public static bool IsPlaceUID(string UID)
        {
            if (UID.StartsWith(PLACE_UID_PREFIX))
                return true;
            else
                return false;
        }
        #endregion STATIC
    }
}
