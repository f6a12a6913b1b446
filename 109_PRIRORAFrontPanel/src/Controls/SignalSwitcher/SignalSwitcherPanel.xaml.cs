using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Controls.SignalSwitcher
{
    /// <summary>
    /// The signal switcher screen; a plain page, as the window that places it binds none of its members.
    /// </summary>
    public partial class SignalSwitcherPanel : UserControl
    {
        public SignalSwitcherPanel()
        {
            InitializeComponent();
        }
    }
}
