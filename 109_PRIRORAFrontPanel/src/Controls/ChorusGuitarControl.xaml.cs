/*
 * Code-behind that only calls InitializeComponent to build the control from its XAML, with no
 * further behaviour.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Controls
{
    /// <summary>
    /// Interaction logic for ChorusGuitarControl.xaml
    /// </summary>
    public partial class ChorusGuitarControl : UserControl
    {
        public ChorusGuitarControl()
        {
            InitializeComponent();
        }
    }
}
