/*
 * Code-behind that only builds the panel's XAML-defined content through InitializeComponent and
 * adds no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Controls
{
    /// <summary>
    /// Interaction logic for ChorusBandSplitPanel.xaml
    /// </summary>
    public partial class ChorusBandSplitPanel : UserControl
    {
        public ChorusBandSplitPanel()
        {
            InitializeComponent();
        }
    }
}
