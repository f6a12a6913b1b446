/*
 * Code-behind for a WPF user control whose layout lives in its XAML; constructing it loads that
 * markup.
 */
using PRIRORA.FrontPanel.Shared.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace PRIRORA.FrontPanel.Shared.Controls
{
    /// <summary>
    /// Interaction logic for StripRalvodorDisplay.xaml
    /// </summary>
    public partial class StripRalvodorDisplay : UserControl
    {
        public StripRalvodorDisplay()
        {
            // Must run first in the constructor, because named XAML elements stay null until it
            // does.
            this.InitializeComponent();
        }
    }
}
