/*
 * Code-behind that only builds the XAML-defined layout through InitializeComponent.
 */
using System.Windows.Controls;

namespace PRIRORA.SmallScreen.Controls.FX.Tools
{
    public partial class FftAnalyserControl : UserControl
    {
        public FftAnalyserControl()
        {
            InitializeComponent();
        }
    }
}
