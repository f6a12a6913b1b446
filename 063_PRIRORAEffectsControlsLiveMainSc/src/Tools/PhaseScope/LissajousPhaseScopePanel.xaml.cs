/*
 * Code-behind for another phase-scope panel user control; the constructor only calls
 * InitializeComponent, leaving all layout and bindings to its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Tools.PhaseScope
{
    /// <summary>
    /// Interaction logic for LissajousPhaseScopePanel.xaml
    /// </summary>
    public partial class LissajousPhaseScopePanel : UserControl
    {
        public LissajousPhaseScopePanel()
        {
            InitializeComponent();
        }
    }
}
