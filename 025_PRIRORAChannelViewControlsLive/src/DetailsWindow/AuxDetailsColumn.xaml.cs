/*
 * Code-behind that only loads this column's XAML-defined content through InitializeComponent and
 * adds no behaviour.
 */
using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow
{
    /// <summary>
    /// Interaction logic for AuxDetailsColumn.xaml
    /// </summary>
    public partial class AuxDetailsColumn : UserControl
    {
        public AuxDetailsColumn()
        {
            InitializeComponent();
        }
    }
}
