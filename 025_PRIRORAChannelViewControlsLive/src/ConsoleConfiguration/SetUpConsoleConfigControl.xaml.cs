using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.ConsoleConfiguration
{
    /// <summary>
    /// The console configuration screen; a plain page, as the window that places it binds none of its members.
    /// </summary>
    public partial class SetUpConsoleConfigControl : UserControl
    {
        public SetUpConsoleConfigControl()
        {
            InitializeComponent();
        }
    }
}
