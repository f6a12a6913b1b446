using System.Windows.Controls;

namespace PRIRORA.SmallScreen.Controls
{
    /// <summary>
    /// Interaction logic for ClassicPhaserControl.xaml
    /// </summary>
    public partial class ClassicPhaserControl : UserControl
    {
        /// <summary>
        /// InitializeComponent builds six bar and label pairs; only Param1Bar is a
        /// DualColorProgressBar.
        /// </summary>
        public ClassicPhaserControl()
        {
            InitializeComponent();
        }
    }
}
