using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Controls.Effects
{
    /// <summary>
    /// Interaction logic for EffectsPanel.xaml
    /// </summary>
    public partial class EffectsPanel : UserControl
    {
        public EffectsPanel()
        {
            // Loads the XAML markup, creating the child EffectsView named Effects.
            this.InitializeComponent();
        }
    }
}
