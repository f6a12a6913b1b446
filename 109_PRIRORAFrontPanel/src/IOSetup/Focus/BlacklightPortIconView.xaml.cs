/*
 * Code-behind for a UserControl whose constructor only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Focus
{
    public partial class BlacklightPortIconView : UserControl
    {
        public BlacklightPortIconView()
        {
            InitializeComponent();
        }        
    }
}
