/*
 * Declares a WPF user control with no members beyond a constructor that loads its XAML layout
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Modulation
{
    /// <summary>
    /// Interaction logic for FlangerClassicPanel.xaml
    /// </summary>
    public partial class FlangerClassicPanel : UserControl
    {
        public FlangerClassicPanel()
        {
            InitializeComponent();
        }
    }
}
