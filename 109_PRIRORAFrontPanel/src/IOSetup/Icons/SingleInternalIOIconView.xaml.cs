/*
 * A UserControl whose code-behind only loads its XAML content in the constructor.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Icons
{
    public partial class SingleInternalIOIconView : UserControl
    {
        public SingleInternalIOIconView()
        {
            InitializeComponent();
        }
    }
}
