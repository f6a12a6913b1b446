/*
 * Code-behind for a WPF user control whose content comes entirely from XAML.
 */
using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.EQ
{
    /// <summary>
    /// MEQControl.xaml 的交互逻辑
    /// </summary>
    public partial class MEQControl : UserControl
    {
        public MEQControl()
        {
            // Named elements from the markup exist only after this call.
            InitializeComponent();
        }
    }
}
