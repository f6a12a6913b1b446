/*
 * Code-behind for the bank selector panel; its click handler and CloseBankSelector both act on the
 * BankSelectorPopout's Checked state to open or close the selector.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.Bank
{
    /// <summary>
    /// Interaction logic for BankSelectorPanel.xaml
    /// </summary>
    public partial class BankSelectorPanel
    {
        public BankSelectorPanel()
        {
            InitializeComponent();
        }

        private void LayersButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Flips the current state, so repeated clicks alternate between open and closed.
            this.BankSelectorPopout.Checked = !this.BankSelectorPopout.Checked;
        }

        public void CloseBankSelector()
        {
            // Sets Checked to false instead of toggling, so calling it while the selector is
            // already closed leaves it closed.
            this.BankSelectorPopout.Checked = false;
        }

    }
}
