/*
 * Declares a WPF user control that adds no behaviour; constructing it runs InitializeComponent,
 * which builds its XAML-defined visual tree.
 */
using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Modulation
{
    /// <summary>
    /// Interaction logic for ChorusGuitarControl.xaml
    /// </summary>
    public partial class ChorusGuitarControl : UserControl
    {
        public ChorusGuitarControl()
        {
            InitializeComponent();
        }
    }
}
