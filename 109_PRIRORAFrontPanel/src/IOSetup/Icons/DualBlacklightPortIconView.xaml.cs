/*
 * Code-behind for an Image-derived icon whose look is set in its XAML; the constructor only loads
 * that markup.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Icons
{
    /// <summary>
    /// Interaction logic for DualBlacklightPortIconView.xaml
    /// </summary>
    public partial class DualBlacklightPortIconView : Image
    {
        public DualBlacklightPortIconView()
        {
            InitializeComponent();
        }
    }
}
