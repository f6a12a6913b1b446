/*
 * Code-behind for a button that shows a dropdown of choices held in its context menu. A click
 * anchors the menu to the button and opens it.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.MutableConfiguration;
using PRIRORA.Tempest.IOLib;
using PRIRORA.TempestUtils;
using PRIRORA.ViewModel;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.FrontPanel.IOSetup
{
    /// <summary>
    /// Interaction logic for NamingSchemeDropdownButtonView.xaml
    /// </summary>
    public partial class NamingSchemeDropdownButtonView : UserControl
    {
        public NamingSchemeDropdownButtonView()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Setting the button as the placement target before opening makes the menu position
            // itself relative to the button.
            ContextMenuButton.ContextMenu.PlacementTarget = ContextMenuButton;
            ContextMenuButton.ContextMenu.IsOpen = true;
        }
    }
}
