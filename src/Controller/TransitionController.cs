/*
 * Ties one engine Transition to its TransitionView. The constructor builds a tooltip and a
 * right-click menu holding a tokens slider and a delete item, and SetConnections then binds the
 * view's name, canvas position and enabled state and the slider to the model. SetConnections also
 * subscribes to model and connected-place events, which lead either into SetToolTipText, which
 * rebuilds the tooltip body, or into IsRunningChangedListener, which locks editing while the net
 * runs. Replacing Model or View tears everything down through RemoveConnections and wires it
 * again. StartMove, MoveTransition and EndMove are meant to be called in that order to drag the
 * transition, and Invalidate passes a model invalidation on to the controller's own listeners.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using PetriNetSharp.View;
using PetriNetSharp.Converter;
using PetriNetSharp.CustomUIControls;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows.Controls;

namespace PetriNetSharp.Controller
{
    public class TransitionController : IControllerInvalidatable
    {
        private Engine.Transition model;
        private TransitionView view;
        private ContextMenu modifyContextMenu;
        private MenuItem deleteMenuItem;
        private Slider tokensToTransferSlider;
        private SharpToolTip toolTip;
        private PointToTransitionLocationValueConverter locationConverter = new PointToTransitionLocationValueConverter();
        private TransitionToToolTipHeaderValueConverter toolTipHeaderValueConverter = new TransitionToToolTipHeaderValueConverter();
        private InvertBooleanValueConverter isEnabledValueConverter = new InvertBooleanValueConverter();

        /// <summary>
        /// True only between a StartMove made while the net is stopped and the next EndMove;
        /// MoveTransition ignores every point while it is false.
        /// </summary>
        private bool isMoving;
        /// <summary>
        /// Last pointer position seen during a drag; each MoveTransition shifts the model by the
        /// difference from it and then replaces it.
        /// </summary>
        private Point lastPoint;

        public TransitionController(Engine.Transition model, TransitionView view)
        {
            Debug.Assert(view != null, "TransitionController parameter view cannot be null", "The parameter view for TransitionController cannot be null for the constructor");
            Debug.Assert(model != null, "TransitionController parameter model cannot be null", "The parameter model for TransitionController cannot be null for the constructor");

            toolTip = new SharpToolTip();

            modifyContextMenu = new ContextMenu();

            // The slider snaps to whole steps from 1 to 25, and SetConnections binds its value
            // two-way to TokensToTransfer, so dragging it edits the model directly.
            tokensToTransferSlider = new Slider();
            tokensToTransferSlider.Maximum = 25;
            tokensToTransferSlider.Minimum = 1;
            tokensToTransferSlider.TickFrequency = 1;
            tokensToTransferSlider.IsSnapToTickEnabled = true;
            tokensToTransferSlider.AutoToolTipPlacement = System.Windows.Controls.Primitives.AutoToolTipPlacement.BottomRight;

            SharpToolTip tokensToTransferSliderToolTip = new SharpToolTip();
            tokensToTransferSliderToolTip.Header = "Tokens Transfer on Fire";
            tokensToTransferSliderToolTip.Text = "Change the number of tokens this Transition will take from each Input Place and give to each Output Place.";
            tokensToTransferSlider.ToolTip = tokensToTransferSliderToolTip;

            modifyContextMenu.Items.Add(tokensToTransferSlider);
            modifyContextMenu.Items.Add(new Separator());

            deleteMenuItem = new MenuItem();
            deleteMenuItem.Header = "Delete Transition";
            // Deletion goes through the model: Model.Invalidate raises the model's Invalidated
            // event, which SetConnections wired to this controller's Invalidate, so the
            // controller's listeners hear of the deletion.
            deleteMenuItem.Click += (sender, e) =>
            {
                this.Model.Invalidate();
            };
            SharpToolTip deleteToolTip = new SharpToolTip();
            deleteToolTip.Header = "Delete Transition";
            deleteToolTip.Text = "Click this to delete this transition from the Petri Net.";
            deleteMenuItem.ToolTip = deleteToolTip;
            modifyContextMenu.Items.Add(deleteMenuItem);

            this.view = view;
            this.model = model;

            // RemoveConnections runs first so no handler is attached twice; removing a handler
            // that was never added does nothing.
            RemoveConnections();
            SetConnections();
        }

        public Engine.Transition Model
        {
            get
            {
                return model;
            }
            set
            {
                Debug.Assert(value != null, "Model cannot be null", "The TransitionController was passed a null value for its model");
                // Detach from the old model before the swap, then clear the new one as well, so
                // SetConnections leaves exactly one copy of each binding and handler.
                RemoveConnections();
                this.model = value;
                RemoveConnections();
                SetConnections();
            }
        }

        public TransitionView View
        {
            get
            {
                return view;
            }
            set
            {
                Debug.Assert(value != null, "View cannot be null", "The TransitionsController was passed a null value for its view");
                // Same order as the Model setter: clear the old view, clear the new one, then bind
                // the new one once.
                RemoveConnections();
                this.view = value;
                RemoveConnections();
                SetConnections();
            }
        }

        /// <summary>
        /// Reverses every binding and event subscription that SetConnections makes for the current
        /// View and Model; each ClearBinding is guarded by IsDataBound, so this can run on a fresh
        /// view or twice in a row.
        /// </summary>
        private void RemoveConnections()
        {
            if (BindingOperations.IsDataBound(View, TransitionView.TransitionNameProperty))
                BindingOperations.ClearBinding(View, TransitionView.TransitionNameProperty);
            if (BindingOperations.IsDataBound(View, Canvas.TopProperty))
                BindingOperations.ClearBinding(View, Canvas.TopProperty);
            if (BindingOperations.IsDataBound(View, Canvas.LeftProperty))
                BindingOperations.ClearBinding(View, Canvas.LeftProperty);
            if (BindingOperations.IsDataBound(View, TransitionView.TransitionNameIsEnabledProperty))
                BindingOperations.ClearBinding(View, TransitionView.TransitionNameIsEnabledProperty);
            if (BindingOperations.IsDataBound(tokensToTransferSlider, Slider.ValueProperty))
                BindingOperations.ClearBinding(tokensToTransferSlider, Slider.ValueProperty);

            View.ContextMenu = null;
            View.ToolTip = null;

            // A newly built delegate for the same method on this instance matches the one that was
            // added, because delegate equality compares target and method, so these removals work.
            Model.Invalidated -= new Action(Invalidate);
            Model.ConnectedPlacesChanged -= new Action(SetToolTipText);
            foreach (Engine.Place place in Model.InputPlaces)
                RemovePlacePropertyListeners(place);
            foreach (Engine.Place place in Model.OutputPlaces)
                RemovePlacePropertyListeners(place);
            Model.PlaceConnected -= new Engine.PlaceConnectionEventHandler(AttachPlacePropertyListeners);
            model.PlaceDisconnected -= new Engine.PlaceConnectionEventHandler(RemovePlacePropertyListeners);
            Model.IsRunningChanged -= new Action(IsRunningChangedListener);
            Model.TokensToTransferChanged -= new Action(SetToolTipText);
        }

        /// <summary>
        /// A change to a connected place's name or token counts rebuilds the tooltip, because
        /// SetToolTipText lists each place with its tokens.
        /// </summary>
        private void AttachPlacePropertyListeners(Engine.Place place)
        {
            place.NameChanged += new Action(SetToolTipText);
            place.RunningTokensChanged += new Action(SetToolTipText);
            place.StartingTokensChanged += new Action(SetToolTipText);
        }

        private void RemovePlacePropertyListeners(Engine.Place place)
        {
            place.NameChanged -= new Action(SetToolTipText);
            place.RunningTokensChanged -= new Action(SetToolTipText);
            place.StartingTokensChanged -= new Action(SetToolTipText);
        }

        /// <summary>
        /// SetToolTipText runs before the event subscriptions, so the tooltip is filled straight
        /// away instead of waiting for the first change.
        /// </summary>
        private void SetConnections()
        {
            Binding binding = new Binding();
            binding.Source = Model;
            binding.Path = new PropertyPath("Name");
            binding.Mode = BindingMode.TwoWay;
            View.SetBinding(TransitionView.TransitionNameProperty, binding);

            // The same Location is bound twice through locationConverter, with the parameter
            // choosing X for Canvas.Left and Y for Canvas.Top; these bindings are one-way, so
            // nothing written to the view's position reaches the model through them.
            binding = new Binding();
            binding.Source = Model;
            binding.Path = new PropertyPath("Location");
            binding.Converter = locationConverter;
            binding.ConverterParameter = PointToDoubleValueConverterParams.X;
            View.SetBinding(Canvas.LeftProperty, binding);
            binding = new Binding();
            binding.Source = Model;
            binding.Path = new PropertyPath("Location");
            binding.Converter = locationConverter;
            binding.ConverterParameter = PointToDoubleValueConverterParams.Y;
            View.SetBinding(Canvas.TopProperty, binding);

            binding = new Binding();
            binding.Source = Model;
            binding.Path = new PropertyPath("TokensToTransfer");
            binding.Mode = BindingMode.TwoWay;
            tokensToTransferSlider.SetBinding(Slider.ValueProperty, binding);

            // The view's name editing follows IsRunning as isEnabledValueConverter maps it.
            binding = new Binding();
            binding.Source = Model;
            binding.Path = new PropertyPath("IsRunning");
            binding.Converter = isEnabledValueConverter;
            View.SetBinding(TransitionView.TransitionNameIsEnabledProperty, binding);

            View.ContextMenu = modifyContextMenu;
            View.ToolTip = toolTip;
            // The header follows Name through the converter that adds the "Transition: " prefix;
            // the body text has no binding and is set by SetToolTipText.
            binding = new Binding();
            binding.Source = Model;
            binding.Path = new PropertyPath("Name");
            binding.Mode = BindingMode.TwoWay;
            binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            binding.Converter = toolTipHeaderValueConverter;
            toolTip.SetBinding(SharpToolTip.HeaderProperty, binding);
            SetToolTipText();
            Model.Invalidated += new Action(Invalidate);
            Model.ConnectedPlacesChanged += new Action(SetToolTipText);
            // Listeners go on every place connected now, and PlaceConnected and PlaceDisconnected
            // keep them in step as places are connected or disconnected later.
            foreach (Engine.Place place in Model.InputPlaces)
                AttachPlacePropertyListeners(place);
            foreach (Engine.Place place in Model.OutputPlaces)
                AttachPlacePropertyListeners(place);
            Model.PlaceConnected += new Engine.PlaceConnectionEventHandler(AttachPlacePropertyListeners);
            Model.PlaceDisconnected += new Engine.PlaceConnectionEventHandler(RemovePlacePropertyListeners);
            Model.IsRunningChanged += new Action(IsRunningChangedListener);
            Model.TokensToTransferChanged += new Action(SetToolTipText);
        }

        /// <summary>
        /// While the net runs, the context menu is removed so the slider and the delete item are
        /// out of reach, and the name is drawn black; when the net stops, the menu returns and the
        /// name turns white.
        /// </summary>
        private void IsRunningChangedListener()
        {
            // The places have started or stopped already, so the tooltip shows the counts of the
            // new mode.
            SetToolTipText();
            if (Model.IsRunning)
            {
                View.ContextMenu = null;
                View.TransitionNameForeground = new SolidColorBrush(Colors.Black);
            }
            else
            {
                View.ContextMenu = modifyContextMenu;
                View.TransitionNameForeground = new SolidColorBrush(Colors.White);
            }
        }

        /// <summary>
        /// Rebuilds the whole tooltip body on each call. For TokensToTransfer 2, one input place P1
        /// holding 3 tokens and no output places, the result is five lines: the transfer count,
        /// "Input Places:", a tab and "P1 - 3 token(s)", "Output Places:", and a tab and "None".
        /// </summary>
        private void SetToolTipText()
        {
            String text = String.Format("Tokens Transfer on Fire: {0}{1}", Model.TokensToTransfer, Environment.NewLine);
            text += "Input Places:" + Environment.NewLine;
            ReadOnlyObservableCollection<Engine.Place> inputPlaces = Model.InputPlaces;
            // An empty side still gets a "None" line, so both headings always have an entry under
            // them.
            if (inputPlaces.Count == 0)
                text += "\t None" + Environment.NewLine;
            else
            {
                foreach (Engine.Place place in inputPlaces)
                {
                    text += String.Format("\t{0} - {1} token(s)", place.Name, place.CurrentTokens) + Environment.NewLine;
                }
            }

            text += "Output Places:" + Environment.NewLine;
            ReadOnlyObservableCollection<Engine.Place> outputPlaces = Model.OutputPlaces;
            if (outputPlaces.Count == 0)
                text += "\t None" + Environment.NewLine;
            else
            {
                foreach (Engine.Place place in outputPlaces)
                {
                    text += String.Format("\t{0} - {1} token(s)", place.Name, place.CurrentTokens) + Environment.NewLine;
                }
            }

            // Every appended line ends with a newline, so a final newline is always there to find;
            // removing it leaves no blank line at the bottom of the tooltip.
            text = text.Remove(text.LastIndexOf(Environment.NewLine), Environment.NewLine.Length);
            toolTip.Text = text;
        }

        /// <summary>
        /// A drag can only start while the net is stopped; capturing the mouse keeps mouse input
        /// directed at the view even after the pointer leaves it.
        /// </summary>
        public void StartMove(Point point)
        {
            if (!Model.IsRunning)
            {
                isMoving = true;
                lastPoint = point;
                View.CaptureMouse();
            }
        }

        /// <summary>
        /// Moves by the pointer's change since the last call, not to the pointer itself, so the
        /// offset of the grab is kept. Example: lastPoint (10,10), point (13,8) and Location
        /// (100,50) give Location (103,48).
        /// </summary>
        public void MoveTransition(Point point)
        {
            if (isMoving)
            {
                double xMoved = point.X - lastPoint.X;
                double yMoved = point.Y - lastPoint.Y;

                lastPoint = point;

                Point newPoint = new Point(Model.Location.X + xMoved, Model.Location.Y + yMoved);
                Model.Location = newPoint;
            }
        }

        /// <summary>
        /// Clears the drag flag and releases capture whether or not a drag was started.
        /// </summary>
        public void EndMove()
        {
            isMoving = false;
            View.ReleaseMouseCapture();
        }

        public event ControllerInvalidatedEventHandler Invalidated;

        /// <summary>
        /// Raises Invalidated with this controller as the argument; nothing happens when no
        /// listener is attached.
        /// </summary>
        public void Invalidate()
        {
            if (Invalidated != null)
                Invalidated(this);
        }
    }
}
