/*
 * Code-behind for a meter user control that exposes three dependency properties: two Style values
 * and an int row height. A host can set or bind them to restyle the label and the bar border. The
 * constructor loads the XAML. The properties hold no logic of their own, so their effect depends
 * on how the loaded markup uses them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Automation;

namespace PRIRORA.FrontPanel.Shared.Controls
{
    /// <summary>
    /// Interaction logic for PhaseScopeSignalMeter.xaml
    /// </summary>
    public partial class PhaseScopeSignalMeter : UserControl
    {
        // ------------------------------------------------------------------
        // Dependency properties
        // ------------------------------------------------------------------

        public static readonly DependencyProperty LabelTextStyleProperty =
            DependencyProperty.Register("LabelTextStyle", typeof(Style), typeof(PhaseScopeSignalMeter),
                new PropertyMetadata(null));

        /// <summary>
        /// The default of 13 applies until a host sets or binds a value, and a XAML value must
        /// parse as a whole number. Registering with nameof keeps the name in step with the
        /// wrapper, unlike the string literals used for the two Style properties.
        /// </summary>
        public static readonly DependencyProperty LabelRowHeightProperty =
            DependencyProperty.Register(nameof(LabelRowHeight), typeof(int), typeof(PhaseScopeSignalMeter),
                new PropertyMetadata(13));

        /// <summary>
        /// A null default means no style is passed through until the host supplies one.
        /// </summary>
        public static readonly DependencyProperty MeterBarBorderStyleProperty =
            DependencyProperty.Register("MeterBarBorderStyle", typeof(Style), typeof(PhaseScopeSignalMeter),
                new PropertyMetadata(null));

        public PhaseScopeSignalMeter()
        {
            InitializeComponent();
        }

        // ------------------------------------------------------------------
        // Public API
        // ------------------------------------------------------------------

        public Style LabelTextStyle
        {
            // Bindings and styles skip these accessors and go to the property system directly.
            get => (Style)GetValue(LabelTextStyleProperty);
            set => SetValue(LabelTextStyleProperty, value);
        }

        public int LabelRowHeight
        {
            // WPF rejects values that are not int when they are set, so this unboxing cast does
            // not fail.
            get => (int)GetValue(LabelRowHeightProperty);
            set => SetValue(LabelRowHeightProperty, value);
        }

        public Style MeterBarBorderStyle
        {
            get => (Style)GetValue(MeterBarBorderStyleProperty);
            set => SetValue(MeterBarBorderStyleProperty, value);
        }
    }
}
