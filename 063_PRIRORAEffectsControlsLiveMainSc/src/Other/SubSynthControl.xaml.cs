/*
 * Code-behind for a WPF user control whose content comes entirely from its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Other {
    /// <summary>
    /// Interaction logic for SubSynthControl.xaml
    /// </summary>
    public partial class SubSynthControl : UserControl {
        public SubSynthControl() {
            // Builds the control's visual tree from the XAML.
            InitializeComponent();
        }
    }
}
