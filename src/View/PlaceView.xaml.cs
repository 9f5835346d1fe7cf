/*
 * A user control that shows a place's name and token count in two text boxes and exposes them,
 * with a max token count and two enable flags, as dependency properties a host can bind to. The
 * constructor binds each text box to these properties with the control itself as the source, so
 * the host binds to the control's properties rather than to the boxes. The name and token texts
 * flow both ways, while the enable flags only switch the boxes on or off. PlaceHeight and
 * PlaceWidth read the place size from application resources.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PetriNetSharp.View
{
    /// <summary>
    /// Interaction logic for PlaceView.xaml
    /// </summary>
    public partial class PlaceView : UserControl
    {
        public PlaceView()
        {
            // Must run before the bindings: it creates nameTextBox and tokenTextBox from the XAML,
            // and before it those fields are null, so SetBinding would throw.
            InitializeComponent();

            Binding nameTextBoxBinding = new Binding();
            nameTextBoxBinding.Source = this;
            nameTextBoxBinding.Path = new PropertyPath(PlaceNameProperty);
            nameTextBoxBinding.Mode = BindingMode.TwoWay;
            // TextBox.Text otherwise updates its source only on losing focus; with this trigger
            // each keystroke reaches PlaceName at once.
            nameTextBoxBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            nameTextBox.SetBinding(TextBox.TextProperty, nameTextBoxBinding);

            Binding nameTextBoxIsEnabledBinding = new Binding();
            nameTextBoxIsEnabledBinding.Source = this;
            nameTextBoxIsEnabledBinding.Path = new PropertyPath(PlaceNameIsEnabledProperty);
            nameTextBox.SetBinding(UserControl.IsEnabledProperty, nameTextBoxIsEnabledBinding);

            Binding tokenTextBoxBinding = new Binding();
            tokenTextBoxBinding.Source = this;
            tokenTextBoxBinding.Path = new PropertyPath(TokenProperty);
            tokenTextBoxBinding.Mode = BindingMode.TwoWay;
            tokenTextBoxBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            // Token is an int, so the binding converts the text; text that does not parse fails
            // conversion and Token keeps its last value.
            tokenTextBox.SetBinding(TextBox.TextProperty, tokenTextBoxBinding);

            Binding tokenTextBoxIsEnabledBinding = new Binding();
            tokenTextBoxIsEnabledBinding.Source = this;
            tokenTextBoxIsEnabledBinding.Path = new PropertyPath(TokenIsEnabledProperty);
            tokenTextBox.SetBinding(UserControl.IsEnabledProperty, tokenTextBoxIsEnabledBinding);
        }

        /// <summary>
        /// Defaults of empty name and zero tokens hold until a host sets or binds them.
        /// </summary>
        public static readonly DependencyProperty PlaceNameProperty = DependencyProperty.Register("PlaceName", typeof(String), typeof(PlaceView), new PropertyMetadata(""));

        public static readonly DependencyProperty TokenProperty = DependencyProperty.Register("Token", typeof(int), typeof(PlaceView), new PropertyMetadata(0));

        public static readonly DependencyProperty MaxTokenProperty = DependencyProperty.Register("MaxToken", typeof(int), typeof(PlaceView), new PropertyMetadata(0));

        /// <summary>
        /// Both enable flags default to true, so the boxes are editable unless a host turns them
        /// off.
        /// </summary>
        public static readonly DependencyProperty PlaceNameIsEnabledProperty = DependencyProperty.Register("PlaceNameIsEnabled", typeof(Boolean), typeof(PlaceView), new PropertyMetadata(true));

        public static readonly DependencyProperty TokenIsEnabledProperty = DependencyProperty.Register("TokenIsEnabled", typeof(Boolean), typeof(PlaceView), new PropertyMetadata(true));

        /// <summary>
        /// Each read builds a throwaway element just to look up the application resource, as
        /// TransitionView does.
        /// </summary>
        public static double PlaceHeight { get { FrameworkElement element = new FrameworkElement(); return (double)element.FindResource("PlaceHeight"); } }
        /// <summary>
        /// FindResource throws if the key is not found, and the cast throws if the resource is not
        /// a double.
        /// </summary>
        public static double PlaceWidth { get { FrameworkElement element = new FrameworkElement(); return (double)element.FindResource("PlaceWidth"); } }
    }
}
