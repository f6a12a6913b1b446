using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Controls
{
    /// <summary>
    /// Interaction logic for CompGateSetup.xaml
    /// </summary>
    public partial class CompGateSetup : UserControl
    {
        /// <summary>
        /// Only loads the XAML layout; there is no logic here.
        /// </summary>
        public CompGateSetup()
        {
            InitializeComponent();
        }
    }
}
