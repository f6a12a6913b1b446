/*
 * Code-behind for this variant's WPF control; its constructor only loads the XAML-defined layout.
 */
using GUICommon;
using NetworkTypes;
using System.Windows.Controls;
using System.Windows;

namespace PRIRORA.FrontPanel.IOSetup.L500
{
    /// <summary>
    /// Interaction logic for HardwareColumnsView.xaml
    /// </summary>
    public partial class HardwareColumnsView : UserControl
    {
        public HardwareColumnsView()
        {
            // Parses the compiled markup and assigns the named element fields.
            InitializeComponent();
        }
    }
}
