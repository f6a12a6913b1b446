/*
 * Code-behind for a WPF user control whose layout is declared in its XAML.
 */
using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Delay
{
    /// <summary>
    /// Interaction logic for SimpleDelayPanel.xaml
    /// </summary>
    public partial class SimpleDelayPanel : UserControl
    {
        public SimpleDelayPanel()
        {
            // Loads the XAML, so named elements are null before this call returns.
            InitializeComponent();
        }
    }
}
