/*
 * Code-behind for a XAML-defined user control; its constructor only loads the markup and adds no
 * other logic.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup
{
    /// <summary>
    /// Interaction logic for BulkIOCardHeaderLabelView.xaml
    /// </summary>
    public partial class BulkIOCardHeaderLabelView : UserControl
    {
        public BulkIOCardHeaderLabelView()
        {
            InitializeComponent();
        }
    }
}
