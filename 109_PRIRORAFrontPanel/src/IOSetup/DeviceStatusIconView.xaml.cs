using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup
{
    /// <summary>
    /// Interaction logic for DeviceStatusIconView.xaml
    /// </summary>
    public partial class DeviceStatusIconView : DeviceView
    {
        /// <summary>
        /// Only loads the XAML; DeviceNumber and DeviceElement come from DeviceView.
        /// </summary>
        public DeviceStatusIconView()
        {
            InitializeComponent();
        }
    }
}
