/*
 * Keeps a static reference to the most recently constructed instance so that other code can reach
 * it through GetInstance. It also exposes a bindable flag that defaults to false.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.TempestUtils;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.DanteStageboxGUI.NetworkViews
{
    /// <summary>
    /// Interaction logic for StageBoxesOverView.xaml
    /// </summary>
    public partial class StageBoxesOverView : UserControl
    {
        private static StageBoxesOverView s_instance;
        public static readonly DependencyProperty IsStageBoxSummaryChannelSelectionAllowedProperty =
            DependencyProperty.Register(
                "IsStageBoxSummaryChannelSelectionAllowed", typeof( bool ), typeof( StageBoxesOverView ), new PropertyMetadata( false ) );

        public bool IsStageBoxSummaryChannelSelectionAllowed
        {
            get => ( bool )GetValue( IsStageBoxSummaryChannelSelectionAllowedProperty );
            set => SetValue( IsStageBoxSummaryChannelSelectionAllowedProperty, value );
        }

        #region Constructor(s)

        public StageBoxesOverView()
        {
            InitializeComponent();

            // Each construction overwrites the reference, so when several instances exist only the
            // newest one is returned.
            s_instance = this;
        }

        #endregion Constructor(s)

        internal static object GetInstance()
        {
            // Returns null before any instance has been constructed, and because the result is
            // typed as object, callers must cast it.
            return s_instance;
        }
    }
}
