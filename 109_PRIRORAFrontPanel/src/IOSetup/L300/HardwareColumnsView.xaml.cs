/*
 * Code-behind for this variant's WPF control, doing nothing here beyond loading its XAML-defined
 * layout.
 */
using GUICommon;
using NetworkTypes;
using System.Windows.Controls;
using System.Windows;

namespace PRIRORA.FrontPanel.IOSetup.L300
{
    /// <summary>
    /// Interaction logic for HardwareColumnsView.xaml
    /// </summary>
    public partial class HardwareColumnsView : UserControl
    {
        public HardwareColumnsView()
        {
            // Loads the compiled XAML and wires up its named elements.
            InitializeComponent();
        }
    }
}
