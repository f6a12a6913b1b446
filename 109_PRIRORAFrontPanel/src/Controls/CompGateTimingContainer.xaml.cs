/*
 * Code-behind for a WPF user control; its constructor only loads the control's XAML-defined
 * content through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;


namespace PRIRORA.FrontPanel.Controls
{
    /// <summary>
    /// Interaction logic for CompGateTimingContainer.xaml
    /// </summary>
    public partial class CompGateTimingContainer : UserControl
    {
        public CompGateTimingContainer()
        {
            InitializeComponent();
        }
    }
}
