/*
 * Defines a WPF user control with no logic of its own; the constructor's InitializeComponent call
 * loads its XAML layout.
 */
using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Modulation
{
    /// <summary>
    /// Interaction logic for ChorusBandSplitPanel.xaml
    /// </summary>
    public partial class ChorusBandSplitPanel : UserControl
    {
        public ChorusBandSplitPanel()
        {
            InitializeComponent();
        }
    }
}
