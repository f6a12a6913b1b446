/*
 * Code-behind for a WPF user control; its constructor only loads the XAML-defined layout, and no
 * state or logic lives here.
 */
using System.Windows.Controls;
using PRIRORA.FrontPanel.Shared.Fx.DegenerativeReverb;

namespace PRIRORA.SmallScreen.Controls.FX.Reverb
{
    /// <summary>
    /// Interaction logic for DegenerativeReverbControl.xaml
    /// </summary>
    public partial class DegenerativeReverbControl : UserControl
    {
        public DegenerativeReverbControl()
        {
            // Builds the element tree from the markup, so it must run before any named element is
            // used.
            InitializeComponent();
        }
    }
}
