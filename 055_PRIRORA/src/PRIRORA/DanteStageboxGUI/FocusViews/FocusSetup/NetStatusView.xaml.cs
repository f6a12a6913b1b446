namespace PRIRORA.DanteStageboxGUI.FocusViews.FocusSetup
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for <see cref="NetStatusView"/>.
    /// </summary>
    public partial class NetStatusView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NetStatusView"/> class.
        /// </summary>
        public NetStatusView()
        {
            // Loads the XAML layout; this view has no code-behind logic beyond that.
            this.InitializeComponent();
        }
    }
}
