using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.DanteDetails
{
    /// <summary>
    ///     Interaction logic for DeviceIconView.xaml
    /// </summary>
    public partial class DeviceIconView : UserControl
    {
        /// <summary>
        ///     Initialize a new instance of the DeviceIconView class.
        /// </summary>
        public DeviceIconView()
        {
            // Loads the paired XAML markup; named child elements are null until this call has run.
            InitializeComponent();
        }
    }
}
