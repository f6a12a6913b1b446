/*
 * Code-behind for a WPF user control; it only loads its XAML-defined layout and holds no state.
 */
using System.Windows.Controls;
using PRIRORA.FrontPanel.Shared.Fx.GatedReverb;

namespace PRIRORA.SmallScreen.Controls.FX.Reverb
{
    /// <summary>
    /// Interaction logic for GatedReverbControl.xaml
    /// </summary>
    public partial class GatedReverbControl : UserControl
    {
        public GatedReverbControl()
        {
            // Loads the markup so that named elements exist once construction finishes.
            InitializeComponent();
        }
    }
}
