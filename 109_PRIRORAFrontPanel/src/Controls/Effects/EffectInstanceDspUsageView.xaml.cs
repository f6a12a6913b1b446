/*
 * User control code-behind whose only logic is loading its markup-defined content at construction.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Controls.Effects
{
    public partial class EffectInstanceDspUsageView : UserControl
    {
        public EffectInstanceDspUsageView()
        {
            InitializeComponent();
        }
    }
}
