/*
 * A panel that, right after loading its XAML, replaces its background with a gray at 75% opacity.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PRIRORA.BrariTor.CompoundControls
{
    /// <summary>
    /// Interaction logic for DrawEQPanel.xaml
    /// </summary>
    public partial class DrawEQPanel : UserControl
    {
        public DrawEQPanel()
        {
            InitializeComponent();
            // The brushes in Brushes are frozen, so their Opacity cannot be changed. Clone returns
            // a copy that can be changed.
            SolidColorBrush SCBackgroundColor = Brushes.Gray.Clone();
            SCBackgroundColor.Opacity = 0.75;
            Background = SCBackgroundColor;
        }
    }
}
