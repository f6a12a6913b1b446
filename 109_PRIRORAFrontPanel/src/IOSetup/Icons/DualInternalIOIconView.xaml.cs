/*
 * Code-behind for a UserControl icon defined entirely in XAML; its constructor only calls
 * InitializeComponent to build it.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Icons
{
    /// <summary>
    /// Interaction logic for DualInternalIOIconView.xaml
    /// </summary>
    public partial class DualInternalIOIconView : UserControl
    {
        public DualInternalIOIconView()
        {
            InitializeComponent();
        }
    }
}
