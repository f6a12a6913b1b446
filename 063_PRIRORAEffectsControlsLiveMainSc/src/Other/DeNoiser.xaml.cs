/*
 * Declares a WPF user control that holds no state; its constructor loads the XAML-defined elements
 * via InitializeComponent.
 */
using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Other
{
    /// <summary>
    /// Interaction logic for DeNoiserControl.xaml
    /// </summary>
    public partial class DeNoiserControl : UserControl
    {
        public DeNoiserControl()
        {
            InitializeComponent();
        }
    }
}
