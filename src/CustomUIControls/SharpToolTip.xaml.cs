/*
 * A user control that shows a header, body text and shortcut text, each held in a dependency
 * property so that callers can bind to them. The constructor binds the header and shortcut labels'
 * Content and the text block's Text to those properties on this same instance. Setting Header,
 * Text or ShortcutText, directly or through a binding, therefore updates what is displayed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PetriNetSharp.CustomUIControls
{
    /// <summary>
    /// Interaction logic for SharpToolTip.xaml
    /// </summary>
    public partial class SharpToolTip : UserControl
    {
        /// <summary>
        /// Header and Text default to the empty string; ShortcutText has no default metadata, so it
        /// starts as null and its label starts empty.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(String), typeof(SharpToolTip), new PropertyMetadata(""));
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("TextProperty", typeof(String), typeof(SharpToolTip), new PropertyMetadata(""));
        public static readonly DependencyProperty ShortcutTextProperty = DependencyProperty.Register("ShortcutText", typeof(String), typeof(SharpToolTip));

        public SharpToolTip()
        {
            // InitializeComponent must run first, because it creates headerLabel, textTextBlock
            // and shortcutLabel, which the bindings below attach to.
            InitializeComponent();
            
            // The source is this control and the path names the dependency property itself, so the
            // label mirrors Header; with TwoWay and PropertyChanged, a write to the label's
            // Content flows straight back into Header.
            Binding headerBinding = new Binding();
            headerBinding.Source = this;
            headerBinding.Path = new PropertyPath(HeaderProperty);
            headerBinding.Mode = BindingMode.TwoWay;
            headerBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            headerLabel.SetBinding(ContentProperty, headerBinding);

            Binding textBinding = new Binding();
            textBinding.Source = this;
            textBinding.Path = new PropertyPath(TextProperty);
            textBinding.Mode = BindingMode.TwoWay;
            textBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            textTextBlock.SetBinding(TextBlock.TextProperty, textBinding);

            Binding shortcutBinding = new Binding();
            shortcutBinding.Source = this;
            shortcutBinding.Path = new PropertyPath(ShortcutTextProperty);
            shortcutBinding.Mode = BindingMode.TwoWay;
            shortcutBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            shortcutLabel.SetBinding(ContentProperty, shortcutBinding);
        }

        /// <summary>
        /// A WPF binding on HeaderProperty goes around this wrapper, so it should do nothing beyond
        /// GetValue and SetValue.
        /// </summary>
        public String Header
        {
            get
            {
                return (String)GetValue(HeaderProperty);
            }
            set
            {
                SetValue(HeaderProperty, value);
            }
        }

        public String Text
        {
            get
            {
                return (String)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        public String ShortcutText
        {
            get
            {
                return (String)GetValue(ShortcutTextProperty);
            }
            set
            {
                SetValue(ShortcutTextProperty, value);
            }
        }
    }
}
