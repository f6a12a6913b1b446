using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Controls
{
    /// <summary>
    /// Interaction logic for MultiTapDelayPanel.xaml
    /// </summary>
    public partial class MultiTapDelayPanel : UserControl
    {
        public MultiTapDelayPanel()
        {
            InitializeComponent();
        }
    }
}
