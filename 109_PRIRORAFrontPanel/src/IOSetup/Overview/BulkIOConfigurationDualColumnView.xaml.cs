/*
 * UserControl for a dual-column layout defined wholly in XAML; construction does nothing beyond
 * InitializeComponent loading the markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Overview
{
    /// <summary>
    /// Interaction logic for BulkIOConfigurationDualColumnView.xaml
    /// </summary>
    public partial class BulkIOConfigurationDualColumnView : UserControl
    {
        public BulkIOConfigurationDualColumnView()
        {
            InitializeComponent();
        }
    }
}
