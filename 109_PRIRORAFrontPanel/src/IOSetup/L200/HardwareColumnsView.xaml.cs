/*
 * WPF code-behind whose only work in this part is loading the control's XAML layout.
 */
using GUICommon;
using System.Windows.Controls;
using System.Windows;

namespace PRIRORA.FrontPanel.IOSetup.L200
{
    /// <summary>
    /// Interaction logic for HardwareColumnsView.xaml
    /// </summary>
    public partial class HardwareColumnsView : UserControl
    {
        public HardwareColumnsView()
        {
            // Must run first so named XAML elements exist.
            InitializeComponent();
        }
    }
}
