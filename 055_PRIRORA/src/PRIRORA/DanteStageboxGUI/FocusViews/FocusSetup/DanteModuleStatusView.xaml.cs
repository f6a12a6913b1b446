namespace PRIRORA.DanteStageboxGUI.FocusViews.FocusSetup
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for DanteModuleStatusView.xaml.
    /// </summary>
    public partial class DanteModuleStatusView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DanteModuleStatusView"/> class.
        /// </summary>
        public DanteModuleStatusView()
        {
            // Loads the XAML layout; this view has no code-behind logic beyond that.
            this.InitializeComponent();
        }
    }
}
