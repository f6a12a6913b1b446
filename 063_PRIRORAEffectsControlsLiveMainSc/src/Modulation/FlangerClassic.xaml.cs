/*
 * Code-behind for a WPF user control that only runs InitializeComponent when built, leaving all
 * appearance and behaviour to XAML.
 */
using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Modulation
{
    /// <summary>
    /// Interaction logic for FlangerClassicControl.xaml
    /// </summary>
    public partial class FlangerClassicControl : UserControl
    {
        public FlangerClassicControl()
        {
            InitializeComponent();
        }
    }
}
