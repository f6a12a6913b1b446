/*
 * Code-behind whose sole job is building the XAML-defined layout through InitializeComponent.
 */
using System.Windows.Controls;

namespace PRIRORA.SmallScreen.Controls.UserButtons
{
    public partial class UserButtonsViewControl : UserControl
    {
        public UserButtonsViewControl()
        {
            InitializeComponent();
        }
    }
}
