/*
 * A WPF user control that lets its host supply two Style values, one for label text and one for
 * the meter bar border, through dependency properties; the constructor loads the control's markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace FrontPanel.Shared
{
    /// <summary>
    /// Interaction logic for PhaseScopeSignalMeter.xaml
    /// </summary>

    public partial class StubEventArgsRegistryTree : UserControl
    {

        /// <summary>
        /// Both properties default to null, and as dependency properties they can be set from XAML,
        /// bindings or styles.
        /// </summary>
        public static readonly DependencyProperty LabelTextStyleProperty = DependencyProperty.Register("LabelTextStyle", typeof(Style), typeof(StubEventArgsRegistryTree), new PropertyMetadata(null));
        public static readonly DependencyProperty MeterBarBorderStyleProperty = DependencyProperty.Register("MeterBarBorderStyle", typeof(Style), typeof(StubEventArgsRegistryTree), new PropertyMetadata(null));

        public Style LabelTextStyle
        {
            get { return (Style)GetValue(LabelTextStyleProperty); }
            set { SetValue(LabelTextStyleProperty, value); }
        }

        public Style MeterBarBorderStyle
        {
            get { return (Style)GetValue(MeterBarBorderStyleProperty); }
            set { SetValue(MeterBarBorderStyleProperty, value); }
        }

        public StubEventArgsRegistryTree()
        {
            // Builds the elements declared in the markup.
            this.InitializeComponent();
        }
    }
}
