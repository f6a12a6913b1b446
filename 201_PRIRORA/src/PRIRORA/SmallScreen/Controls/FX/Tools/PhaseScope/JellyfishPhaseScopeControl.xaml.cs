/*
 * Code-behind for a WPF user control; its constructor only loads the XAML-defined layout, and no
 * state or logic lives here.
 */
using System.Windows.Controls;
using PRIRORA.FrontPanel.Shared.Fx.PhaseScope;

namespace PRIRORA.SmallScreen.Controls.FX.Tools.PhaseScope
{
    /// <summary>
    /// Interaction logic for JellyfishPhaseScopeControl.xaml
    /// </summary>
    public partial class JellyfishPhaseScopeControl : UserControl
    {
        public JellyfishPhaseScopeControl()
        {
            // Builds the element tree from the markup, so it must run before any named element is
            // used.
            InitializeComponent();
        }
    }
}
