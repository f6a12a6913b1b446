/*
 * Code-behind that only loads the XAML for the first view of a stacked device.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup
{
    /// <summary>
    /// Interaction logic for FirstStackedDeviceView.xaml
    /// </summary>
    public partial class FirstStackedDeviceView : UserControl
    {
        public FirstStackedDeviceView()
        {
            InitializeComponent();
        }
    }
}
