/*
 * Declares a WPF user control with no code of its own; its constructor runs InitializeComponent to
 * load the XAML markup.
 */
using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Modulation
{
    /// <summary>
    /// Interaction logic for ChorusStereoControl.xaml
    /// </summary>
    public partial class ChorusStereoControl : UserControl
    {
        public ChorusStereoControl()
        {
            InitializeComponent();
        }
    }
}
