/*
 * Code-behind for a panel whose layers button flips its checked state on each click, and which
 * other code can reset to unchecked.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.SetupMenu.Controls.Live
{
    public partial class BankSelectorPanel
    {
        public BankSelectorPanel()
        {
            InitializeComponent();
        }

        private void LayersButton_OnClick(object sender, RoutedEventArgs e)
        {
            LayersButton.Checked = !LayersButton.Checked;
        }

        public void CloseBankSelector()
        {
            // Sets false rather than toggling, so repeated calls leave the button unchecked.
            LayersButton.Checked = false;
        }
    }
}
