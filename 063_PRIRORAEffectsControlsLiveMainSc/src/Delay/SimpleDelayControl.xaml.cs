/*
 * Code-behind for a WPF user control whose content comes from its XAML markup.
 */
using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Delay
{
    /// <summary>
    /// Interaction logic for SimpleDelayControl.xaml
    /// </summary>
    public partial class SimpleDelayControl : UserControl
    {
        public SimpleDelayControl()
        {
            // Builds the content from the markup; without this call the control stays empty.
            InitializeComponent();
        }
    }
}
