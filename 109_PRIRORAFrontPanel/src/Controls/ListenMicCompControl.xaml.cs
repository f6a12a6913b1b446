using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Controls
{
    /// <summary>
    /// Interaction logic for ListenMicCompControl.xaml
    /// </summary>
    public partial class ListenMicCompControl : UserControl
    {
        /// <summary>
        /// The constructor only loads the XAML; this control has no code-behind logic.
        /// </summary>
        public ListenMicCompControl()
        {
            InitializeComponent();
        }
    }
}
