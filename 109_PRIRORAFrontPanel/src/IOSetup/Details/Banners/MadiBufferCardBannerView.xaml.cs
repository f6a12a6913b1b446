using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Details.Banners
{
    /// <summary>
    ///     Interaction logic for MadiBufferCardBannerView.xaml.
    /// </summary>
    public partial class MadiBufferCardBannerView : Image
    {
        /// <summary>
        ///     Initialize a new instance of the MadiBufferCardBannerView class.
        /// </summary>
        public MadiBufferCardBannerView()
        {
            // Loads the paired XAML markup; properties set there stay unset on this Image until
            // this call returns.
            InitializeComponent();
        }
    }
}
