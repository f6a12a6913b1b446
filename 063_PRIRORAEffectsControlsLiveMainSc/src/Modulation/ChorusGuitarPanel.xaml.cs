/*
 * Supplies the constructor for a WPF user control, which only calls InitializeComponent to load
 * the layout declared in XAML.
 */
using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Modulation
{
    /// <summary>
    /// Interaction logic for ChorusGuitarPanel.xaml
    /// </summary>
    public partial class ChorusGuitarPanel : UserControl
    {
        public ChorusGuitarPanel()
        {
            InitializeComponent();
        }
    }
}
