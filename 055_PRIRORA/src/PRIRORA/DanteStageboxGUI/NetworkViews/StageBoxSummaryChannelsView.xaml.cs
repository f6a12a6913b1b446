/*
 * Exposes a bindable IsSingleChannelSelectionAllowed flag, false by default, and stops
 * selection-change events raised by its selectors at this control.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.TempestUtils;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.DanteStageboxGUI.NetworkViews
{
    /// <summary>
    /// Interaction logic for StageBoxSummaryChannelsView.xaml
    /// </summary>
    public partial class StageBoxSummaryChannelsView : UserControl
    {
        public static readonly DependencyProperty IsSingleChannelSelectionAllowedProperty =
            DependencyProperty.Register(
                "IsSingleChannelSelectionAllowed", typeof( bool ), typeof( StageBoxSummaryChannelsView ),
                new PropertyMetadata( false ) );

        public bool IsSingleChannelSelectionAllowed
        {
            get => ( bool )GetValue( IsSingleChannelSelectionAllowedProperty );
            set => SetValue( IsSingleChannelSelectionAllowedProperty, value );
        }

        #region Constructor(s)

        public StageBoxSummaryChannelsView()
        {
            InitializeComponent();
        }

        #endregion Constructor(s)

        private void Selector_OnSelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            // Marking the event handled keeps enclosing controls' ordinary SelectionChanged
            // handlers from running for selections made inside this view, while handlers
            // registered with handledEventsToo still run.
            e.Handled = true;
        }
    }
}
