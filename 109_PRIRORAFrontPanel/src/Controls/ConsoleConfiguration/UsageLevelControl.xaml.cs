/*
 * Code-behind for a usage-level user control that has no logic of its own beyond loading its XAML
 * markup.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Controls.ConsoleConfiguration
{
    /// <summary>
    /// Interaction logic for UsageLevelControl.xaml
    /// </summary>
    public partial class UsageLevelControl : UserControl
    {
        public UsageLevelControl()
        {
            InitializeComponent();
        }
    }
}
