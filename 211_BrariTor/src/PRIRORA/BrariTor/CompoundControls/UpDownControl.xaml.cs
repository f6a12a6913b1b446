/*
 * Code-behind for a WPF user control whose content is defined entirely in its XAML markup.
 */
namespace PRIRORA.BrariTor.CompoundControls {
    using System.Windows;
    using System.Windows.Controls;
    
    
    /// <summary>
    /// UpDownControl
    /// </summary>
    public partial class UpDownControl : System.Windows.Controls.UserControl {
        public UpDownControl() {
            // Loads the XAML content, so named child elements exist only after this call returns.
            InitializeComponent();
        }
    }
}
