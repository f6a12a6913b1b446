/*
 * UserControl cell view defined in XAML; the constructor does nothing but load that markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Overview
{
    /// <summary>
    /// Interaction logic for PortCellView.xaml
    /// </summary>
    public partial class PortCellView : UserControl
    {
        public PortCellView()
        {
            InitializeComponent();
        }
    }
}
