using System.Windows.Controls;

namespace PRIRORA.SmallScreen.Controls
{
    /// <summary>
    /// Interaction logic for BSChorusControl.xaml
    /// </summary>
    public partial class BSChorusControl : UserControl
    {
        /// <summary>
        /// InitializeComponent creates the eight Param bar and label pairs, so they stay null
        /// before it runs.
        /// </summary>
        public BSChorusControl()
        {
            InitializeComponent();
        }
    }
}
