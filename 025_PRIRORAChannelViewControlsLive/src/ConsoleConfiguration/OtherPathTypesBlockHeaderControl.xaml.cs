using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.ConsoleConfiguration
{
    /// <summary>
    /// Interaction logic for OtherPathTypesBlockHeaderControl.xaml
    /// </summary>
    public partial class OtherPathTypesBlockHeaderControl : UserControl
    {
        public OtherPathTypesBlockHeaderControl()
        {
            InitializeComponent();
        }
    }
}
