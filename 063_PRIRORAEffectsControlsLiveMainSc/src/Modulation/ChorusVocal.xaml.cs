/*
 * Code-behind for a WPF user control that holds no state or handlers; InitializeComponent in the
 * constructor builds everything from XAML.
 */
using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Modulation
{
    /// <summary>
    /// Interaction logic for ChorusVocalControl.xaml
    /// </summary>
    public partial class ChorusVocalControl : UserControl
    {
        public ChorusVocalControl()
        {
            InitializeComponent();
        }
    }
}
