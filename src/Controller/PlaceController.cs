/*
 * Connects one PlaceView to one Place model through WPF data bindings and model events, and
 * handles dragging the place on its canvas. The constructor builds a context menu with a max-token
 * slider and a delete item, plus a tooltip, then calls SetBindings. The Model and View setters run
 * RemoveConnections before and after swapping the field, then SetBindings again, so only the
 * current pair stays wired. While the model runs, the token display follows RunningTokens, name
 * and token editing are disabled and the context menu is hidden; otherwise the display follows
 * StartingTokens.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using PetriNetSharp.Engine;
using PetriNetSharp.View;
using PetriNetSharp.Converter;
using PetriNetSharp.CustomUIControls;
namespace PetriNetSharp.Controller
{
    public class PlaceController : IControllerInvalidatable
    {
        private PlaceView view;
        private Place model;

        private ContextMenu modifyContextMenu;
        private MenuItem deleteMenuItem;
        /// <summary>
        /// Kept across model swaps; SetBindings rebinds its Value to the current model's MaxTokens.
        /// </summary>
        private Slider maxTokenSlider;

        private SharpToolTip toolTip;

        /// <summary>
        /// isMoving and lastPoint carry drag state from StartMove through MovePlace to EndMove.
        /// </summary>
        private bool isMoving = false;
        private Point lastPoint;

        //value converters
        private PointToPlaceLocationValueConverter locationConverter = new PointToPlaceLocationValueConverter();
        private PlaceToToolTipTextValueConverter toolTipTextValueConverter = new PlaceToToolTipTextValueConverter();
        private PlaceToToolTipHeaderValueConverter toolTipHeaderValueConverter = new PlaceToToolTipHeaderValueConverter();
        private InvertBooleanValueConverter isEnabledValueConverter = new InvertBooleanValueConverter();


        /// <summary>
        /// Raised with this controller as its argument whenever the subscribed model raises
        /// Invalidated.
        /// </summary>
        public event ControllerInvalidatedEventHandler Invalidated = delegate { };

        public PlaceController(PlaceView view, Place model)
        {
            Debug.Assert(view != null, "PlaceController parameter view cannot be null", "The parameter view for PlaceController cannot be null for the constructor");
            Debug.Assert(model != null, "PlaceController parameter model cannot be null", "The parameter model for PlaceController cannot be null for the constructor");


            modifyContextMenu = new ContextMenu();
            maxTokenSlider = new Slider();
            // Snapping to ticks of 1 keeps the slider on whole values from 1 to 100 before they
            // reach MaxTokens.
            maxTokenSlider.Minimum = 1;
            maxTokenSlider.Maximum = 100;
            maxTokenSlider.SmallChange = 1;
            maxTokenSlider.TickFrequency = 1;
            maxTokenSlider.IsSnapToTickEnabled = true;
            maxTokenSlider.TickPlacement = System.Windows.Controls.Primitives.TickPlacement.BottomRight;
            maxTokenSlider.AutoToolTipPlacement = System.Windows.Controls.Primitives.AutoToolTipPlacement.BottomRight;

            SharpToolTip maxTokenSliderToolTip = new SharpToolTip();
            maxTokenSliderToolTip.Header = "Max Tokens";
            maxTokenSliderToolTip.Text = "Use this slider to set the maximum amount of tokens this place can hold at one time.";
            maxTokenSlider.ToolTip = maxTokenSliderToolTip;
            // Lets the tooltip show even while the slider is disabled.
            ToolTipService.SetShowOnDisabled(maxTokenSlider, true);
            modifyContextMenu.Items.Add(maxTokenSlider);
            modifyContextMenu.Items.Add(new Separator());

            deleteMenuItem = new MenuItem();
            deleteMenuItem.Header = "Delete Place";
            deleteMenuItem.Click += (sender, e) =>
            {
                // The controller's own Invalidated is raised only when the model raises
                // Invalidated, which SetBindings subscribes Invalidate to.
                Model.Invalidate();
            };

            SharpToolTip deleteToolTip = new SharpToolTip();
            deleteToolTip.Header = "Delete Place";
            deleteToolTip.Text = "Click this to delete this place from the Petri Net.";
            deleteMenuItem.ToolTip = deleteToolTip;

            modifyContextMenu.Items.Add(deleteMenuItem);


            

            this.toolTip = new SharpToolTip();

            this.view = view;
            this.model = model;

            // The fields must be assigned first, because RemoveConnections and SetBindings read
            // View and Model.
            RemoveConnections();
            SetBindings();
        }

        public Place Model
        {
            get { return model; }
            set
            {
                Debug.Assert(value != null, "Model cannot be null", "The PlaceController was passed a null value for its model");
                // The first call detaches the old model's events and clears the view's bindings;
                // the second runs against the new model before SetBindings subscribes to it.
                RemoveConnections();
                model = value;
                RemoveConnections();
                SetBindings();

            }
        }

        public PlaceView View
        {
            get { return view; }
            set
            {
                Debug.Assert(value != null, "View cannot be null", "The PlaceController was passed a null value for its view");
                // Clears the old view's bindings, menu and tooltip before switching; the same
                // clearing then runs for the new view.
                RemoveConnections();
                view = value;
                RemoveConnections();
                SetBindings();
            }
        }

        /// <summary>
        /// Undoes SetBindings for the current View and Model: each view binding is cleared only if
        /// present, the slider binding, menu and tooltip are removed, and each model handler that
        /// SetBindings adds is unsubscribed.
        /// </summary>
        private void RemoveConnections()
        {
            if (BindingOperations.IsDataBound(this.View, PlaceView.TokenProperty))
                BindingOperations.ClearBinding(this.View, PlaceView.TokenProperty);
            if (BindingOperations.IsDataBound(this.View, PlaceView.PlaceNameProperty))
                BindingOperations.ClearBinding(this.View, PlaceView.PlaceNameProperty);
            if (BindingOperations.IsDataBound(this.View, Canvas.TopProperty))
                BindingOperations.ClearBinding(this.View, Canvas.TopProperty);
            if (BindingOperations.IsDataBound(this.View, Canvas.LeftProperty))
                BindingOperations.ClearBinding(this.View, Canvas.LeftProperty);
            if (BindingOperations.IsDataBound(this.View, PlaceView.PlaceNameIsEnabledProperty))
                BindingOperations.ClearBinding(this.View, PlaceView.PlaceNameIsEnabledProperty);
            if (BindingOperations.IsDataBound(this.View, PlaceView.TokenIsEnabledProperty))
                BindingOperations.ClearBinding(this.View, PlaceView.TokenIsEnabledProperty);
            if (BindingOperations.IsDataBound(this.View, PlaceView.MaxTokenProperty))
                BindingOperations.ClearBinding(this.View, PlaceView.MaxTokenProperty);
            BindingOperations.ClearBinding(maxTokenSlider, Slider.ValueProperty);

            this.View.ContextMenu = null;
            this.View.ToolTip = null;

            Model.RunningTokensChanged -= UpdateToolTipText;
            Model.StartingTokensChanged -= UpdateToolTipText;
            Model.MaxTokensChanged -= UpdateToolTipText;
            Model.Invalidated -= Invalidate;
            Model.IsRunningChanged -= IsRunningChangedListener;
        }

        private void SetBindings()
        {
            
            Binding placeNameBinding = new Binding();
            placeNameBinding.Source = Model;
            placeNameBinding.Path = new PropertyPath("Name");
            // Writes each change of the view's name into the model's Name as soon as it happens.
            placeNameBinding.Mode = BindingMode.TwoWay;
            placeNameBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            this.View.SetBinding(PlaceView.PlaceNameProperty, placeNameBinding);

            SetTokenBinding();

            Binding maxTokenBinding = new Binding();
            maxTokenBinding.Source = Model;
            maxTokenBinding.Path = new PropertyPath("MaxTokens");
            maxTokenBinding.Mode = BindingMode.TwoWay;
            this.View.SetBinding(PlaceView.MaxTokenProperty, maxTokenBinding);

            // The view and the slider both bind MaxTokens TwoWay, so moving the slider updates the
            // model and, through it, the view.
            Binding maxTokenSliderBinding = new Binding();
            maxTokenSliderBinding.Source = Model;
            maxTokenSliderBinding.Path = new PropertyPath("MaxTokens");
            maxTokenSliderBinding.Mode = BindingMode.TwoWay;
            maxTokenSlider.SetBinding(Slider.ValueProperty, maxTokenSliderBinding); 

            Binding leftBinding = new Binding();
            leftBinding.Source = Model;
            leftBinding.Path = new PropertyPath("Location");
            // The converter parameter picks X or Y of the model's Location for Canvas.Left and
            // Canvas.Top; dragging changes the model, not these properties.
            leftBinding.Converter = locationConverter;
            leftBinding.ConverterParameter = PointToDoubleValueConverterParams.X;
            this.View.SetBinding(Canvas.LeftProperty, leftBinding);


            Binding topBinding = new Binding();
            topBinding.Source = Model;
            topBinding.Path = new PropertyPath("Location");
            topBinding.Converter = locationConverter;
            topBinding.ConverterParameter = PointToDoubleValueConverterParams.Y;
            this.View.SetBinding(Canvas.TopProperty, topBinding);

            this.View.ContextMenu = modifyContextMenu;

            Binding toolTipHeaderBinding = new Binding();
            toolTipHeaderBinding.Source = Model;
            toolTipHeaderBinding.Path = new PropertyPath("Name");
            toolTipHeaderBinding.Converter = toolTipHeaderValueConverter;
            toolTip.SetBinding(SharpToolTip.HeaderProperty, toolTipHeaderBinding);

            Binding isEnabledBinding = new Binding();
            isEnabledBinding.Source = Model;
            isEnabledBinding.Path = new PropertyPath("IsRunning");
            // IsRunning is inverted, so token and name can be edited only while the model is not
            // running.
            isEnabledBinding.Converter = isEnabledValueConverter;
            this.View.SetBinding(PlaceView.TokenIsEnabledProperty, isEnabledBinding);

            Binding placeNameIsEnabledBinding = new Binding();
            placeNameIsEnabledBinding.Source = Model;
            placeNameIsEnabledBinding.Path = new PropertyPath("IsRunning");
            placeNameIsEnabledBinding.Converter = isEnabledValueConverter;
            this.View.SetBinding(PlaceView.PlaceNameIsEnabledProperty, placeNameIsEnabledBinding);

            this.View.ToolTip = toolTip;
            // Fills the tooltip text once now; after this, the model's token and running events
            // refresh it.
            UpdateToolTipText();

            // Each handler added here has a matching removal in RemoveConnections; adding a
            // handler here needs its removal there too.
            Model.RunningTokensChanged += UpdateToolTipText;
            Model.StartingTokensChanged += UpdateToolTipText;
            Model.MaxTokensChanged += UpdateToolTipText;
            Model.Invalidated += Invalidate;
            Model.IsRunningChanged += IsRunningChangedListener;
        }

        private void SetTokenBinding()
        {
            Binding tokenBinding = new Binding();
            tokenBinding.Source = Model;
            // SetBinding replaces any earlier token binding, so IsRunningChangedListener can call
            // this again to switch the source property.
            if (Model.IsRunning)
                tokenBinding.Path = new PropertyPath("RunningTokens");
            else
                tokenBinding.Path = new PropertyPath("StartingTokens");
            tokenBinding.Mode = BindingMode.TwoWay;
            this.View.SetBinding(PlaceView.TokenProperty, tokenBinding);

        }

        /// <summary>
        /// Rebinds the token display to the matching property, rebuilds the tooltip for the new
        /// mode and hides the context menu while running, so the net cannot be edited mid-run.
        /// </summary>
        private void IsRunningChangedListener()
        {
            SetTokenBinding();
            UpdateToolTipText();
            if (Model.IsRunning)
            {
                this.View.ContextMenu = null;
            }
            else
            {
                this.View.ContextMenu = modifyContextMenu;
            }
        }

        private void UpdateToolTipText()
        {
            // Example: not running, with StartingTokens 3 and MaxTokens 5, gives "Tokens: 3", a
            // newline, "Max Tokens: 5" and a trailing newline.
            string toolTipText = "Tokens: ";
            if (Model.IsRunning)
                toolTipText += Model.RunningTokens;
            else
                toolTipText += Model.StartingTokens;
            toolTipText += Environment.NewLine;
            toolTipText += String.Format("Max Tokens: {0}" + Environment.NewLine, Model.MaxTokens);
            toolTip.Text = toolTipText;
        }


        public void StartMove(Point point)
        {
            // Moves are refused while running; capturing the mouse keeps move events arriving
            // after the pointer leaves the view.
            if (!Model.IsRunning)
            {
                isMoving = true;
                lastPoint = point;
                this.View.CaptureMouse();
            }
        }

        public void MovePlace(Point point)
        {
            if (isMoving)
            {
                // Moves by the pointer's change since the last event; for example, lastPoint
                // (10,10), point (15,12) and location (100,50) give (105,52).
                double changeInX = point.X - lastPoint.X;
                double changeInY = point.Y - lastPoint.Y;
                lastPoint = point;//must be set after we calculate the change
                Point newPoint = new Point(Model.Location.X + changeInX, Model.Location.Y + changeInY);
                Model.Location = newPoint;
            }
        }

        public void EndMove()
        {
            // Releases capture even when no move started, because StartMove may have refused it.
            isMoving = false;
            this.View.ReleaseMouseCapture();
        }

        public void Invalidate()
        {
            Invalidated(this);
        }
    }
}
