using System.Windows.Controls;

namespace PRIRORA.SmallScreen.Controls
{
    /// <summary>
    /// Interaction logic for BSFlangerControl.xaml
    /// </summary>
    public partial class BSFlangerControl : UserControl
    {
        /// <summary>
        /// InitializeComponent creates four bar and label pairs; Param1Bar is a
        /// DualColorProgressBar.
        /// </summary>
        public BSFlangerControl()
        {
            InitializeComponent();
        }
    }
}
