using System.Windows.Controls;

namespace PRIRORA.SmallScreen.Controls
{
    /// <summary>
    /// Interaction logic for GuitarChorusControl.xaml
    /// </summary>
    public partial class GuitarChorusControl : UserControl
    {
        /// <summary>
        /// InitializeComponent builds seven bar and label pairs, all using single-color
        /// ColorProgressBar.
        /// </summary>
        public GuitarChorusControl()
        {
            InitializeComponent();
        }
    }
}
