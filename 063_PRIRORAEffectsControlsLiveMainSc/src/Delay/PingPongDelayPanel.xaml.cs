/*
 * Code-behind for a WPF user control whose layout is defined in its XAML markup.
 */
using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Delay
{
    /// <summary>
    /// Interaction logic for PingPongDelayPanel.xaml
    /// </summary>
    public partial class PingPongDelayPanel : UserControl
    {
        public PingPongDelayPanel()
        {
            // Loads the markup, so named elements are null before this call returns.
            InitializeComponent();
        }
    }
}
