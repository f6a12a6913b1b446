/*
 * A ContentControl subclass whose only code-behind step is loading its XAML markup.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Focus
{
    public partial class PortPairHeaderLabelView : ContentControl
    {
        public PortPairHeaderLabelView()
        {
            InitializeComponent();
        }
    }
}
