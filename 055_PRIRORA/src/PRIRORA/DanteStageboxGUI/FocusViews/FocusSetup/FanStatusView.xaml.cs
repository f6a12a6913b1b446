namespace PRIRORA.DanteStageboxGUI.FocusViews.FocusSetup
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for <see cref="FanStatusView"/>.
    /// </summary>
    public partial class FanStatusView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FanStatusView"/> class.
        /// </summary>
        public FanStatusView()
        {
            // Loads the XAML layout; this view has no code-behind logic beyond that.
            this.InitializeComponent();
        }
    }
}
