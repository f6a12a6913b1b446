/*
 * Defines a WPF user control whose constructor only calls InitializeComponent, which loads the
 * content declared in its XAML.
 */
using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Other
{
    /// <summary>
    /// Interaction logic for AutoPanControl.xaml
    /// </summary>
    public partial class AutoPanControl : UserControl
    {
        public AutoPanControl()
        {
            InitializeComponent();
        }
    }
}
