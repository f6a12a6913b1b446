/*
 * Loads its XAML markup only at runtime; in the designer the constructor returns first and leaves
 * the control empty.
 */
using System.ComponentModel;
using System.Windows.Controls;

namespace PRIRORA.SmallScreen.Controls.FX.Delay
{
    public partial class BPMControl : UserControl
    {
        public BPMControl()
        {
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            InitializeComponent();
        }
    }
}
