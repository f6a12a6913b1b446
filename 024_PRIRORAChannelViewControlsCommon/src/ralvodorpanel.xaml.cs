using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Common
{
    /// <summary>
    /// Interaction logic for RalvodorPanel.xaml
    /// </summary>
    public partial class RalvodorPanel : UserControl
    {
        /// <summary>
        /// Panel whose layout comes entirely from its XAML.
        /// </summary>
        public RalvodorPanel()
        {
            InitializeComponent();
        }
    }
}
