/*
 * Code-behind for a WPF user control that only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace PRIRORA.SmallScreen.Controls
{
    /// <summary>
    /// Interaction logic for PanningFlangerControl.xaml
    /// </summary>
    public partial class PanningFlangerControl : UserControl
    {
        public PanningFlangerControl()
        {
            // Builds the XAML visual tree before the control is used.
            InitializeComponent();
        }
    }
}
