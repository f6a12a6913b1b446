using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Controls
{
    /// <summary>
    /// Interaction logic for GraphicEQControl.xaml
    /// </summary>
    public partial class GraphicEQControl : UserControl
    {
        public GraphicEQControl()
        {
            InitializeComponent();
        }
    }
}
