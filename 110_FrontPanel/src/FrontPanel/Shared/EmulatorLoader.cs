/*
 * EmulatorLoader maps four group-button handlers to SelectedGroup values 1 to 4. Each handler goes
 * through GroupChecked, which changes the selection only when the event's original source is a
 * checked PriroraButton or ButtonView. Its SetGroup override does nothing, so selecting a group
 * has no effect inside this class.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.GUIFramework.Assigner;
using PRIRORA.WpfCustomControls;

namespace FrontPanel.Shared
{
  public class EmulatorLoader : VectorSettings
  {

    public EmulatorLoader()
    {

    }

    protected override void SetGroup(int index)
    {
    }

    /// <summary>
    /// Events from any other element, or from a button that is now unchecked, leave SelectedGroup
    /// unchanged. Unchecking a button never clears the selection.
    /// </summary>
    private void GroupChecked(int checkedGroup, RoutedEventArgs e)
    {
      PriroraButton button = e.OriginalSource as PriroraButton;
      ButtonView buttonView = e.OriginalSource as ButtonView;

      if ((button != null && button.Checked) || (buttonView != null && buttonView.Checked))
      {
        SelectedGroup = checkedGroup;
      }
    }

    protected void Group1Checked(object sender, RoutedEventArgs e)
    {
      GroupChecked(1, e);
    }

    protected void Group2Checked(object sender, RoutedEventArgs e)
    {
      GroupChecked(2, e);
    }

    protected void Group3Checked(object sender, RoutedEventArgs e)
    {
      GroupChecked(3, e);
    }

    protected void Group4Checked(object sender, RoutedEventArgs e)
    {
      GroupChecked(4, e);
    }
  }
}
