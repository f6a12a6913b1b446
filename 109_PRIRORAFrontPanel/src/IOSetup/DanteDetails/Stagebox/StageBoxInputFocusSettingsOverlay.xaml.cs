/*
 * An overlay control with a bindable IsDeviceConfigured flag, a button that opens its context
 * menu, menu items that switch an analogue input between mic and line modes, and a close event.
 * Mode changes go to whatever DataContext implements IHasMicLineSwitch, and a request is made only
 * when the chosen mode is valid and differs from the current one. Click and touch-up both route
 * through SetMicLineSelect, and the touch path also closes the menu itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.FrontPanel.IOSetup.DanteDetails.Stagebox
{
    /// <summary>
    /// Interaction logic for StageBoxInputFocusSettingsOverlay.xaml
    /// </summary>
    public partial class StageBoxInputFocusSettingsOverlay : UserControl
    {
        public static readonly DependencyProperty IsDeviceConfiguredProperty =
            DependencyProperty.Register("IsDeviceConfigured", typeof(bool), typeof(StageBoxInputFocusSettingsOverlay),
                new PropertyMetadata(false));

        public StageBoxInputFocusSettingsOverlay()
        {
            InitializeComponent();
        }

        public bool IsDeviceConfigured
        {
            get { return (bool) GetValue(IsDeviceConfiguredProperty); }
            set { SetValue(IsDeviceConfiguredProperty, value); }
        }

        private void ButtonWithContextMenu_OpenContext(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;

            if (btn != null)
            {
                // The menu opens to the left of the button, and each press flips IsOpen, so a
                // second press closes an open menu.
                btn.ContextMenu.Placement = PlacementMode.Left;
                btn.ContextMenu.PlacementTarget = btn;
                btn.ContextMenu.IsOpen = !btn.ContextMenu.IsOpen;
            }
        }

        private void SetMicLineSelect(object sender)
        {
            var menuItem = sender as MenuItem;
            var analogueDevice = DataContext as IHasMicLineSwitch;

            // Does nothing unless the sender is a MenuItem, the DataContext supports mic/line
            // switching and the CommandParameter is an AnalogueInputMode.
            if (menuItem != null && analogueDevice != null && menuItem.CommandParameter is NetworkTypes.AnalogueInputMode)
            {
                var newMode = (NetworkTypes.AnalogueInputMode) menuItem.CommandParameter;

                // Modes are compared by their enum name string, so choosing the mode already
                // shown, or one whose name is not in ValidValueNames, sends no request.
                if (analogueDevice.MicLineSelect.ValidValueNames.Contains(newMode.ToString()) &&
                    !newMode.ToString().Equals(analogueDevice.MicLineSelect.ValueName))
                {
                    analogueDevice.MicLineSelect.RequestSetValue(newMode.ToString());
                }
            }
        }

        private void MicLineSelectMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            SetMicLineSelect(sender);
        }

        private void MicLineSelectMenuItem_OnTouchUp(object sender, TouchEventArgs e)
        {
            SetMicLineSelect(sender);
            // On touch the menu is found by walking up the visual tree and closed explicitly after
            // the selection.
            var contextMenu = (sender as MenuItem)?.FindVisualParent<ContextMenu>();
            if (contextMenu != null) contextMenu.IsOpen = false;
        }
        
        public event EventHandler CloseButtonPressed;

        private void CloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The local copy keeps a handler removed between the check and the call from causing a
            // null invocation.
            var temp = CloseButtonPressed;
            if (temp != null) temp(this, e);
        }
    }
}
