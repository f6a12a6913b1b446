/*
 * Code-behind that only builds this control from its XAML through InitializeComponent and defines
 * nothing else.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Controls
{
    /// <summary>
    /// Interaction logic for ChorusStereoControl.xaml
    /// </summary>
    public partial class ChorusStereoControl : UserControl
    {
        public ChorusStereoControl()
        {
            InitializeComponent();
        }
    }
}
