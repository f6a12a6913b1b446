/*
 * Code-behind for a WPF user control; its constructor only loads the XAML-defined layout, with no
 * state here.
 */
using System.Windows.Controls;
using PRIRORA.FrontPanel.Shared.Fx.TfAnalyser;

namespace PRIRORA.SmallScreen.Controls.FX.Tools
{
    /// <summary>
    /// Interaction logic for TfAnalyserControl.xaml
    /// </summary>
    public partial class TfAnalyserControl : UserControl
    {
        public TfAnalyserControl()
        {
            // Loads the markup so that named elements exist once construction finishes.
            InitializeComponent();
        }
    }
}
