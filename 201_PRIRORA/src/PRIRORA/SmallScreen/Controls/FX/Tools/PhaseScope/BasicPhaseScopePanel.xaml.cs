/*
 * Code-behind for a WPF panel; the constructor only loads its XAML-defined layout, with no state
 * here.
 */
using System.Windows.Controls;

namespace PRIRORA.SmallScreen.Controls.FX.Tools.PhaseScope
{
    /// <summary>
    /// Interaction logic for BasicPhaseScopePanel.xaml
    /// </summary>
    public partial class BasicPhaseScopePanel : UserControl
    {
        public BasicPhaseScopePanel()
        {
            // Loads the markup so the panel's elements exist after construction.
            InitializeComponent();
        }
    }
}
