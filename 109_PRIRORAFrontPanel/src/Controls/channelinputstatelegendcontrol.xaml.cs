/*
 * Code-behind for a legend control that loads its XAML and registers two bindable properties: a
 * custom legend string that defaults to empty, and an override flag that defaults to false.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Controls
{
    /// <summary>
    /// Interaction logic for ChannelInputStateLegendControl.xaml
    /// </summary>
    public partial class ChannelInputStateLegendControl : UserControl
    {
        public ChannelInputStateLegendControl()
        {
            InitializeComponent();
        }

        // Legend is not supposed to be custom, but we need to be able to overrule it.
        public static readonly DependencyProperty CustomLegendProperty =
            DependencyProperty.Register("CustomLegend", typeof(string), typeof(ChannelInputStateLegendControl),
                new UIPropertyMetadata(string.Empty));

        /// <summary>
        /// The CLR wrappers below only forward to GetValue and SetValue, so values that bindings or
        /// styles set on these properties do not pass through the wrappers.
        /// </summary>
        public static readonly DependencyProperty OverrideLegendProperty =
            DependencyProperty.Register("OverrideLegend", typeof(bool), typeof(ChannelInputStateLegendControl),
                new UIPropertyMetadata(false));

        public string CustomLegend
        {
            get => (string)GetValue(CustomLegendProperty);
	        set => SetValue(CustomLegendProperty, value);
        }

        public bool OverrideLegend
        {
            get => (bool)GetValue(OverrideLegendProperty);
	        set => SetValue(OverrideLegendProperty, value);
        }
    }
}
