using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Controls.LayerManager
{
    /// <summary>
    /// The layer manager screen; a plain page, as the window that places it binds none of its members.
    /// </summary>
    public partial class LayerManagerView : UserControl
    {
        public LayerManagerView()
        {
            InitializeComponent();
        }
    }
}
