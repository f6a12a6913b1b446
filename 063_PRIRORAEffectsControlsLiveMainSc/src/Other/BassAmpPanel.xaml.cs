using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Other
{
    /// <summary>
    /// Interaction logic for BassAmpPanel.xaml
    /// </summary>
    public partial class BassAmpPanel : UserControl
    {
        public BassAmpPanel()
        {
            // Loads this panel's XAML; named elements stay null until this call returns.
            InitializeComponent();
        }
    }
}
