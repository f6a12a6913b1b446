/*
 * User control code-behind that does nothing beyond loading its markup content.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Controls.Effects
{
    public partial class EffectRacksView : UserControl
    {
        public EffectRacksView()
        {
            InitializeComponent();
        }
    }
}
