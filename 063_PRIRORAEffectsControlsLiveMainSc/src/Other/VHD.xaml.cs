using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Other
{
    /// <summary>
    /// Interaction logic for VhdControl.xaml
    /// </summary>
    public partial class VhdControl : UserControl
    {
        public VhdControl()
        {
            // Loads this control's XAML; named elements stay null until this call returns.
            InitializeComponent();
        }
    }
}
