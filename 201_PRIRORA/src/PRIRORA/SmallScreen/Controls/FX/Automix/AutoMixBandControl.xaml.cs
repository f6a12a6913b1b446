/*
 * Builds the control's visual tree from its XAML markup and adds no behavior of its own.
 */
using System.Windows.Controls;

namespace PRIRORA.SmallScreen.Controls.FX.Automix
{
    public partial class AutoMixBandControl : UserControl
    {
        public AutoMixBandControl()
        {
            InitializeComponent();
        }
    }
}
