using System.Windows.Controls;

namespace PRIRORA.DanteStageboxGUI.FocusViews {
    /// <summary>
    /// Interaction logic for FocusGpioView.xaml
    /// </summary>
    public partial class FocusGpioView : UserControl {
        public FocusGpioView() {
            // Loads the markup layout; named elements such as root exist only afterwards.
            InitializeComponent();
        }
    }
}
