/*
 * Code-behind for a WPF user control that only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace PRIRORA.SmallScreen.Controls
{
    /// <summary>
    /// Interaction logic for ClassicFlangerControl.xaml
    /// </summary>
    public partial class ClassicFlangerControl : UserControl
    {
        public ClassicFlangerControl()
        {
            // Builds the XAML visual tree before the control is used.
            InitializeComponent();
        }
    }
}
