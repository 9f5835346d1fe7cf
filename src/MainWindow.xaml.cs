/*
 * Runs the main editing and simulation window for a Petri net graph, which shows the net's places,
 * transitions and arcs on a canvas. Each model object gets a view on graphCanvas and a controller
 * held in one of three collections. Tool radio buttons switch what a left click on the canvas
 * does, and ArcFactory events build arcs from a start and an end object. Starting or stopping the
 * graph swaps the edit and running side panels. Firing goes through FireGraph, from a button,
 * Ctrl+F or the auto-fire timer. Save, load, print and export all work from the current graph
 * field, and Load replaces that graph and rebuilds every view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using Microsoft.Win32;
using PetriNetSharp.Controller;
using PetriNetSharp.Engine;
using PetriNetSharp.View;
using PetriNetSharp.Converter;

namespace PetriNetSharp {
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window {
        #region Constants
        /// <summary>
        /// Open width of both side panels; the Shrink methods animate to 0 and the Grow methods
        /// animate to this value.
        /// </summary>
        private const int SIDE_PANEL_WIDTH = 58;
        /// <summary>
        /// Share of each panel animation spent slowing down: with 0.7, the last 70% of the 500 ms
        /// eases out.
        /// </summary>
        private const double SIDE_PANEL_DECELERATION_RATIO = 0.7;
        /// <summary>
        /// Arc lines sit at Z-index 0 and place and transition views at 1, so arcs are always drawn
        /// beneath the shapes they join.
        /// </summary>
        private const int ARC_VIEW_Z_INDEX = 0;

        #endregion

        #region Properties
        /// <summary>
        /// 500 ms, used both as the length of a panel animation and as the delay before the second
        /// panel grows, so one panel finishes closing before the other opens.
        /// </summary>
        private Duration sidePanelWidthDuration = new Duration(new TimeSpan(0, 0, 0, 0, 500));
        /// <summary>
        /// Its IsEnabled is bound two-way to autoFireCheckBox, so checking or unchecking the box
        /// starts or stops automatic firing.
        /// </summary>
        private DispatcherTimer autoFireTimer = new DispatcherTimer();
        private SecondStringToTimeSpanValueConverter secondStringToTimeSpanConverter = new SecondStringToTimeSpanValueConverter();

        #endregion

        #region Models
        private IOSystem ioSystem;
        private PetriNetGraph graph;
        private ArcFactory arcFactory;
        private ObservableCollection<ArcController> arcControllers;
        private ObservableCollection<PlaceController> placeControllers;
        private ObservableCollection<TransitionController> transitionControllers;

        #endregion

        #region Constructors
        /// <summary>
        /// Only graph events are subscribed here, so Load must move these same three handlers onto
        /// any graph it loads. The final call opens the edit panel, since the window starts in edit
        /// mode.
        /// </summary>
        public MainWindow() {
            InitializeComponent();
            ioSystem = new IOSystem();
            ioSystem.CurrentFileChanged += () => {
                Title = "PetriNetSharp - " + System.IO.Path.GetFileNameWithoutExtension(ioSystem.CurrentFile);
            };
            graph = new PetriNetGraph();
            graph.IsRunningChanged += IsRunningChangedListener;
            graph.Fired += CheckIfGraphCanFire;
            graph.Resetted += CheckIfGraphCanFire;
            arcFactory = new ArcFactory();
            arcControllers = new ObservableCollection<ArcController>();
            placeControllers = new ObservableCollection<PlaceController>();
            transitionControllers = new ObservableCollection<TransitionController>();

            AttachRadioButtonEvents();
            AttachArcFactoryEventListeners();
            InitializeAutoFire();

            GrowModifySidePanel(null);
        }

        /// <summary>
        /// Shows arc creation on the canvas: the rubber-band ArcLine appears once a start object is
        /// chosen and follows the pointer until the arc is finished or cancelled.
        /// </summary>
        void AttachArcFactoryEventListeners() {
            arcFactory.StartingPetriNetObjectAdded += () => {
                graphCanvas.Children.Add(arcFactory.ArcLine);
                graphCanvas.MouseMove += MoveArcLineEndToPointer;
                // The end point is set at once, so the line does not first show at a default end
                // before the mouse moves.
                var curPos = Mouse.GetPosition(graphCanvas);
                arcFactory.ArcLine.X2 = curPos.X;
                arcFactory.ArcLine.Y2 = curPos.Y;
            };
            // An empty or null message cancels the arc quietly. A non-empty one is also shown to
            // the user.
            arcFactory.ArcCancelled += (string message) => {
                if (!string.IsNullOrEmpty(message)) {
                    System.Windows.MessageBox.Show(message, "Arc Creation Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                graphCanvas.Children.Remove(arcFactory.ArcLine);
                // The pointer-follow handler is detached only when ArcHasStart is true.
                if (arcFactory.ArcHasStart) { 
                    graphCanvas.MouseMove -= MoveArcLineEndToPointer;
                }
            };
            // The rubber-band line itself becomes the arc's view, so it stays on the canvas and
            // only the pointer-follow handler is detached.
            arcFactory.ArcFinished += (arc) => {
                var arcController = new ArcController(arcFactory.ArcLine, arc);
                arcControllers.Add(arcController);
                arcController.Invalidated += DeleteArc;
                graph.AddArc(arc);
                Panel.SetZIndex(arcFactory.ArcLine, ARC_VIEW_Z_INDEX);
                graphCanvas.MouseMove -= MoveArcLineEndToPointer;
            };
        }

        /// <summary>
        /// The combo box handler is attached before SelectedIndex is set to 0, so that assignment
        /// runs it and sets a 1-second interval before the timer is first enabled. For example,
        /// choosing 3 parses "3" and sets the interval to 00:00:03.
        /// </summary>
        void InitializeAutoFire() {
            var binding = new Binding();
            binding.Source = autoFireTimer;
            binding.Path = new PropertyPath("IsEnabled");
            binding.Mode = BindingMode.TwoWay;
            autoFireCheckBox.SetBinding(CheckBox.IsCheckedProperty, binding);
            autoFireSecondsComboBox.Items.Add(1);
            autoFireSecondsComboBox.Items.Add(2);
            autoFireSecondsComboBox.Items.Add(3);
            autoFireSecondsComboBox.SelectionChanged += (sender, e) => {
                int seconds = int.Parse(autoFireSecondsComboBox.SelectedItem.ToString());
                autoFireTimer.Interval = new TimeSpan(0, 0, seconds);
            };
            autoFireSecondsComboBox.SelectedIndex = 0;
            autoFireTimer.Tick += (sender, e) => {
                FireGraph();
            };
        }

        /// <summary>
        /// Place and transition modes each attach a canvas click handler in Checked and remove it
        /// in Unchecked, so at most one add handler stays attached as the checked button changes.
        /// Arc mode instead tells arcFactory to start or stop. Each tool loads its own cursor from
        /// an embedded resource stream.
        /// </summary>
        void AttachRadioButtonEvents() {
            cursorRadioButton.Checked += (sender, e) => {
                graphCanvas.Cursor = Cursors.Arrow;
            };
            placeRadioButton.Checked += (sender, e) => {
                AttachPlaceAddListeners();
                Assembly assembly = Assembly.GetExecutingAssembly();
                Stream stream = assembly.GetManifestResourceStream("PetriNetSharp.Cursors.PlaceCursor.cur");
                graphCanvas.Cursor = new Cursor(stream);
            };
            placeRadioButton.Unchecked += (sender, e) => {
                DetachPlaceAddListeners();
            };
            transitionRadioButton.Checked += (sender, e) => {
                AttachTransitionAddListeners();
                Assembly assembly = Assembly.GetExecutingAssembly();
                Stream stream = assembly.GetManifestResourceStream("PetriNetSharp.Cursors.TransitionCursor.cur");
                graphCanvas.Cursor = new Cursor(stream);
            };
            transitionRadioButton.Unchecked += (sender, e) => {
                DetachTransitionAddListeners();
            };
            arcRadioButton.Checked += (sender, e) => {
                arcFactory.StartNewArc();
                Assembly assembly = Assembly.GetExecutingAssembly();
                Stream stream = assembly.GetManifestResourceStream("PetriNetSharp.Cursors.ArcCursor.cur");
                graphCanvas.Cursor = new Cursor(stream);
            };
            arcRadioButton.Unchecked += (sender, e) => {
                arcFactory.StopArcCreation();
            };
        }

        void AttachPlaceAddListeners() {
            graphCanvas.MouseLeftButtonDown += AddPlaceToGraph;
        }
        void DetachPlaceAddListeners() {
            graphCanvas.MouseLeftButtonDown -= AddPlaceToGraph;
        }
        void AttachTransitionAddListeners() {
            graphCanvas.MouseLeftButtonDown += AddTransitionToGraph;
        }
        void DetachTransitionAddListeners() {
            graphCanvas.MouseLeftButtonDown -= AddTransitionToGraph;
        }

        /// <summary>
        /// Builds the view and controller for a Place that already exists in graph. Both a canvas
        /// click and Load use it.
        /// </summary>
        void AddPlaceFromGraph(Place place) {
            PlaceView placeView = new PlaceView();
            var controller = new PlaceController(placeView, place);
            placeControllers.Add(controller);
            controller.Invalidated += this.DeletePlace;
            graphCanvas.Children.Add(placeView);
            Panel.SetZIndex(placeView, 1);
            
            // Handled stops the click from bubbling to graphCanvas, where the place or transition
            // add handler would otherwise drop a new object on top of this one.
            placeView.MouseLeftButtonDown += (sender, e) => {
                controller.StartMove(e.GetPosition(graphCanvas));
                e.Handled = true;
            };

            placeView.MouseLeftButtonUp += (sender, e) => {
                controller.EndMove();
            };

            placeView.MouseMove += (sender, e) => {
                controller.MovePlace(e.GetPosition(graphCanvas));
            };

            // A preview event tunnels before MouseLeftButtonDown. While an arc is being built, the
            // click picks this place as an arc end and is handled, so no move starts.
            placeView.PreviewMouseLeftButtonDown += (sender, e) => {
                if (arcFactory.IsArcBeingCreated) {
                    arcFactory.AddPetriObject(place);
                    e.Handled = true;
                }
            };
            FocusManager.SetFocusedElement(graphCanvas, placeView);
        }
        
        /// <summary>
        /// graph.AddPlace creates the model at the click point in canvas coordinates, and the
        /// returned Place is then given its view.
        /// </summary>
        void AddPlaceToGraph(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            AddPlaceFromGraph(graph.AddPlace(e.GetPosition(graphCanvas)));
        }

        /// <summary>
        /// Mirrors AddPlaceFromGraph for transitions: handling the click stops a canvas add, and
        /// the preview handler lets arc creation pick this transition.
        /// </summary>
        void AddTransitionFromGraph(Transition transition) {
            TransitionView transitionView = new TransitionView();
            var controller = new TransitionController(transition, transitionView);
            transitionControllers.Add(controller);
            graphCanvas.Children.Add(transitionView);
            controller.Invalidated += DeleteTransition;
            Panel.SetZIndex(transitionView, 1);

            transitionView.MouseLeftButtonDown += (sender, e) => {
                controller.StartMove(e.GetPosition(graphCanvas));
                e.Handled = true;
            };

            transitionView.MouseLeftButtonUp += (sender, e) => {
                controller.EndMove();
            };

            transitionView.MouseMove += (sender, e) => {
                controller.MoveTransition(e.GetPosition(graphCanvas));
            };

            transitionView.PreviewMouseLeftButtonDown += (sender, e) => {
                if (arcFactory.IsArcBeingCreated) {
                    arcFactory.AddPetriObject(transition);
                    e.Handled = true;
                }
            };
            FocusManager.SetFocusedElement(graphCanvas, transitionView);
        }

        void AddTransitionToGraph(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            AddTransitionFromGraph(graph.AddTransition(e.GetPosition(graphCanvas)));
        }

        /// <summary>
        /// Keeps the arc's loose end under the pointer. It is attached only while an arc has a
        /// start and not yet an end.
        /// </summary>
        void MoveArcLineEndToPointer(object sender, MouseEventArgs e) {
            var curPos = e.GetPosition(graphCanvas);
            arcFactory.ArcLine.X2 = curPos.X;
            arcFactory.ArcLine.Y2 = curPos.Y;
        }

        void StartGraph() {
            graph.Start();
        }

        /// <summary>
        /// Unchecking auto-fire disables the timer through the two-way binding, so no tick fires
        /// the graph after it stops.
        /// </summary>
        void StopGraph() {
            autoFireCheckBox.IsChecked = false;
            graph.Stop();
        }

        /// <summary>
        /// The one listener for graph.IsRunningChanged; it turns the graph's current state into a
        /// panel swap in either direction.
        /// </summary>
        void IsRunningChangedListener() {
            if (graph.IsRunning) {
                GraphStarted();
            } else {
                GraphStopped();
            }
        }
        /// <summary>
        /// Selecting the cursor tool turns off any add or arc mode. The running panel's grow waits
        /// 500 ms (BeginTime) for the edit panel's shrink to end. The firing check then sets the
        /// buttons and the background brush.
        /// </summary>
        void GraphStarted() {
            cursorRadioButton.IsChecked = true;
            ShrinkModifySidePanel(null);
            var animation = new DoubleAnimation();
            animation.BeginTime = sidePanelWidthDuration.TimeSpan;
            animation.To = SIDE_PANEL_WIDTH;
            animation.DecelerationRatio = SIDE_PANEL_DECELERATION_RATIO;
            GrowRunningSidePanel(animation);
            CheckIfGraphCanFire();
        }
        /// <summary>
        /// The same swap in reverse. The canvas goes back to the edit background and any arc fire
        /// highlights are cleared.
        /// </summary>
        void GraphStopped() {
            ShrinkRunningSidePanel(null);
            var animation = new DoubleAnimation();
            animation.BeginTime = sidePanelWidthDuration.TimeSpan;
            animation.To = SIDE_PANEL_WIDTH;
            animation.DecelerationRatio = SIDE_PANEL_DECELERATION_RATIO;
            GrowModifySidePanel(animation);
            graphCanvas.SetResourceReference(Panel.BackgroundProperty, "ModifyGraphBackgroundBrush");
            HideAllArcFireEffects();
        }

        /// <summary>
        /// Highlights from the previous firing are cleared before firing again. The graph's Fired
        /// event then runs CheckIfGraphCanFire.
        /// </summary>
        void FireGraph() {
            HideAllArcFireEffects();
            graph.FireAllTransitions();
        }

        /// <summary>
        /// Run after start, each firing and each reset. When the graph can no longer fire,
        /// auto-fire is unchecked, which also stops the timer. Manual and auto firing are both
        /// disabled, and the background shows the dead state.
        /// </summary>
        void CheckIfGraphCanFire() {
            if (graph.CanFire) {
                manualFireRadioButton.IsEnabled = true;
                autoFireCheckBox.IsEnabled = true;
                graphCanvas.SetResourceReference(Panel.BackgroundProperty, "CanFireGraphBackgroundBrush");
            } else {
                manualFireRadioButton.IsEnabled = false;
                autoFireCheckBox.IsChecked = false;
                autoFireCheckBox.IsEnabled = false;
                graphCanvas.SetResourceReference(Panel.BackgroundProperty, "CannotFireGraphBackgroundBrush");
            }
        }

        void HideAllArcFireEffects() {
            foreach (ArcController controller in arcControllers) {
                controller.HideFireHighlight();
            }
        }

        void ShowAllArcFireEffects() {
            foreach (ArcController controller in arcControllers) {
                controller.ShowFireHighlight();
            }
        }
        /// <summary>
        /// The assertion is checked only in debug builds. Unchecking auto-fire stops the timer, so
        /// the reset graph does not start firing again on its own.
        /// </summary>
        void ResetGraph() {
            Debug.Assert(graph.IsRunning, "ResetGraph called when graph is not running", "ResetGraph() was called when graph.IsRunning was false");
            HideAllArcFireEffects();
            graph.Reset();
            autoFireCheckBox.IsChecked = false;
        }
        #endregion

        #region UI
        /// <summary>
        /// Each of the four panel methods takes an optional animation. With null, each one builds a
        /// 500 ms decelerating animation to its target width. A caller's animation is used as
        /// given, as GraphStarted does with its delayed one.
        /// </summary>
        void GrowModifySidePanel(DoubleAnimation animation) {
            animation = (animation == null) ?
                new DoubleAnimation {
                    To = SIDE_PANEL_WIDTH, Duration = sidePanelWidthDuration, DecelerationRatio = SIDE_PANEL_DECELERATION_RATIO
                } : animation;
            modifyDockPanel.BeginAnimation(DockPanel.WidthProperty, animation);
        }

        void ShrinkModifySidePanel(DoubleAnimation animation) {
            animation = (animation == null) ?
                new DoubleAnimation {
                    To = 0, Duration = sidePanelWidthDuration, DecelerationRatio = SIDE_PANEL_DECELERATION_RATIO
                } : animation;
            modifyDockPanel.BeginAnimation(DockPanel.WidthProperty, animation);
        }

        void GrowRunningSidePanel(DoubleAnimation animation) {
            animation = (animation == null) ?
                new DoubleAnimation {
                    To = SIDE_PANEL_WIDTH, Duration = sidePanelWidthDuration, DecelerationRatio = SIDE_PANEL_DECELERATION_RATIO
                } : animation;
            runningDockPanel.BeginAnimation(DockPanel.WidthProperty, animation);
        }

        void ShrinkRunningSidePanel(DoubleAnimation animation) {
            animation = (animation == null) ?
                new DoubleAnimation {
                    To = 0, Duration = sidePanelWidthDuration, DecelerationRatio = SIDE_PANEL_DECELERATION_RATIO
                } : animation;
            runningDockPanel.BeginAnimation(DockPanel.WidthProperty, animation);
        }

        #endregion

        #region Delete
        /// <summary>
        /// Run when a transition controller reports itself invalidated. The model leaves the graph,
        /// the view leaves the canvas and the controller leaves its collection, so nothing still
        /// refers to the removed transition.
        /// </summary>
        void DeleteTransition(IControllerInvalidatable controller) {
            Debug.Assert(controller is TransitionController, "DeleteTransition parameter not a TransitionController", "DeleteTransition was called, but not was not passed a TransitionController for its parameter");

            var transitionController = controller as TransitionController;
            graph.DeleteTransition(transitionController.Model);
            graphCanvas.Children.Remove(transitionController.View);
            transitionControllers.Remove(transitionController);
        }

        /// <summary>
        /// Same three-part removal for a place. The graph is told first, through DeletePlace.
        /// </summary>
        void DeletePlace(IControllerInvalidatable controller) {
            Debug.Assert(controller is PlaceController, "DeletePlace parameter not a PlaceController", "DeletePlace was called, but not was not passed a PlaceController for its parameter");

            var placeController = controller as PlaceController;
            graph.DeletePlace(placeController.Model);
            graphCanvas.Children.Remove(placeController.View);
            placeControllers.Remove(placeController);
        }

        /// <summary>
        /// Same removal for an arc. Its Line view is taken off the canvas.
        /// </summary>
        void DeleteArc(IControllerInvalidatable controller) {
            Debug.Assert(controller is ArcController, "DeleteArc parameter not a ArcController", "DeleteArc was called, but not was not passed a ArcController for its parameter");

            var arcController = controller as ArcController;
            graph.DeleteArc(arcController.Model);
            graphCanvas.Children.Remove(arcController.View);
            arcControllers.Remove(arcController);
        }

        #endregion

        /// <summary>
        /// Renders the canvas at 96 DPI into a bitmap sized by FindGraphSize, so content beyond the
        /// last object plus the border is cropped. The bitmap becomes a PNG frame in an Image,
        /// which is what gets printed. Cancelling the dialog prints nothing.
        /// </summary>
        void PrintGraph() {
            PrintDialog printDialog = new PrintDialog();
            if (printDialog.ShowDialog() == true) {
                int height, width;
                FindGraphSize(out height, out width);
                RenderTargetBitmap bmp = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Default);
                bmp.Render(graphCanvas);
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bmp));
                Image printImage = new Image();
                printImage.Source = encoder.Frames[0];
                // PrintVisual lays nothing out, so the image is sized to the bitmap here.
                printImage.Measure(new Size(width, height));
                printImage.Arrange(new Rect(0, 0, width, height));
                printDialog.PrintVisual(printImage, "PetriNetSharp - " + ioSystem.CurrentFile);
            }
        }
        /// <summary>
        /// The canvas is rendered the same way as for printing. The encoder is then chosen from the
        /// chosen file's extension, compared in lower case, so "Graph.PNG" gets PNG encoding. Any
        /// exception from creating or writing the file is shown as an access problem.
        /// </summary>
        void ExportGraphAsImage() {
            string pngExt = ".png";
            string jpgExt = ".jpg";
            string gifExt = ".gif";
            string file = ShowSaveFileDialog("*png", 
                "PNG Image|*" + pngExt + 
                "|JPG Image|*" + jpgExt + 
                "|GIF Image|*" + gifExt +
                "|All Files|*.*");
            if (!string.IsNullOrEmpty(file)) {
                int height, width;
                FindGraphSize(out height, out width);
                RenderTargetBitmap bmp = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Default);
                bmp.Render(graphCanvas);
                BitmapEncoder encoder = null;
                string extension = System.IO.Path.GetExtension(file).ToLowerInvariant();
                if (extension.Equals(pngExt)) {
                    encoder = new PngBitmapEncoder();
                } else if (extension.Equals(jpgExt)) {
                    encoder = new JpegBitmapEncoder();
                } else if (extension.Equals(gifExt)) {
                    encoder = new GifBitmapEncoder();
                } else {
                    // Only .png, .jpg and .gif pick an encoder, in any case.
                    System.Windows.MessageBox.Show("Export writes only PNG, JPG or GIF images.", "Unable to export", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                try {
                    using (Stream stream = File.Create(file)) {
                        encoder.Frames.Add(BitmapFrame.Create(bmp));
                        encoder.Save(stream);
                    }
                } catch (Exception) {
                    System.Windows.MessageBox.Show("Unable to export to that location, check access rights.", "Unable to export", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
        /// <summary>
        /// Width and height are the largest X and Y of any place or transition, cut to int, plus a
        /// 100-unit border. For example, a place at (120.7, 40) and a transition at (300, 250.9)
        /// give 400 by 350. An empty graph gives 100 by 100, and negative coordinates never shrink
        /// the size below 100.
        /// </summary>
        void FindGraphSize(out int height, out int width) {
            const int borderSize = 100;
            ReadOnlyObservableCollection<Place> places = graph.Places;
            ReadOnlyObservableCollection<Transition> transitions = graph.Transitions;
            height = 0;
            width = 0;
            foreach (Place place in places) {
                if (place.Location.X > width) width = (int)place.Location.X;
                if (place.Location.Y > height) height = (int)place.Location.Y;
            }

            foreach (Transition transition in transitions) {
                if (transition.Location.X > width) width = (int)transition.Location.X;
                if (transition.Location.Y > height) height = (int)transition.Location.Y;
            }
            width += borderSize;
            height += borderSize;
        }

        #region Load/Save
        /// <summary>
        /// Returns an empty string when the dialog is cancelled; every caller tests the result with
        /// IsNullOrEmpty before acting.
        /// </summary>
        string ShowSaveFileDialog(string defaultExtension, string filter) {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.DefaultExt = defaultExtension;
            dialog.AddExtension = true;
            dialog.Filter = filter;
            dialog.FilterIndex = 0;
            if (dialog.ShowDialog().Value) {
                return dialog.FileName;
            } else { 
                return "";
            }
        }
        string ShowLoadFileDialog() {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.DefaultExt = "*.pns";
            dialog.Filter = "PetriNetSharp Graphs|*.pns|All Files|*.*";
            dialog.FilterIndex = 0;
            if (dialog.ShowDialog().Value) {
                return dialog.FileName;
            } else {
                return "";
            }
        }

        void SaveAs() {
            string file = ShowSaveFileDialog(IOSystem.FILE_EXTENSION, IOSystem.FILE_SAVE_FILTER);
            if (!string.IsNullOrEmpty(file)) {
                ioSystem.SaveAs(graph, file);
            }
        }
        /// <summary>
        /// With no current file, this acts like SaveAs: it prompts, and if the dialog is cancelled
        /// it saves nothing.
        /// </summary>
        void Save() {
            if (ioSystem.HasAFile) {
                ioSystem.Save(graph);
            } else {
                string file = ShowSaveFileDialog(IOSystem.FILE_EXTENSION, IOSystem.FILE_SAVE_FILTER);
                if (!string.IsNullOrEmpty(file)) {
                    ioSystem.SaveAs(graph, file);
                }
            }
        }
        void Load() {
            string file = ShowLoadFileDialog();
            if (!string.IsNullOrEmpty(file)) {
                Load(file);
            }
        }
        /// <summary>
        /// The file is read first, so if ioSystem.Load throws, the old graph and canvas are left as
        /// they were and only a warning is shown. The three handlers are then moved from the old
        /// graph to the new one, so only the loaded graph drives the window. The canvas and all
        /// three controller collections are rebuilt from scratch.
        /// </summary>
        void Load(string file) {
            try {
                PetriNetGraph loaded = ioSystem.Load(file);
                // A running graph is stopped first, so Auto's timer and the running panel do not
                // carry over to the loaded graph.
                if (graph.IsRunning) StopGraph();
                graph.IsRunningChanged -= IsRunningChangedListener;
                graph.Fired -= CheckIfGraphCanFire;
                graph.Resetted -= CheckIfGraphCanFire;
                graph = loaded;
                graph.IsRunningChanged += IsRunningChangedListener;
                graph.Fired += CheckIfGraphCanFire;
                graph.Resetted += CheckIfGraphCanFire;
                arcControllers = new ObservableCollection<ArcController>();
                transitionControllers = new ObservableCollection<TransitionController>();
                placeControllers = new ObservableCollection<PlaceController>();

                graphCanvas.Children.Clear();

                foreach (Place place in graph.Places) {
                    AddPlaceFromGraph(place);
                }

                foreach (Transition transition in graph.Transitions) {
                    AddTransitionFromGraph(transition);
                }

                // Arcs are rebuilt after places and transitions, each with a fresh Line as its
                // view. Their Z-index keeps them beneath the shapes.
                foreach (Arc arc in graph.Arcs) {
                    Line line = new Line();
                    graphCanvas.Children.Add(line);
                    ArcController arcController = new ArcController(line, arc);
                    arcControllers.Add(arcController);
                    arcController.Invalidated += DeleteArc;
                    Panel.SetZIndex(line, ARC_VIEW_Z_INDEX);
                }
            } catch(Exception) {
                System.Windows.MessageBox.Show("That file appears to be either corrupt or not a PetriNetSharp save file", "File Load Problem", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// The panel swap follows through IsRunningChangedListener when the graph reports its new
        /// state.
        /// </summary>
        void runButton_Click(object sender, RoutedEventArgs e) {
            StartGraph();
        }

        void modifyButton_Click(object sender, RoutedEventArgs e) {
            StopGraph();
        }

        /// <summary>
        /// This button is enabled only while CheckIfGraphCanFire last found that the graph can
        /// fire.
        /// </summary>
        void manualFireRadioButton_Click(object sender, RoutedEventArgs e) {
            FireGraph();
        }

        void resetButton_Click(object sender, RoutedEventArgs e) {
            ResetGraph();
        }

        void saveMenuItem_Click(object sender, RoutedEventArgs e) {
            Save();
        }

        void saveAsMenuItem_Click(object sender, RoutedEventArgs e) {
            SaveAs();
        }

        void loadMenuItem_Click(object sender, RoutedEventArgs e) {
            Load();
        }

        void exitMenuItem_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        void exportMenuItem_Click(object sender, RoutedEventArgs e) {
            ExportGraphAsImage();
        }

        void printMenuItem_Click(object sender, RoutedEventArgs e) {
            PrintGraph();
        }

        /// <summary>
        /// Handled on the window's preview event, so a shortcut works whichever control has focus.
        /// Modifiers must match exactly, so Ctrl+Shift+S reaches only the SaveAs branch. Some keys
        /// depend on the graph state: while editing, Ctrl+A, T, C and U pick the place, transition,
        /// arc and cursor tools and Ctrl+R runs the graph. While running, Ctrl+A toggles auto-fire,
        /// Ctrl+R resets, Ctrl+F fires and Ctrl+M stops.
        /// </summary>
        void Window_PreviewKeyUp(object sender, KeyEventArgs e) {
            if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.S) {  
                e.Handled = true;
                Save();
            } else if (e.KeyboardDevice.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift) && e.Key == Key.S) {
                e.Handled = true;
                SaveAs();
            } else if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.L) {
                e.Handled = true;
                Load();
            } else if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.E) {
                e.Handled = true;
                ExportGraphAsImage();
            } else if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.P) {
                e.Handled = true;
                PrintGraph();
            } else if (!graph.IsRunning && e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.A) {
                e.Handled = true;
                placeRadioButton.IsChecked = true;
            } else if (!graph.IsRunning && e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.T) {
                e.Handled = true;
                transitionRadioButton.IsChecked = true;
            } else if (!graph.IsRunning && e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.C) {
                e.Handled = true;
                arcRadioButton.IsChecked = true;
            } else if (!graph.IsRunning && e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.U) {
                e.Handled = true;
                cursorRadioButton.IsChecked = true;
            } else if (!graph.IsRunning && e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.R) {
                e.Handled = true;
                StartGraph();
            } else if (graph.IsRunning && e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.F) {
                e.Handled = true;
                // Even while running, a graph that cannot fire ignores Ctrl+F, matching the
                // disabled fire button.
                if(graph.CanFire) FireGraph();
            } else if (graph.IsRunning && e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.A) {
                e.Handled = true;
                if(graph.CanFire) autoFireCheckBox.IsChecked = !autoFireCheckBox.IsChecked;
            } else if (graph.IsRunning && e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.R) {
                e.Handled = true;
                ResetGraph();
            } else if (graph.IsRunning && e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.M) {
                e.Handled = true;
                StopGraph();
            }
        }

        #endregion

        /// <summary>
        /// While editing, a right click returns to the cursor tool. Checking it triggers the
        /// Unchecked handlers of whichever tool button was checked, which leaves add or arc mode.
        /// </summary>
        private void graphCanvas_MouseRightButtonDown(object sender, MouseButtonEventArgs e) {
            if (!graph.IsRunning) cursorRadioButton.IsChecked = true;
        }

    }
}
