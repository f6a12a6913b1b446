/*
 * Loads the panel's XAML and has no logic of its own.
 */
using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Delay
{
    /// <summary>
    /// Interaction logic for MultiTapDelayPanel.xaml
    /// </summary>
    public partial class MultiTapDelayPanel
    {
        public MultiTapDelayPanel()
        {
            InitializeComponent();
        }
    }
}
