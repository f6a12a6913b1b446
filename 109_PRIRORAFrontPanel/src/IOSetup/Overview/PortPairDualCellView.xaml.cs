/*
 * UserControl laid out entirely in XAML; its constructor performs no work besides
 * InitializeComponent loading that markup.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.ViewModel.IO;

namespace PRIRORA.FrontPanel.IOSetup.Overview
{
    /// <summary>
    /// Interaction logic for PortPairDualCellView.xaml
    /// </summary>
    public partial class PortPairDualCellView : UserControl
    {
        public PortPairDualCellView()
        {
            InitializeComponent();
        }
    }
}
