using System.Windows.Controls;

namespace PRIRORA.ScreenQuery.Controls.Live
{
    /// <summary>
    /// The screen query panel; a plain page, as the window that places it binds none of its members.
    /// </summary>
    public partial class ScreenQueryPanel : UserControl
    {
        public ScreenQueryPanel()
        {
            InitializeComponent();
        }
    }
}
