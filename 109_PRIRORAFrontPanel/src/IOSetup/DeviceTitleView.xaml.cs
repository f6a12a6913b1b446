using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup
{
    /// <summary>
    /// Interaction logic for DeviceTitleView.xaml
    /// </summary>
    public partial class DeviceTitleView : DeviceView
    {
        /// <summary>
        /// Only loads the XAML; DeviceNumber and DeviceElement come from DeviceView.
        /// </summary>
        public DeviceTitleView()
        {
            InitializeComponent();
        }
    }
}
