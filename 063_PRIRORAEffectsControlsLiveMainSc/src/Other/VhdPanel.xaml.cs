/*
 * Code-behind for a WPF panel control that adds no logic beyond loading its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Other
{
    /// <summary>
    /// Interaction logic for VhdPanel.xaml
    /// </summary>
    public partial class VhdPanel : UserControl
    {
        public VhdPanel()
        {
            // Builds the panel's visual tree from the XAML.
            InitializeComponent();
        }
    }
}
