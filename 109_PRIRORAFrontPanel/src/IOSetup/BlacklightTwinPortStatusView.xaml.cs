/*
 * Code-behind for a XAML-defined content control; its constructor only loads the markup and adds
 * no other logic.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup
{
    /// <summary>
    /// Interaction logic for BlacklightTwinPortStatusView.xaml
    /// </summary>
    public partial class BlacklightTwinPortStatusView : ContentControl
    {
        public BlacklightTwinPortStatusView()
        {
            InitializeComponent();
        }
    }
}
