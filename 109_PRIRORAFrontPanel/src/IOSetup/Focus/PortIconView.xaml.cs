/*
 * A ContentControl whose constructor only loads its XAML markup.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Focus
{
    public partial class PortIconView : ContentControl
    {
        public PortIconView()
        {
            InitializeComponent();
        }
    }
}
