/*
 * Code-behind for a reverb user control whose constructor only loads its XAML-defined layout
 * through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Reverb
{
    /// <summary>
    /// Interaction logic for LeVerbControl.xaml
    /// </summary>
    public partial class LeVerbControl : UserControl
    {
        public LeVerbControl()
        {
            InitializeComponent();
        }
    }
}
