/*
 * Code-behind for a WPF user control with no behaviour of its own; InitializeComponent in the
 * constructor loads its XAML layout.
 */
using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Other
{
    /// <summary>
    /// Interaction logic for PitchShifterControl.xaml
    /// </summary>
    public partial class PitchShifterControl : UserControl
    {
        public PitchShifterControl()
        {
            InitializeComponent();
        }
    }
}
