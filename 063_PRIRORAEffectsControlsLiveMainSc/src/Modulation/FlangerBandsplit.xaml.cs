/*
 * Declares a WPF user control whose constructor only calls InitializeComponent, so the layout,
 * bindings and handlers all live in XAML.
 */
using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Modulation
{
    /// <summary>
    /// Interaction logic for FlangerBandsplitControl.xaml
    /// </summary>
    public partial class FlangerBandsplitControl : UserControl
    {
        public FlangerBandsplitControl()
        {
            InitializeComponent();
        }
    }
}
