/*
 * Code-behind for a card header label; the constructor just loads the layout defined in XAML.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup
{
    /// <summary>
    /// Interaction logic for MadiOnBlacklightCardHeaderLabelView.xaml
    /// </summary>
    public partial class MadiOnBlacklightCardHeaderLabelView : UserControl
    {
        public MadiOnBlacklightCardHeaderLabelView()
        {
            InitializeComponent();
        }
    }
}
