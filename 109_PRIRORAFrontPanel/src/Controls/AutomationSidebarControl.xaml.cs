/*
 * Code-behind for a cue/automation sidebar that forwards button clicks and menu picks to the
 * `AutomationViewModel` found in its `DataContext`. Each handler re-reads `DataContext` on every
 * event and does nothing when it is not an `AutomationViewModel`, so the control keeps no state of
 * its own. The set, clear and toggle buttons share one helper. That helper only acts when the view
 * model's main content supports automation editing. Filter update mode can be chosen by touch or
 * by click, and both routes end in the same helper.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using PRIRORA.FrontPanel.Data.Automation;
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel.CueAutomation;
using System.Windows.Controls;
using PRIRORA.TempestUtils;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.FrontPanel.Controls
{
    public partial class CueControl
    {
        public CueControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opens the button's context menu to the left of the button and anchors it there; because
        /// `IsOpen` is flipped rather than set, a second press of the same button closes the menu.
        /// </summary>
        private void ButtonWithContextMenu_OpenContext(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                button.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Left;
                button.ContextMenu.PlacementTarget = button;
                button.ContextMenu.IsOpen = !button.ContextMenu.IsOpen;
            }
        }

        private void EditButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Each edit-mode toggle goes straight to the view model; the view model holds the mode
            // state.
            if (DataContext is AutomationViewModel automationViewModel)
            {
                automationViewModel.ToggleEditModeEnabled();
            }
        }

        private void CopyButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (DataContext is AutomationViewModel automationViewModel)
            {
                automationViewModel.ToggleCopyEditMode();
            }
        }

        private void MoveButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (DataContext is AutomationViewModel automationViewModel)
            {
                automationViewModel.ToggleMoveEditMode();
            }
        }

        private void DeleteButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (DataContext is AutomationViewModel automationViewModel)
            {
                automationViewModel.DeleteEditingItems();
            }
        }

        private void SetAllButton_OnClick(object sender, RoutedEventArgs e)
        {
            ApplyEditCommandToCurrentVm(EditType.Set);
        }

        private void ClearAllButton_OnClick(object sender, RoutedEventArgs e)
        {
            ApplyEditCommandToCurrentVm(EditType.Clear);
        }

        private void ToggleAllButton_OnClick(object sender, RoutedEventArgs e)
        {
            ApplyEditCommandToCurrentVm(EditType.Toggle);
        }

        /// <summary>
        /// Acts only when the current main content view model implements `IEditsAutomation`; with
        /// any other content the Set, Clear and Toggle buttons are silently ignored.
        /// </summary>
        private void ApplyEditCommandToCurrentVm(EditType type)
        {
            if (DataContext is AutomationViewModel automationViewModel && automationViewModel.MainContentViewModel is IEditsAutomation editingNode)
            {
                editingNode.ApplyEditCommand(type);
            }
        }

        [SuppressMessage("ReSharper", "UnusedParameter.Local")]
        private void SetFilterUpdateModeFromMenuItem(MenuItem item)
        {
            // A null item, or a `DataContext` that is not an `AutomationViewModel`, makes this a
            // no-op; the menu item's own `DataContext` must hold a `FilterUpdateMode` for the cast
            // to succeed.
            if (item != null && this.DataContext is AutomationViewModel vm)
                vm.SetFilterUpdateMode((FilterUpdateMode) item.DataContext);
        }

        private void FilterUpdateModeSelectMenuItem_OnTouchUp(object sender, System.Windows.Input.InputEventArgs e)
        {
            if (sender is MenuItem item)
            {
                // The enclosing context menu is closed before the touch check, so a touch always
                // dismisses the menu even when the mode is not applied here.
                var parentMenu = item.FindVisualParent<ContextMenu>();
                if (parentMenu != null)
                    parentMenu.IsOpen = false;

                // When touch events are not to be handled, the mode is not set on this path and
                // only the Click handler can set it.
                if (!ProcessUtil.ShouldHandleTouchEvents)
                    return;

                SetFilterUpdateModeFromMenuItem(item);
            }
        }

        private void FilterUpdateModeMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            SetFilterUpdateModeFromMenuItem(sender as MenuItem);
        }
    }
}
