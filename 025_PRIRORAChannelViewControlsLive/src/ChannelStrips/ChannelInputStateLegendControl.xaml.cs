/*
 * Legend control exposing two bindable dependency properties, CustomLegend (default empty string)
 * and OverrideLegend (default false). The code-behind only stores these values through CLR
 * wrappers and reads neither of them itself.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.ChannelStrips
{
    /// <summary>
    /// Interaction logic for ChannelInputStateLegendControl.xaml
    /// </summary>
    public partial class ChannelInputStateLegendControl : UserControl
    {
        public static readonly DependencyProperty CustomLegendProperty =
            DependencyProperty.Register("CustomLegend", typeof(string), typeof(ChannelInputStateLegendControl),
                                        new UIPropertyMetadata(string.Empty));

        public static readonly DependencyProperty OverrideLegendProperty =
            DependencyProperty.Register("OverrideLegend", typeof(bool), typeof(ChannelInputStateLegendControl),
                                        new UIPropertyMetadata(false));

        public ChannelInputStateLegendControl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The wrapper only forwards to GetValue and SetValue; WPF bindings and styles set the
        /// dependency property directly, so logic added to this setter would not run for them.
        /// </summary>
        public string CustomLegend
        { 
            get
            {
                return (string)GetValue(CustomLegendProperty);
            }
                set
            {
                SetValue(CustomLegendProperty, value);
            }
        }
        public bool OverrideLegend
        {
            get
            {
                return (bool)GetValue(OverrideLegendProperty);
            }
            set
            {
                SetValue(OverrideLegendProperty, value);
            }
        }
    }
}
