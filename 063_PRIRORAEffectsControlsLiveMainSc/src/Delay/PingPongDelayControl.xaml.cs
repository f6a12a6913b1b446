/*
 * Code-behind for a WPF user control whose visible content comes from its XAML markup.
 */
using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Delay
{
    /// <summary>
    /// Interaction logic for PingPongDelayControl.xaml
    /// </summary>
    public partial class PingPongDelayControl : UserControl
    {
        public PingPongDelayControl()
        {
            // Builds the content from the markup; without this call the control stays empty.
            InitializeComponent();
        }
    }
}
