/*
 * Code-behind for a WPF user control with no logic of its own; the constructor just loads the
 * companion XAML markup.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.ElementFocus
{
    /// <summary>
    /// Interaction logic for BulkIOConfigurationView.xaml
    /// </summary>
    public partial class BulkIOConfigurationView : UserControl
    {
        public BulkIOConfigurationView()
        {
            InitializeComponent();
        }
    }
}
