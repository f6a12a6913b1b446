namespace PRIRORA.FrontPanel.IOSetup.Details.Banners
{
    /// <summary>
    /// Interaction logic for DualInternalIOBannerView.xaml
    /// </summary>
    public partial class DualInternalIOBannerView
    {
        /// <summary>
        /// InitializeComponent loads the XAML; named elements stay null until it runs.
        /// </summary>
        public DualInternalIOBannerView()
        {
            InitializeComponent();
        }
    }
}
