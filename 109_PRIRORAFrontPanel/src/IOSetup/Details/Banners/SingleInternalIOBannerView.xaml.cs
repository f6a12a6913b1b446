using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Details.Banners
{
    /// <summary>
    ///     Interaction logic for SingleInternalIOBannerView.xaml.
    /// </summary>
    public partial class SingleInternalIOBannerView : UserControl
    {
        /// <summary>
        ///     Initialize a new instance of the SingleInternalIOBannerView class.
        /// </summary>
        public SingleInternalIOBannerView()
        {
            // Loads the paired XAML markup; named child elements are null until this call has run.
            InitializeComponent();
        }
    }
}
