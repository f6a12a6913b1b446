/*
 * Code-behind that only builds the XAML-defined layout through InitializeComponent.
 */
using System.Windows.Controls;

namespace PRIRORA.SmallScreen.Controls.FX.Tools
{
    public partial class AutoBpmControl : UserControl
    {
        public AutoBpmControl()
        {
            InitializeComponent();
        }
    }
}
