using PetriNetSharp.CustomUIControls;
using PetriNetSharp.Engine;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using PetriNetSharp.Converter;
using System.Diagnostics;

namespace PetriNetSharp.Controller
{
    // define an event handler for when an
    // arc controller has been invalidated
    public delegate void ControllerInvalidatedEventHandler(IControllerInvalidatable controller);

    // define an interface for a controller
    // object. a controller is for paired
    // input/output attached to a model
    public interface IControllerInvalidatable
    {
        // event for when the controller has been invalidated
        event ControllerInvalidatedEventHandler Invalidated;

        // a function for when the controller has been invalidated
        void Invalidate();
    }

    // define a class for when an arc gets
    // created in the editor
    public class ArcController : IControllerInvalidatable
    {
        // thickness when the arc isn't focused
        public const int ARC_STROKE_THICKNESS = 4;

        // how large the blur radius effect should be when
        // the underlying transition has fired
        private const double SHOW_FIRED_RADIUS = 3;

        // how large the blur radius effect should be when
        // the underlying transition hasn't fired
        private const double HIDE_FIRED_RADIUS = 0;

        // the view element for this controller
        private Line view;

        // the data that's been initialized
        private Arc model;

        // the double converter from the data to a value
        // for a place controller element
        private PointToDoubleValueConverter pointConverter = new PointToDoubleValueConverter();

        // the context menu for the element
        private ContextMenu modifyContextMenu;

        // the delete context menu item
        private MenuItem deleteMenuItem;

        // the tooltip of the arc
        private SharpToolTip toolTip;

        // the effect to be used when the visual
        // shows wheter this arc has been fired or not
        private BlurEffect firedEffect;

        // the duration to do the fired effect
        private Duration firedDuration = new Duration(new TimeSpan(0, 0, 0, 0, 100));

        // the event handler for when this object is invalidated
        public event ControllerInvalidatedEventHandler Invalidated;

        // ctor to initialize all the view & model for this controller
        public ArcController(Line view, Arc model)
        {
            // Only debug builds check these; in a release build a null view or model fails later,
            // inside RemoveConnections, when it first reaches View or Model.
            Debug.Assert(view != null, "ArcController parameter view cannot be null", "The parameter view for ArcController cannot be null for the constructor");
            Debug.Assert(model != null, "ArcController parameter model cannot be null", "The parameter model for ArcController cannot be null for the constructor");

            // setup the context menu for certain events in case
            // the user decides to delete this arc
            modifyContextMenu = new ContextMenu();

            deleteMenuItem = new MenuItem();

            deleteMenuItem.Header = "Delete Arc";

            // Deleting goes through the model so every listener on Arc.Invalidated is told; this
            // controller hears it through Invalidate and raises its own Invalidated event in turn.
            deleteMenuItem.Click += (object sender, RoutedEventArgs e) => {
                Model.Invalidate();
            };

            // setup the tooltip
            SharpToolTip deleteToolTip = new SharpToolTip();
            // This tooltip belongs to the menu item only; the arc's own tooltip is the separate
            // toolTip field set up below.
            deleteToolTip.Header = "Delete Arc";
            deleteToolTip.Text = "Click this to delete this arc from the Petri Net.";

            deleteMenuItem.ToolTip = deleteToolTip;

            // add in the delete menu item
            modifyContextMenu.Items.Add(deleteMenuItem);

            // setup the tooltip
            toolTip = new SharpToolTip();

            // set the passed objects, but also do remove/set
            // connections just incase this constructor gets updated
            this.view = view;
            this.model = model;

            // setup the blur effect
            firedEffect = new BlurEffect();
            // A box kernel with a performance bias keeps the blur cheap, since it animates on
            // every line whose transition fires.
            firedEffect.RenderingBias = RenderingBias.Performance;
            firedEffect.KernelType = KernelType.Box;
            // The blur starts at zero radius, so the arc looks sharp until its transition first
            // fires.
            firedEffect.Radius = HIDE_FIRED_RADIUS;
            
            // Removing before setting keeps handlers from being attached twice; the -= calls and
            // the binding checks do nothing when there is nothing attached yet.
            RemoveConnections();
            SetConnections();
        }

        // get the view element
        public Line View
        {
            get
            {
                return view;
            }
            set
            {
                Debug.Assert(value != null, "View cannot be null", "The ArcController was passed a null value for its view");
                // Handlers must be taken off the old view before the field changes, or they stay
                // attached to it; the second call clears anything already hooked onto the new
                // view.
                RemoveConnections();
                view = value;
                RemoveConnections();
                SetConnections();
            }
        }

        // get the model
        public Arc Model
        {
            get
            {
                return model;
            }
            set
            {
                Debug.Assert(value != null, "Model cannot be null", "The ArcController was passed a null value for its model");
                // Same order as for View: detach from the old model first, then clear and rewire
                // against the new one, so the old places and transition no longer update this arc.
                RemoveConnections();
                model = value;
                RemoveConnections();
                SetConnections();
            }
        }

        // function to remove the connections of events
        // from the data and their respective UI element
        private void RemoveConnections()
        {
            // kill the focus scope, so commands like ESC
            // do not get mixed in with other controllers
            FocusManager.SetIsFocusScope(View, false);

            View.Focusable = false;

            this.View.GotFocus -= ViewFocusGained;
            this.View.LostFocus -= ViewFocusLost;
            this.View.MouseDown -= ViewMouseDown;
            
            // kill off the binding
            if (BindingOperations.IsDataBound(View, Line.X1Property))
            {
                BindingOperations.ClearBinding(View, Line.X1Property);
            }

            if (BindingOperations.IsDataBound(View, Line.X2Property))
            {
                BindingOperations.ClearBinding(View, Line.X2Property);
            }

            if (BindingOperations.IsDataBound(View, Line.Y1Property))
            {
                BindingOperations.ClearBinding(View, Line.Y1Property);
            }

            if (BindingOperations.IsDataBound(View, Line.Y2Property))
            {
                BindingOperations.ClearBinding(View, Line.Y2Property);
            }

            this.View.ToolTip = null;

            // kill off the context menu
            this.View.ContextMenu = null;

            Model.Invalidated -= Invalidate;
            Model.Start.NameChanged -= SetToolTipText;
            Model.End.NameChanged -= SetToolTipText;

            // kill off the blur effect
            this.View.Effect = null;

            Model.Transition.IsRunningChanged -= TransitionIsRunningChangedListener;
            Model.Transition.Fired -= ShowFireHighlight;
        }

        // function to set the connections from the UI element
        // to the data behind the UI element
        private void SetConnections()
        {
            // make the arc its own focus scope so it can
            // be focused on its own
            FocusManager.SetIsFocusScope(View, true);

            View.Focusable = true;

            // setup when a manual forced focus is gained from
            // the mouse down event
            this.View.GotFocus += ViewFocusGained;
            this.View.LostFocus += ViewFocusLost;
            this.View.MouseDown += ViewMouseDown;

            // define the X1 position binding
            Binding xStart = new Binding();

            // Each end is bound to its place's Location point, and the converter picks out X or Y;
            // a Start at (120, 80) gives X1 = 120 and Y1 = 80.
            xStart.Source = Model.Start;
            xStart.Path = new PropertyPath("Location");
            xStart.Converter = pointConverter;
            xStart.ConverterParameter = PointToDoubleValueConverterParams.X;

            this.View.SetBinding(Line.X1Property, xStart);

            // define the Y1 position binding
            Binding yStart = new Binding();

            yStart.Source = Model.Start;
            yStart.Path = new PropertyPath("Location");
            yStart.Converter = pointConverter;
            yStart.ConverterParameter = PointToDoubleValueConverterParams.Y;

            this.View.SetBinding(Line.Y1Property, yStart);

            // define the X2 position binding
            Binding xEnd = new Binding();

            xEnd.Source = Model.End;
            xEnd.Path = new PropertyPath("Location");
            xEnd.Converter = pointConverter;
            xEnd.ConverterParameter = PointToDoubleValueConverterParams.X;

            this.View.SetBinding(Line.X2Property, xEnd);

            // define the Y2 position binding
            Binding yEnd = new Binding();

            yEnd.Source = Model.End;
            yEnd.Path = new PropertyPath("Location");
            yEnd.Converter = pointConverter;
            yEnd.ConverterParameter = PointToDoubleValueConverterParams.Y;
            
            this.View.SetBinding(Line.Y2Property, yEnd);

            // add the context menu
            this.View.ContextMenu = modifyContextMenu;

            // set the tooltip
            toolTip.Header = (Model.IsInputArc) ? "Input Arc" : "Output Arc";
            // Filled in now as well as on NameChanged, so the text is right before either end is
            // first renamed.
            SetToolTipText();

            this.View.ToolTip = toolTip;

            // setup the blur effect on the arc
            this.View.Effect = firedEffect;

            // setup when the underlying model updates
            Model.Invalidated += Invalidate;

            // Both ends feed one tooltip, so a rename of either place rebuilds the whole text.
            Model.Start.NameChanged += SetToolTipText;
            Model.End.NameChanged += SetToolTipText;

            // setup when the underlying model for transition
            // updates from it's fire event
            Model.Transition.IsRunningChanged += TransitionIsRunningChangedListener;
            // Only the show half is wired to Fired; HideFireHighlight is public and is not called
            // from anywhere in this class.
            Model.Transition.Fired += ShowFireHighlight;

            // setup everything for style
            if (Model.IsInputArc)
                this.View.SetResourceReference(Line.StrokeProperty, "InputArcBrush");
            else
                this.View.SetResourceReference(Line.StrokeProperty, "OutputArcBrush");

            // set the stroke thickness
            this.View.StrokeThickness = ARC_STROKE_THICKNESS;
        }

        // function to listeninig the is running even to modify the context menu for the is running event
        private void TransitionIsRunningChangedListener()
        {
            // While the transition runs the context menu is taken away, so the arc cannot be
            // deleted during a simulation; it comes back once running stops.
            if (Model.Transition.IsRunning)
                this.View.ContextMenu = null;
            else
                this.View.ContextMenu = modifyContextMenu;
        }

        // function to set the tooltip text and
        // also modify it for events when flavor
        // text gets changed
        private void SetToolTipText()
        {
            // Example: a start named P1 and an end named T1 give "Connects: P1 to T1".
            this.toolTip.Text = String.Format("Connects: {0} to {1}", Model.Start.Name, Model.End.Name);
        }

        // function for when this arc gains the focus and needs
        // it's style modified
        private void ViewFocusGained(object sender, RoutedEventArgs e)
        {
            // SetResourceReference looks the brush up by key each time, so a theme change to
            // SelectedArcBrush also reaches an arc that is already focused.
            this.View.SetResourceReference(Line.StrokeProperty, "SelectedArcBrush");
        }

        // function for when this arc loses the focus and needs
        // it's style modified
        private void ViewFocusLost(object sender, RoutedEventArgs e)
        {

            // An arc that is neither input nor output keeps the selected brush after it loses
            // focus.
            if (Model.IsInputArc)
                this.View.SetResourceReference(Line.StrokeProperty, "InputArcBrush");
            else if (Model.IsOutputArc)
                this.View.SetResourceReference(Line.StrokeProperty, "OutputArcBrush");
        }

        // function for when the mouse makes a click
        // on this arc in order to focus the arc in scope
        private void ViewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Each arc is its own focus scope, so focus has to be set on the parent scope by hand
            // for GotFocus to fire and the selected brush to show.
            FocusManager.SetFocusedElement(this.View.Parent, this.View);
        }

        // function being called from when the underlying transition fires
        public void ShowFireHighlight()
        {
            // setup out double animation
            DoubleAnimation showFiredAnimation = new DoubleAnimation();
            // Only To is set, so the animation starts from the current radius; a fire part way
            // through hiding picks up from wherever the blur is now.
            showFiredAnimation.To = SHOW_FIRED_RADIUS;
            showFiredAnimation.Duration = firedDuration;

            // Animating the shared effect instance changes the blur on the view, since View.Effect
            // holds this same object.
            firedEffect.BeginAnimation(BlurEffect.RadiusProperty, showFiredAnimation);
        }

        // function being called from when the underlying transition hides its highlight
        // in the effect
        public void HideFireHighlight()
        {
            // setup our double animation
            DoubleAnimation doubleAnimation = new DoubleAnimation();
            doubleAnimation.To = HIDE_FIRED_RADIUS;
            doubleAnimation.Duration = firedDuration;

            // BeginAnimation replaces any running radius animation, so hiding cuts off a show that
            // has not finished.
            firedEffect.BeginAnimation(BlurEffect.RadiusProperty, doubleAnimation);
        }

        // invalidate the data in here
        public void Invalidate()
        {
            // notify any listeners of the event
            if (Invalidated != null)
                Invalidated(this);
        }
    }
}
