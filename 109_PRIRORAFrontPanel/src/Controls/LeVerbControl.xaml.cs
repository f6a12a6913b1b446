using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Controls
{
    /// <summary>
    /// Interaction logic for LeVerbControl.xaml
    /// </summary>
    public partial class LeVerbControl : UserControl
    {
        public LeVerbControl()
        {
            InitializeComponent();
        }
    }
}
