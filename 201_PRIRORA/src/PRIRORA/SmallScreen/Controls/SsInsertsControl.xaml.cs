/*
 * Code-behind that only builds the XAML layout via InitializeComponent.
 */
using System.Windows.Controls;

namespace PRIRORA.SmallScreen.Controls
{
    public partial class SsInsertsControl : UserControl
    {
        public SsInsertsControl()
        {
            InitializeComponent();
        }
    }
}
