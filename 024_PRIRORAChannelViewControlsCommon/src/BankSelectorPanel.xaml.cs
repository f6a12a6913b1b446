/*
 * Code-behind for a panel whose LayersButton flips its Checked flag on each click, and which
 * outside code can force unchecked through CloseBankSelector.
 */
#region

using System.Windows.Controls;

#endregion

namespace PRIRORA.ChannelView.Controls.Common
{
  public partial class BankSelectorPanel : UserControl
  {
    #region Constructor

    public BankSelectorPanel()
    {
      this.InitializeComponent();
    }

    #endregion

    #region Methods

    #region Event Handling

    private void LayersButton_OnClick(object sender, System.Windows.RoutedEventArgs e)
    {
      this.LayersButton.Checked = !this.LayersButton.Checked;
    }

    #endregion

    #region Public

    public void CloseBankSelector()
    {
      // Assigns false rather than toggling, so repeated calls leave the button unchecked.
      this.LayersButton.Checked = false;
    }

    #endregion

    #endregion
  }
}
