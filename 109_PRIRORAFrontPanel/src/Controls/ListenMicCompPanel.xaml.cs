using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Controls
{
    /// <summary>
    /// Interaction logic for ListenMicCompPanel.xaml
    /// </summary>
    public partial class ListenMicCompPanel : UserControl
    {
        /// <summary>
        /// The constructor only loads the XAML; this panel has no code-behind logic.
        /// </summary>
        public ListenMicCompPanel()
        {
            InitializeComponent();
        }
    }
}
