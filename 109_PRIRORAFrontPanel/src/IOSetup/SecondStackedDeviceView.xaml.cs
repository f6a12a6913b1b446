/*
 * Code-behind that only loads the XAML for the second view of a stacked device.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup
{
    /// <summary>
    /// Interaction logic for SecondStackedDeviceView.xaml
    /// </summary>
    public partial class SecondStackedDeviceView : UserControl
    {
        public SecondStackedDeviceView()
        {
            InitializeComponent();
        }
    }
}
