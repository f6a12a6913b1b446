/*
 * Derives from DeviceView and only loads its XAML markup on construction.
 */
namespace PRIRORA.FrontPanel.IOSetup.Focus
{
    public partial class DeviceSelectorAndIconView : DeviceView
    {
        public DeviceSelectorAndIconView()
        {
            InitializeComponent();
        }        
    }
}
