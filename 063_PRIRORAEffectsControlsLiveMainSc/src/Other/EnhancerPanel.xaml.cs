using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Other
{
    /// <summary>
    /// Interaction logic for EnhancerPanel.xaml
    /// </summary>
    public partial class EnhancerPanel : UserControl
    {
        public EnhancerPanel()
        {
            // Loads this panel's XAML; named elements stay null until this call returns.
            InitializeComponent();
        }
    }
}
