/*
 * Loads its XAML markup as a multi-group control whose group hook does nothing.
 */
using PRIRORA.FrontPanel.Shared.Controls;

namespace PRIRORA.SmallScreen.Controls.FX.EQ
{
    public partial class GEQControl : MultiGroupUserControl
    {
        public GEQControl()
        {
            InitializeComponent();
        }

        protected override void SetGroup(int index)
        {
        }
    }
}
