/*
 * Code-behind for a WPF user control defined in XAML, adding no logic of its own.
 */
using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Dynamics
{
    /// <summary>
    /// DynamicEQControl.xaml 的交互逻辑
    /// </summary>
    public partial class DynamicEQControl : UserControl
    {
        public DynamicEQControl()
        {
            // Builds the control's content from its paired XAML markup.
            InitializeComponent();
        }
    }
}
