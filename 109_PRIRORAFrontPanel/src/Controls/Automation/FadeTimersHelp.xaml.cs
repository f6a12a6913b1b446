using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Controls.Automation
{
    /// <summary>
    /// Interaction logic for FadeTimersHelp.xaml
    /// </summary>
    public partial class FadeTimersHelp : UserControl
    {
        /// <summary>
        /// Only loads the XAML; this help control has no logic of its own.
        /// </summary>
        public FadeTimersHelp() => InitializeComponent();
    }
}
