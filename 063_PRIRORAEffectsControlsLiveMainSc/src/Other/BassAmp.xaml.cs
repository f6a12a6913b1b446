/*
 * Code-behind for a WPF user control with no logic; constructing it runs InitializeComponent to
 * build the XAML layout.
 */
using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Other
{
    /// <summary>
    /// Interaction logic for BassAmpControl.xaml
    /// </summary>
    public partial class BassAmpControl : UserControl
    {
        public BassAmpControl()
        {
            InitializeComponent();
        }
    }
}
