using System.Windows.Controls;

namespace PRIRORA.BrariTor.HelperUserControls {
    /// <summary>
    /// Interaction logic for CueEmpty.xaml
    /// </summary>
    public partial class CueEmpty : UserControl {
        /// <summary>
        /// Only loads the fixed XAML; no state is set here.
        /// </summary>
        public CueEmpty() {
            this.InitializeComponent();
        }
    }
}
