/*
 * Code-behind for a WPF user control whose only job is loading its XAML-defined layout.
 */
using System.Windows.Controls;
using PRIRORA.FrontPanel.Shared.Fx.LeVerb;

namespace PRIRORA.SmallScreen.Controls.FX.Reverb
{
    /// <summary>
    /// Interaction logic for LeVerbControl.xaml
    /// </summary>
    public partial class LeVerbControl : UserControl
    {
        public LeVerbControl()
        {
            // Builds the element tree from the markup before the control is used.
            InitializeComponent();
        }
    }
}
