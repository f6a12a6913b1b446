using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.DanteDetails
{
    /// <summary>
    ///     Interaction logic for DeviceBannerView.xaml
    /// </summary>
    public partial class DeviceBannerView : UserControl
    {
        /// <summary>
        ///     Initialize a new instance of the DeviceBannerView class.
        /// </summary>
        public DeviceBannerView()
        {
            InitializeComponent();
        }
    }
}
