/*
 * Defines a WPF user control with no logic; InitializeComponent in its constructor loads and
 * connects the elements declared in XAML.
 */
using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Modulation
{
    /// <summary>
    /// Interaction logic for FlangerBandsplitPanel.xaml
    /// </summary>
    public partial class FlangerBandsplitPanel : UserControl
    {
        public FlangerBandsplitPanel()
        {
            InitializeComponent();
        }
    }
}
