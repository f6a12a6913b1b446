/*
 * Code-behind for the MIDI event-source settings view, which forwards pulse-fire toggles and
 * command choices to a MidiEventSourceSettings data context. A command can come from a button, or
 * from a menu item in a context menu opened beside its button. Both paths end in
 * CommandButton_OnClick, which reads the MidiMessage.Command from the sender's DataContext. A
 * touch release on a menu item closes the menu and sends the command only when
 * ProcessUtil.ShouldHandleTouchEvents allows.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using PRIRORA.FrontPanel.Controls.EventManagement.ModuleSettings;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.TempestUtils;
using PRIRORA.ViewModel.Events;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.FrontPanel.Controls.EventManagement.SourceSettings
{
    //========================================================================================================================
    public partial class MidiEventSourceSettingsView : EventModuleSettingsView
    //========================================================================================================================
    {
        //--------------------------------------------------------------------------------------------------------------------
        public MidiEventSourceSettingsView()
        //--------------------------------------------------------------------------------------------------------------------
        {
            InitializeComponent();
        }

        //--------------------------------------------------------------------------------------------------------------------
        private void PulseFireButton_OnClick(object sender, RoutedEventArgs e)
        //--------------------------------------------------------------------------------------------------------------------
        {
            var dataContext = DataContext as MidiEventSourceSettings;
            // Only a PriroraButton sender with a MIDI context triggers the send; no state is
            // passed, so each click calls the toggle.
            if (dataContext != null && sender is PriroraButton)
            {
                dataContext.SendNewSettingsFromTogglingPulseFire();
            }
        }

        //--------------------------------------------------------------------------------------------------------------------
        private void ButtonWithContextMenu_OpenContext(object sender, RoutedEventArgs e)
        //--------------------------------------------------------------------------------------------------------------------
        {
            if (sender is FrameworkElement targetButton)
            {
                // Placement is fixed to the right of the button and IsOpen is flipped, so a second
                // press on the same button closes its menu.
                targetButton.ContextMenu.Placement = PlacementMode.Right;
                targetButton.ContextMenu.PlacementTarget = targetButton;
                targetButton.ContextMenu.IsOpen = !targetButton.ContextMenu.IsOpen;
            }
        }

        //--------------------------------------------------------------------------------------------------------------------
        private void CommandButton_OnClick(object sender, RoutedEventArgs e)
        //--------------------------------------------------------------------------------------------------------------------
        {
            var dataContext = DataContext as MidiEventSourceSettings;
            if (dataContext != null)
            {
                // FrameworkElement covers both command buttons and MenuItems, which lets the menu
                // handlers reuse this method; the DataContext is unboxed as MidiMessage.Command
                // and throws for any other value.
                if (sender is FrameworkElement newCommandButton)
                {
                    dataContext.SendNewSettingsFromNewCommand((MidiMessage.Command)(newCommandButton).DataContext);
                }
            }
        }

        //--------------------------------------------------------------------------------------------------------------------
        private void NewCommandMenuItem_OnClick(object sender, RoutedEventArgs e)
        //--------------------------------------------------------------------------------------------------------------------
        {
            // A mouse click on a menu item takes the same path as a command button.
            CommandButton_OnClick(sender, e);
        }

        //--------------------------------------------------------------------------------------------------------------------
        private void NewCommandMenuItem_OnTouchUp(object sender, TouchEventArgs e)
        //--------------------------------------------------------------------------------------------------------------------
        {
            // Returns before anything else when touch is not handled, so the menu stays open and
            // this path sends no command.
            if (!ProcessUtil.ShouldHandleTouchEvents)
                return;

            // The menu is closed before the command is sent.
            var contextMenu = (sender as MenuItem)?.FindVisualParent<ContextMenu>();
            if (contextMenu != null)
                contextMenu.IsOpen = false;
            
            CommandButton_OnClick(sender, e);
        }
    }
}
