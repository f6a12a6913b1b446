/*
 * Code-behind for a phase-scope panel user control; its constructor only loads the XAML layout, so
 * appearance and bindings live in markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Tools.PhaseScope
{
    /// <summary>
    /// Interaction logic for JellyfishPhaseScopePanel.xaml
    /// </summary>
    public partial class JellyfishPhaseScopePanel : UserControl
    {
        public JellyfishPhaseScopePanel()
        {
            InitializeComponent();
        }
    }
}
