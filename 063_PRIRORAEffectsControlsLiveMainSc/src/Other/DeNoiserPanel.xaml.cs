using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Other
{
    /// <summary>
    /// Interaction logic for DeNoiserPanel.xaml
    /// </summary>
    public partial class DeNoiserPanel : UserControl
    {
        public DeNoiserPanel()
        {
            // Loads this panel's XAML; named elements stay null until this call returns.
            InitializeComponent();
        }
    }
}
