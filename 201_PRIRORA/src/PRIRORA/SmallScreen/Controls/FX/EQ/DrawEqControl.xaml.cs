/*
 * Loads its XAML markup as a multi-group control and overrides the group hook with an empty body.
 */
using PRIRORA.FrontPanel.Shared.Controls;

namespace PRIRORA.SmallScreen.Controls.FX.EQ
{
    public partial class DrawEqControl : MultiGroupUserControl
    {
        public DrawEqControl()
        {
            InitializeComponent();
        }

        protected override void SetGroup(int index)
        {
        }
    }
}
