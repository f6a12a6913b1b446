namespace PRIRORA.FrontPanel.IOSetup.Details.Banners
{
    /// <summary>
    /// Interaction logic for DeviceElementBannerView.xaml
    /// </summary>
    public partial class DeviceElementBannerView
    {
        /// <summary>
        /// InitializeComponent loads the XAML; named elements stay null until it runs.
        /// </summary>
        public DeviceElementBannerView()
        {
            InitializeComponent();
        }
    }
}
