/*
 * A user control exposing one bindable bool, MeterIn, for its XAML to read; the constructor only
 * loads the markup.
 */
using PRIRORA.GuiFramework;
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.BrariTor.Views
{
    /// <summary>
    /// Interaction logic for GateMeter.xaml
    /// </summary>
    public partial class GateMeter : UserControl
    {
        /// <summary>
        /// Defaults to false and registers no change callback, so setting it only notifies
        /// bindings.
        /// </summary>
        public static readonly DependencyProperty MeterInProperty =
            DependencyProperty.Register("MeterIn", typeof(bool), typeof(GateMeter), new UIPropertyMetadata(false));

        public bool MeterIn
        {
            get { return (bool)GetValue(MeterInProperty); }
            set { SetValue(MeterInProperty, value); }
        }

        public GateMeter()
        {
            InitializeComponent();
        }
    }
}
