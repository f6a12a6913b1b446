using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Controls
{
    /// <summary>
    /// The automation screen, which the main window can move to the external window; a plain page, as the window that places it binds none of its members.
    /// </summary>
    public partial class AutomationPanel : UserControl
    {
        public AutomationPanel()
        {
            InitializeComponent();
        }
    }
}
