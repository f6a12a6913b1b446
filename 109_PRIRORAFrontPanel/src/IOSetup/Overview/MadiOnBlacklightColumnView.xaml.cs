/*
 * UserControl column loaded from XAML, with one click handler that selects ColumnControl.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Overview
{
    /// <summary>
    /// Interaction logic for MadiOnBlacklightColumnView.xaml
    /// </summary>
    public partial class MadiOnBlacklightColumnView : UserControl
    {
        public MadiOnBlacklightColumnView()
        {
            InitializeComponent();
        }

        private void BlacklightBridgeOnClick(object sender, RoutedEventArgs e)
        {
            // Only ever sets IsSelected to true, so repeated clicks leave it selected and never
            // deselect it.
            ColumnControl.IsSelected = true;
        }
    }
}
