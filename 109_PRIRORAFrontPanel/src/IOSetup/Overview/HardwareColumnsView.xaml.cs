/*
 * ContentControl whose presentation is defined in XAML; construction only loads that markup via
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Overview
{
    /// <summary>
    /// Interaction logic for HardwareColumnsView.xaml
    /// </summary>
    public partial class HardwareColumnsView : ContentControl
    {
        public HardwareColumnsView()
        {
            InitializeComponent();
        }
    }
}
