/*
 * Handles clicks in a MIDI destination-settings view. A button toggles its context menu open to
 * its right. Choosing a command, by click or touch, sends the element's MidiMessage.Command to the
 * MidiEventDestinationSettings view model. When touch handling is enabled, touch-up also closes
 * the enclosing context menu first.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.FrontPanel.Controls.EventManagement.ModuleSettings;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.TempestUtils;
using PRIRORA.ViewModel.Events;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.FrontPanel.Controls.EventManagement.DestinationSettings
{
    public partial class MidiEventDestinationSettingsView : EventModuleSettingsView
    {
        public MidiEventDestinationSettingsView()
        {
            InitializeComponent();
        }

        private void ButtonWithContextMenu_OpenContext(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement element)
            {
                element.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
                element.ContextMenu.PlacementTarget = element;
                // Toggles rather than opens, so a second press closes an open menu; placement and
                // target are set first so it appears right of the button.
                element.ContextMenu.IsOpen = !element.ContextMenu.IsOpen;
            }
        }

        private void CommandButton_OnClick(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as MidiEventDestinationSettings;
            if (viewModel != null)
            {
                if (sender is FrameworkElement element)
                {
                    // The element's DataContext must be a MidiMessage.Command, otherwise the cast
                    // throws.
                    viewModel.SendNewSettingsFromNewCommand((MidiMessage.Command)element.DataContext);
                }
            }
        }

        private void NewCommandMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            CommandButton_OnClick(sender, e);
        }

        private void NewCommandMenuItem_OnTouchUp(object sender, TouchEventArgs e)
        {
            // When touch events should not be handled, returns without closing the menu or sending
            // a command.
            if (!ProcessUtil.ShouldHandleTouchEvents)
                return;

            // Closes the context menu holding this item before the command is sent.
            ContextMenu parent = (sender as MenuItem)?.FindVisualParent<ContextMenu>(1);
            if (parent != null)
            {
                parent.IsOpen = false;
            }

            CommandButton_OnClick(sender, e);
        }
    }
}
