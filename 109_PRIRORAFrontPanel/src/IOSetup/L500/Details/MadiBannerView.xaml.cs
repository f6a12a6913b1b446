using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.L500.Details
{
    /// <summary>
    /// Interaction logic for MadiBannerView.xaml
    /// </summary>
    public partial class MadiBannerView : Image
    {
        public MadiBannerView ()
        {
            // Loads the markup, whose root element must be an Image to match this base class.
            InitializeComponent ();
        }
    }
}
