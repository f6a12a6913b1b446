/*
 * Code-behind shared by the input and output cue action panels: each handler checks whether the
 * DataContext is an InputActionsViewModel or an OutputActionsViewModel and forwards to the
 * matching method, doing nothing for any other DataContext. Action type and fire point choices
 * come from context menu items whose CommandParameter carries the chosen enum value. A click
 * handler and a touch-up handler share one setter for each choice. Fire points are handled only
 * for the output view model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.ChannelView.Controls.Common;
using PRIRORA.FrontPanel.Data.Automation.CueDetails;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestUtils;
using PRIRORA.ViewModel.CueAutomation;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.FrontPanel.Controls.Automation.CueDetails;

/// <summary>
/// Interaction logic for CueInOutControl.xaml
/// </summary>
public partial class CueInOutControl : UserControl
{
    public CueInOutControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Opens the button's own context menu to its right, or closes it if it is already open.
    /// Placement and target are set before IsOpen so the menu is positioned against this button
    /// when it appears.
    /// </summary>
    private void ButtonWithContextMenu_OpenContext(object sender, RoutedEventArgs e)
    {
        if (sender is Button button)
        {
            button.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
            button.ContextMenu.PlacementTarget = button;
            button.ContextMenu.IsOpen = !button.ContextMenu.IsOpen;
        }
    }

    /// <summary>
    /// Arm, one-shot and apply each try the input view model first, then the output one, and send
    /// the same toggle or apply to whichever matches.
    /// </summary>
    private void ArmedButton_OnClick(object sender, RoutedEventArgs e)
    {
        if (DataContext is InputActionsViewModel inputActionsViewModel)
        {
            inputActionsViewModel.ToggleArmed();
        }
        else if (DataContext is OutputActionsViewModel outputActionsViewModel)
        {
            outputActionsViewModel.ToggleArmed();
        }
    }
        
    private void OneShotButton_OnClick(object sender, RoutedEventArgs e)
    {
        if (DataContext is InputActionsViewModel inputActionsViewModel)
        {
            inputActionsViewModel.ToggleOneShot();
        }
        else if (DataContext is OutputActionsViewModel outputActionsViewModel)
        {
            outputActionsViewModel.ToggleOneShot();
        }
    }

    private void ApplyButton_OnClick(object sender, RoutedEventArgs e)
    {
        if (DataContext is InputActionsViewModel inputActionsViewModel)
        {
            inputActionsViewModel.ApplySettings();
        }
        else if (DataContext is OutputActionsViewModel outputActionsViewModel)
        {
            outputActionsViewModel.ApplySettings();
        }
    }
        
    /// <summary>
    /// Calls SetType with the menu item's CommandParameter unless that parameter is already the
    /// view model's current action type, so picking the current type again leaves the model
    /// untouched.
    /// </summary>
    private void SetActionType(object sender)
    {
        if (!(sender is MenuItem menuItem))
        {
            return;
        }

        if (DataContext is InputActionsViewModel inputActionsViewModel)
        {
            if(!(menuItem.CommandParameter is InputActionType selected) || selected != inputActionsViewModel.CurrentActionType)
            {
                inputActionsViewModel.SetType((InputActionType) menuItem.CommandParameter);
            }
        }
        else if (DataContext is OutputActionsViewModel outputActionsViewModel)
        {
            if(!(menuItem.CommandParameter is OutputActionType selected) || selected != outputActionsViewModel.CurrentActionType)
            {
                outputActionsViewModel.SetType((OutputActionType) menuItem.CommandParameter);
            }
        }
    }

    private void ActionTypeMenuItem_OnClick(object sender, RoutedEventArgs e)
    {
        SetActionType(sender);
    }

    /// <summary>
    /// Touch-up does nothing unless ProcessUtil.ShouldHandleTouchEvents is set. When it is set, the
    /// enclosing context menu is found up the visual tree and closed by hand before the type is
    /// set.
    /// </summary>
    private void ActionTypeMenuItem_OnTouchUp(object sender, TouchEventArgs e)
    {
        if (!ProcessUtil.ShouldHandleTouchEvents)
        {
            return;
        }

        var contextMenu = (sender as MenuItem)?.FindVisualParent<ContextMenu>();
        if (contextMenu != null)
        {
            contextMenu.IsOpen = false;
        }

        SetActionType(sender);
    }

    /// <summary>
    /// Output only: SetFirePoint is called unless the item's CommandParameter equals the current
    /// fire point.
    /// </summary>
    private void SetFirePoint(object sender)
    {
        if (sender is MenuItem menuItem)
        {
            if (DataContext is OutputActionsViewModel outputActionsViewModel)
            {
                if(!(menuItem.CommandParameter is CueOutputActionFirePoint selected) || selected != outputActionsViewModel.CurrentActionFirePoint)
                {
                    (DataContext as OutputActionsViewModel)?.SetFirePoint((CueOutputActionFirePoint) menuItem.CommandParameter);
                }
            }
        }
    }

    private void FirePointMenuItem_OnClick(object sender, RoutedEventArgs e)
    {
        SetFirePoint(sender);
    }

    /// <summary>
    /// Unlike the action type touch handler, this closes the enclosing menu before checking
    /// ShouldHandleTouchEvents. The menu therefore closes on touch-up even when the fire point is
    /// not set here.
    /// </summary>
    private void FirePointMenuItem_OnTouchUp(object sender, TouchEventArgs e)
    {
        var contextMenu = (sender as MenuItem)?.FindVisualParent<ContextMenu>();
        if (contextMenu != null)
        {
            contextMenu.IsOpen = false;
        }

        if (!ProcessUtil.ShouldHandleTouchEvents)
        {
            return;
        }

        SetFirePoint(sender);
    }
}
