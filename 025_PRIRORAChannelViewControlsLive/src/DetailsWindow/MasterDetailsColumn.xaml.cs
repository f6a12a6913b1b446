/*
 * Code-behind that only loads this column's XAML-defined content through InitializeComponent and
 * adds no behaviour of its own.
 */
using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow
{
    /// <summary>
    /// Interaction logic for MasterDetailsColumn.xaml
    /// </summary>
    public partial class MasterDetailsColumn : UserControl
    {
        public MasterDetailsColumn()
        {
            InitializeComponent();
        }
    }
}
