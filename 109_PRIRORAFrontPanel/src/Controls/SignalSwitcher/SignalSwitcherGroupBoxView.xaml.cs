/*
 * Code-behind for the signal switcher group box. Clicking the detector selector button opens that
 * button's own context menu to its left, and does nothing when the sender is not a PriroraButton
 * or has no menu.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.FrontPanel.Controls.SignalSwitcher;

public partial class SignalSwitcherGroupBoxView
{
    public SignalSwitcherGroupBoxView()
    {
        InitializeComponent();
    }

    private void DetectorSelectorButton_OnClick(object sender, RoutedEventArgs e)
    {
        var contextMenu = (sender as PriroraButton)?.ContextMenu;

        if (contextMenu != null)
        {
            contextMenu.Placement = PlacementMode.Left;
            contextMenu.IsOpen = true;
        }
    }
}
