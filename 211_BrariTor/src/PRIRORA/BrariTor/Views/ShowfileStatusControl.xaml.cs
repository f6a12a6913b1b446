using System.Windows.Controls;

namespace PRIRORA.BrariTor.Views
{
    /// <summary>
    /// The show file status area of the front panel's header; a plain page, as the window that places it binds none of its members.
    /// </summary>
    public partial class ShowfileStatusControl : UserControl
    {
        public ShowfileStatusControl()
        {
            InitializeComponent();
        }
    }
}
