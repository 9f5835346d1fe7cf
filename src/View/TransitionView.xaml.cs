/*
 * Code-behind for a control that draws a transition as a rectangle with an editable name box. The
 * constructor binds the box's text, enabled state and foreground to three dependency properties on
 * the control itself, so owners set those properties instead of touching the box. Clicking the
 * rectangle or focusing the box makes this control the focused element of its parent, and focus
 * changes swap the rectangle's border thickness between two resources. Static TransitionWidth and
 * TransitionHeight expose size resources to other code, such as the point-to-location converter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace PetriNetSharp.View
{
    /// <summary>
    /// Interaction logic for TransitionView.xaml
    /// </summary>
    public partial class TransitionView : UserControl
    {
        public TransitionView()
        {
           

            // Must run first: it creates nameTextBox and rectangle, which the bindings below and
            // the handlers use.
            InitializeComponent();

            //setup the bindings for the name textbox
            Binding nameTextBoxBinding = new Binding();
            nameTextBoxBinding.Source = this;
            nameTextBoxBinding.Path = new PropertyPath(TransitionNameProperty);
            nameTextBoxBinding.Mode = BindingMode.TwoWay;
            // PropertyChanged pushes each keystroke to TransitionName instead of waiting for the
            // box to lose focus.
            nameTextBoxBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            nameTextBox.SetBinding(TextBox.TextProperty, nameTextBoxBinding);

            //now setup two way bindings for the IsEnabledProperty of name text box
            Binding nameTextBoxIsEnabledBinding = new Binding();
            nameTextBoxIsEnabledBinding.Source = this;
            nameTextBoxIsEnabledBinding.Path = new PropertyPath(TransitionNameIsEnabledProperty);
            nameTextBoxIsEnabledBinding.Mode = BindingMode.TwoWay;
            nameTextBox.SetBinding(UserControl.IsEnabledProperty, nameTextBoxIsEnabledBinding);

            Binding nameTextBoxForegroundBinding = new Binding();
            nameTextBoxForegroundBinding.Source = this;
            nameTextBoxForegroundBinding.Path = new PropertyPath(TransitionNameForegroundProperty);
            nameTextBoxForegroundBinding.Mode = BindingMode.TwoWay;
            nameTextBox.SetBinding(UserControl.ForegroundProperty, nameTextBoxForegroundBinding);     
        }

        public static readonly DependencyProperty TransitionNameProperty = DependencyProperty.Register("TransitionName", typeof(String), typeof(TransitionView), new PropertyMetadata(""));
        public String TransitionName { get { return (String)GetValue(TransitionNameProperty); } set { SetValue(TransitionNameProperty, value); } }


        public static readonly DependencyProperty TransitionNameIsEnabledProperty = DependencyProperty.Register("TransitionNameIsEnabled", typeof(Boolean), typeof(TransitionView), new PropertyMetadata(true));
        public Boolean TransitionNameIsEnabled { get { return (Boolean)GetValue(TransitionNameIsEnabledProperty); } set { SetValue(TransitionNameIsEnabledProperty, value); } }


        /// <summary>
        /// This default is a single white brush shared by every instance that has not set its own.
        /// </summary>
        public static readonly DependencyProperty TransitionNameForegroundProperty = DependencyProperty.Register("TransitionNameForeground", typeof(Brush), typeof(TransitionView), new PropertyMetadata(new SolidColorBrush(Colors.White)));
        public Brush TransitionNameForeground { get { return (Brush)GetValue(TransitionNameForegroundProperty); } set { SetValue(TransitionNameForegroundProperty, value); } }
        

        private void rectangle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Records this control, not the rectangle, as the focused element on its parent.
            FocusManager.SetFocusedElement(this.Parent, this);            
        }

        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            // A resource reference, unlike a fixed value, follows later changes to the
            // SelectedBorderThickness resource.
            rectangle.SetResourceReference(Rectangle.StrokeThicknessProperty, "SelectedBorderThickness");
        }

        private void UserControl_LostFocus(object sender, RoutedEventArgs e)
        {
            rectangle.SetResourceReference(Rectangle.StrokeThicknessProperty, "DeselectedBorderThickness");
        }

        private void nameTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            FocusManager.SetFocusedElement(this.Parent, this);
        }

        /// <summary>
        /// Each read builds a throwaway element with no parent, so FindResource only finds the key
        /// in application or theme resources and throws if it is absent; the resource must hold a
        /// double or the cast fails.
        /// </summary>
        public static double TransitionHeight { get { FrameworkElement element = new FrameworkElement(); return (double)element.FindResource("TransitionHeight"); } }
        public static double TransitionWidth { get { FrameworkElement element = new FrameworkElement(); return (double)element.FindResource("TransitionWidth"); } }

    }
}
