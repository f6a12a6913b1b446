/*
 * Declares a WPF user control whose constructor only runs InitializeComponent, so its content and
 * any event wiring come from XAML.
 */
using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Other
{
    /// <summary>
    /// Interaction logic for PitchShifterPanel.xaml
    /// </summary>
    public partial class PitchShifterPanel : UserControl
    {
        public PitchShifterPanel()
        {
            InitializeComponent();
        }
    }
}
