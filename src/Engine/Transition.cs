/*
 * Models a Petri net transition that holds the places feeding it, the places it feeds, and how
 * many tokens it moves per firing. Connect and disconnect calls change the two lists first and
 * then raise ConnectedPlacesChanged followed by PlaceConnected or PlaceDisconnected. CanFire asks
 * every connected place whether it can give or take TokensToTransfer tokens; Fire only asserts
 * that check in debug builds, so callers test CanFire before firing. Equality and hashing defer to
 * PetriObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Diagnostics;
using System.Collections.ObjectModel;

namespace PetriNetSharp.Engine
{
    public class Transition : PetriObject
    {
        public event Action TokensToTransferChanged;
        public event Action ConnectedPlacesChanged;
        public event Action Fired;
        public event PlaceConnectionEventHandler PlaceConnected;
        public event PlaceConnectionEventHandler PlaceDisconnected;

        private ObservableCollection<Place> inputPlaces;
        private ObservableCollection<Place> outputPlaces;
        private int tokensToTransfer;

        public Transition(String name, Point location, String uid, int tokensToTransfer) : base(name, location, uid)
        {
            //debug assert
            Debug.Assert(tokensToTransfer > 0, "Transition constructed when tokensToTransfer not greater than 0", String.Format("Transition constructer called when parameter tokensToTransfer had a value of: {0}", tokensToTransfer)); 

            this.inputPlaces = new ObservableCollection<Place>();
            this.outputPlaces = new ObservableCollection<Place>();
            this.tokensToTransfer = tokensToTransfer;
        }

        /// <summary>
        /// Each read makes a new read-only wrapper over the live list, so a caller sees later
        /// connections but cannot add or remove places through it.
        /// </summary>
        public ReadOnlyObservableCollection<Place> InputPlaces { get { return new ReadOnlyObservableCollection<Place>(this.inputPlaces); } }
        public ReadOnlyObservableCollection<Place> OutputPlaces { get { return new ReadOnlyObservableCollection<Place>(this.outputPlaces); } }
        
        /// <summary>
        /// Zero or negative values are only caught by a debug assertion; release builds store them.
        /// Listeners get PropertyChanged first, then TokensToTransferChanged.
        /// </summary>
        public int TokensToTransfer { get { return this.tokensToTransfer; } set {
            //debug assert
            Debug.Assert(value > 0 , "Token To Transfer set with value not greater than zero", String.Format("Transition: {0}, had TokensToTransfer set with value: {1}", Name, value));

            this.tokensToTransfer = value;
            RaisePropertyChanged("TokensToTransfer");

            if (TokensToTransferChanged != null)
                TokensToTransferChanged();

        } 

        }
        public void Fire()
        {
            //debug assert
            Debug.Assert(this.CanFire, String.Format("Transition: {0} cannot fire", Name), String.Format("Transition: {0} had Fire() called when CanFire is false", Name));

            // Each input place is asked to give, and each output place to take, the same
            // TokensToTransfer count; release builds do not check CanFire here.
            foreach (Place place in inputPlaces)
            {
                //take tokens from input place
                place.GiveTokens(TokensToTransfer);
            }

            foreach (Place place in outputPlaces)
            {
                //give tokens to output place
                place.TakeTokens(TokensToTransfer);                
            }

            if (Fired != null)
                Fired();
        }

        public bool CanFire
        {
            get
            {
                // Starts true, so a transition with no connected places can always fire. Once one
                // place answers false, && skips the remaining CanGiveTokens and CanTakeTokens
                // calls, though the loops still run to the end.
                Boolean canFire = true;

                foreach (Place place in inputPlaces)
                {
                    //calculate if any of the places can dig deep
                    canFire = canFire && place.CanGiveTokens(TokensToTransfer);
                }

                foreach (Place place in outputPlaces)
                {
                    //calculate if we have the tokens to give
                    canFire = canFire && place.CanTakeTokens(TokensToTransfer);
                }

                return canFire;
            }
        }

        /// <summary>
        /// The place is in the list before the events fire, so handlers already see it in
        /// InputPlaces; PlaceConnected carries no direction, so handlers must check the lists to
        /// tell an input from an output.
        /// </summary>
        public void ConnectInputPlace(Place input)
        {
            //debug assert 
            Debug.Assert(!IsConnectedToPlace(input), "Place is already connected to transition", String.Format("Transition: {0} had ConnectInputPlace called with Place: {1}, but {1} is already connected to {0}", Name, input.Name));

            //connect place to input
            this.inputPlaces.Add(input);

            RaiseConnectedPlacesChanged();

            if (PlaceConnected != null)
                PlaceConnected(input);
        }

        public void ConnectOutputPlace(Place output)
        {
            //debug assert 
            Debug.Assert(!IsConnectedToPlace(output), "Place is already connected to transition", String.Format("Transition: {0} had ConnectOutputPlace called with Place: {1}, but {1} is already connected to {0}", Name, output.Name));

            //connect place to ouput
            this.outputPlaces.Add(output);

            RaiseConnectedPlacesChanged();

            if (PlaceConnected != null)
                PlaceConnected(output);
        }

        /// <summary>
        /// Compares with Place.Equals rather than by reference, and visits every candidate even
        /// after a match.
        /// </summary>
        public Boolean IsConnectedToPlace(Place place)
        {
            Boolean locatedPlace = false;

            foreach (Place candidate in inputPlaces)
                locatedPlace = locatedPlace || candidate.Equals(place);

            foreach (Place candidate in outputPlaces)
                locatedPlace = locatedPlace || candidate.Equals(place);
            

            return locatedPlace;
        }

        /// <summary>
        /// A place not in the input list is removed from the output list; if it is in neither,
        /// Remove changes nothing, yet both events are still raised.
        /// </summary>
        public void DisconnectPlace(Place place)
        {           
            //check the input places
            if (inputPlaces.Contains(place))
                inputPlaces.Remove(place);
            else //otherwise it must be in the output places
                outputPlaces.Remove(place);

            RaiseConnectedPlacesChanged();

            if (PlaceDisconnected != null)
                PlaceDisconnected(place);
        } 
        
        public override bool Equals(object obj)
        {
            if (obj is Transition)
                return base.Equals(obj);
            else
                return false;
        }

        /// <summary>
        /// Delegates to the base so that transitions equal under Equals share a hash code.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        protected void RaiseConnectedPlacesChanged()
        {
            if (ConnectedPlacesChanged != null)
                ConnectedPlacesChanged();
        }      
    }
}
