/*
 * Code-behind for the brightness settings user control, which only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.Controls
{
    /// <summary>
    /// Interaction logic for BrightnessSettingsPanel.xaml
    /// </summary>
    public partial class BrightnessSettingsPanel : UserControl
    {
        public BrightnessSettingsPanel()
        {
            // Must run before named XAML elements are accessed.
            InitializeComponent();
        }
    }
}
