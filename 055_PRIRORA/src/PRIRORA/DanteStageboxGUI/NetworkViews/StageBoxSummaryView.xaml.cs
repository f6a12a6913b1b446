/*
 * A ContentControl, not a UserControl, whose code-behind only loads its XAML and adds one bindable
 * flag.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.DanteStageboxGUI.NetworkViews
{
    /// <summary>
    /// Interaction logic for StageBoxSummaryView.xaml
    /// </summary>
    public partial class StageBoxSummaryView : ContentControl
    {
        /// <summary>
        /// The value stays false until a binding, style or local value sets it. XAML sets it
        /// through the dependency property system, not through the CLR wrapper, so any logic added
        /// to the wrapper would be skipped.
        /// </summary>
        public static readonly DependencyProperty IsStageBoxChannelSelectionAllowedProperty =
            DependencyProperty.Register(
                "IsStageBoxChannelSelectionAllowed", typeof( bool ), typeof( StageBoxSummaryView ),
                new PropertyMetadata( false ) );

        public bool IsStageBoxChannelSelectionAllowed
        {
            get => ( bool )GetValue( IsStageBoxChannelSelectionAllowedProperty );
            set => SetValue( IsStageBoxChannelSelectionAllowedProperty, value );
        }

        #region Constructor(s)

        public StageBoxSummaryView()
        {
            this.InitializeComponent();
        }

        #endregion Constructor(s)

    }
}
