/*
 * WPF user control whose constructor only calls InitializeComponent, so the table it shows comes
 * from its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow
{
    /// <summary>
    /// Interaction logic for AuxDetailsTable.xaml
    /// </summary>
    public partial class AuxDetailsTable : UserControl
    {
       
        public AuxDetailsTable()
        {
            InitializeComponent();
            
        }
    }
}
