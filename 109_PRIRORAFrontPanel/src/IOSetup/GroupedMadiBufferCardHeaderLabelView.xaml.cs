/*
 * Code-behind for a card header label whose content is defined entirely in XAML, loaded by the
 * constructor.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup
{
    /// <summary>
    /// Interaction logic for GroupedMadiBufferCardHeaderLabelView.xaml
    /// </summary>
    public partial class GroupedMadiBufferCardHeaderLabelView : UserControl
    {
        public GroupedMadiBufferCardHeaderLabelView()
        {
            InitializeComponent();
        }
    }
}
