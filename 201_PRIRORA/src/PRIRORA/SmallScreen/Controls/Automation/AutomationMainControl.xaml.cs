/*
 * Only loads its content from XAML; the code-behind adds nothing beyond InitializeComponent.
 */
using System.Windows.Controls;

namespace PRIRORA.SmallScreen.Controls.Automation
{
    public partial class AutomationMainControl : UserControl
    {
        //============================================================
        public AutomationMainControl()
        {
            this.InitializeComponent();
        }
    }
}
