/*
 * Code-behind for the VCA control settings view, which only loads its XAML.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Controls.OptionsPage
{
    /// <summary>
    /// Interaction logic for VcaControlSettings.xaml
    /// </summary>
    public partial class VcaControlSettings : UserControl
    {
        public VcaControlSettings()
        {
            InitializeComponent();
        }
    }
}
