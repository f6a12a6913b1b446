/*
 * Code-behind whose only work is building the control's XAML-defined content through
 * InitializeComponent; it adds no behaviour.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Controls
{
    /// <summary>
    /// Interaction logic for ChorusBandSplitControl.xaml
    /// </summary>
    public partial class ChorusBandSplitControl : UserControl
    {
        public ChorusBandSplitControl()
        {
            InitializeComponent();
        }
    }
}
