/*
 * A ContentControl subclass whose code-behind only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Focus
{
    public partial class PortHeaderLabelView : ContentControl
    {
        public PortHeaderLabelView()
        {
            InitializeComponent();
        }
    }
}
