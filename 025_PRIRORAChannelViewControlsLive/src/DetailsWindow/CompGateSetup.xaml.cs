using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow
{
    /// <summary>
    /// Interaction logic for CompGateSetup.xaml
    /// </summary>
    public partial class CompGateSetup : UserControl
    {
        public CompGateSetup()
        {
            InitializeComponent();
        }
    }
}
