/*
 * Code-behind for a WPF user control that loads its markup and exposes two dependency properties,
 * a bool defaulting to false and a font size defaulting to 10, which XAML can bind or style.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.GUIFramework;
using PRIRORA.WpfCustomControls;
namespace FrontPanel.Shared
{
    /// <summary>
    /// Interaction logic for AllPassGraph.xaml
    /// </summary>
    public partial class OutlineInfoRegistryTree : UserControl
    {
        public OutlineInfoRegistryTree()
        {
            InitializeComponent();
        }

        public bool IsInfoTextHidden
        {
            // Returns the effective value, which is the registered default of false when nothing
            // sets or binds it.
            get { return (bool)GetValue(IsInfoTextHiddenProperty); }
            set { SetValue(IsInfoTextHiddenProperty, value); }
        }
        /// <summary>
        /// The registered name must match the property name so that XAML and bindings resolve to
        /// it.
        /// </summary>
        public static readonly DependencyProperty IsInfoTextHiddenProperty =
            DependencyProperty.Register("IsInfoTextHidden", typeof(bool), typeof(OutlineInfoRegistryTree), new PropertyMetadata(false));



        public double FreqLabelFontSize
        {
            get { return (double)GetValue(FreqLabelFontSizeProperty); }
            set { SetValue(FreqLabelFontSizeProperty, value); }
        }
        /// <summary>
        /// The default is written as 10.0 because a dependency property's default must match its
        /// double type, and an int would be rejected at registration.
        /// </summary>
        public static readonly DependencyProperty FreqLabelFontSizeProperty =
            DependencyProperty.Register("FreqLabelFontSize", typeof(double), typeof(OutlineInfoRegistryTree), new PropertyMetadata(10.0));
    }
}
