/*
 * Code-behind for a WPF Image subclass whose constructor only loads its image definition from the
 * companion XAML.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Icons
{
    /// <summary>
    /// Interaction logic for SingleBlacklightPortIconView.xaml
    /// </summary>
    public partial class SingleBlacklightPortIconView: Image
    {
        public SingleBlacklightPortIconView()
        {
            InitializeComponent();
        }
    }
}
