/*
 * Code-behind for LayerBankButton; its constructor only loads the XAML-defined content through
 * InitializeComponent.
 */
using System.Windows.Controls;
using PRIRORA.UtilsLib;

namespace PRIRORA.ChannelView.Controls.Common
{
    /// <summary>
    /// Interaction logic for LayerBankButton.xaml
    /// </summary>
    public partial class LayerBankButton : UserControl
    {
        public LayerBankButton()
        {
            InitializeComponent();
        }
    }
}
