/*
 * Code-behind for a WPF user control that only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace PRIRORA.SmallScreen.Controls
{
    /// <summary>
    /// Interaction logic for EnvelopeFlangerControl.xaml
    /// </summary>
    public partial class EnvelopeFlangerControl : UserControl
    {
        public EnvelopeFlangerControl()
        {
            // Builds the XAML visual tree before the control is used.
            InitializeComponent();
        }
    }
}
