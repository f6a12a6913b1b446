/*
 * Code-behind for a WPF user control whose content is defined in its XAML.
 */
using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Dynamics
{
    /// <summary>
    /// Interaction logic for RackGateControl.xaml
    /// </summary>
    public partial class RackGateControl : UserControl
    {
        public RackGateControl()
        {
            // Builds the content from the XAML; without this call the control stays empty.
            InitializeComponent();
        }
    }
}
