/*
 * Defines a WPF user control whose only code is a constructor that calls InitializeComponent to
 * load its XAML.
 */
using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Other
{
    /// <summary>
    /// Interaction logic for EnhancerControl.xaml
    /// </summary>
    public partial class EnhancerControl : UserControl
    {
        public EnhancerControl()
        {
            InitializeComponent();
        }
    }
}
