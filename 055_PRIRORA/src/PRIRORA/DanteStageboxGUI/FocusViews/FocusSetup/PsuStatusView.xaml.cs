namespace PRIRORA.DanteStageboxGUI.FocusViews.FocusSetup
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for <see cref="PsuStatusView"/>.
    /// </summary>
    public partial class PsuStatusView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PsuStatusView"/> class.
        /// </summary>
        public PsuStatusView()
        {
            // Loads the XAML layout; this view has no code-behind logic beyond that.
            this.InitializeComponent();
        }
    }
}
