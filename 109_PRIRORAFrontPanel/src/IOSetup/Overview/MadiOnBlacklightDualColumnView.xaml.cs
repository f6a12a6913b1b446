/*
 * Dual-column UserControl built from XAML, whose single handler selects ColumnControl on click.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Overview
{
    /// <summary>
    /// Interaction logic for MadiOnBlacklightDualColumnView.xaml
    /// </summary>
    public partial class MadiOnBlacklightDualColumnView : UserControl
    {
        public MadiOnBlacklightDualColumnView()
        {
            InitializeComponent();
        }

        private void BlacklightBridgeOnClick(object sender, RoutedEventArgs e)
        {
            // Sets IsSelected to true only; nothing here clears it, so a second click changes
            // nothing.
            ColumnControl.IsSelected = true;
        }
    }
}
