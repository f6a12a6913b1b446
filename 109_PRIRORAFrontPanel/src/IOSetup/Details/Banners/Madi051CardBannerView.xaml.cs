using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Details.Banners
{
    /// <summary>
    ///     Interaction logic for Madi051CardBannerView.xaml.
    /// </summary>
    public partial class Madi051CardBannerView : Image
    {
        /// <summary>
        ///     Initialize a new instance of the Madi051CardBannerView class.
        /// </summary>
        public Madi051CardBannerView()
        {
            // Loads the paired XAML markup; properties set there stay unset on this Image until
            // this call returns.
            InitializeComponent();
        }
    }
}
