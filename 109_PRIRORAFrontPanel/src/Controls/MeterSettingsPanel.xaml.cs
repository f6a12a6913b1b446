using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Controls
{
    /// <summary>
    /// Interaction logic for MeterSettingsPanel.xaml
    /// </summary>
    public partial class MeterSettingsPanel : UserControl
    {
        /// <summary>
        /// Holds global meter settings; all content is declared in the markup.
        /// </summary>
        public MeterSettingsPanel()
        {
            InitializeComponent();
        }
    }
}
