using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Controls
{
    /// <summary>
    /// Interaction logic for MouseTouchSetup.xaml
    /// </summary>
    public partial class MouseTouchSetup : UserControl
    {
        /// <summary>
        /// Hosts mouse and touch setup; the markup declares only an empty grid.
        /// </summary>
        public MouseTouchSetup()
        {
            InitializeComponent();
        }
    }
}
