/*
 * Code-behind whose sole job is building the XAML-defined layout through InitializeComponent.
 */
using System.Windows.Controls;

namespace PRIRORA.SmallScreen.Controls.KeypadButtons
{
    public partial class KeypadButtonsViewControl : UserControl
    {
        public KeypadButtonsViewControl()
        {
            InitializeComponent();
        }
    }
}
