using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Details.Banners
{
    /// <summary>
    ///     Interaction logic for RootBannerView.xaml
    /// </summary>
    public partial class RootBannerView : ContentControl
    {
        /// <summary>
        ///     Initialize a new instance of the RootBannerView class.
        /// </summary>
        public RootBannerView()
        {
            // Loads the paired XAML markup; content declared there is absent until this call runs.
            InitializeComponent();
        }
    }
}
