/*
 * Code-behind that only loads this table's XAML-defined content through InitializeComponent and
 * adds no behaviour of its own.
 */
using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow
{
    /// <summary>
    /// Interaction logic for MasterDetailsTable.xaml
    /// </summary>
    public partial class MasterDetailsTable : UserControl
    {
        public MasterDetailsTable()
        {
            InitializeComponent();
        }
    }
}
