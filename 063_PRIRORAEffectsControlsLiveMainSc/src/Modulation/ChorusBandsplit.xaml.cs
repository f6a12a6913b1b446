/*
 * Code-behind for a WPF user control whose constructor only calls InitializeComponent, so all of
 * its content comes from XAML.
 */
using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Modulation
{
    /// <summary>
    /// Interaction logic for ChorusBandSplitControl.xaml
    /// </summary>
    public partial class ChorusBandSplitControl : UserControl
    {
        public ChorusBandSplitControl()
        {
            InitializeComponent();
        }
    }
}
