/*
 * Edits the input and output counts of the focused offline device. Counts are staged in the
 * DanteFocusViewModel's NumInputs and NumOutputs. They are applied either when the apply button is
 * held, or at once when a preset is picked from a context menu. Hiding the control resets the
 * staged counts to the device's current capabilities, so unapplied edits are discarded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.SetupMenu.ViewModels.Live;
using PRIRORA.TempestDante.IODevice.OfflineSetup.ViewModels;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UIFramework;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.FrontPanel.IOSetup.DanteDetails
{
    public partial class FocusDeviceInfo : UserControl
    {
        public FocusDeviceInfo()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sends counts only when the focused device is an OfflineDeviceViewModel whose
        /// Capabilities is a Capabilities instance that is not read-only. If any cast fails, the
        /// call is skipped without notice. The device Uid is cast to int for
        /// ConfigureGenericDevice.
        /// </summary>
        private void ApplyInputOutputValues(int inputs, int outputs)
        {
            DanteFocusViewModel viewModel = DataContext as DanteFocusViewModel;

            OfflineDeviceViewModel device = viewModel?.FocusedDevice as OfflineDeviceViewModel;

            Capabilities caps = device?.Capabilities as Capabilities;

            if (viewModel != null && device != null && caps != null && !caps.IsReadOnly )
            {
                viewModel.OfflineDevices.ConfigureGenericDevice((int)device.Uid, inputs, outputs );
            }
        }

        /// <summary>
        /// Applies whatever values are currently staged, including hand edits not yet sent.
        /// </summary>
        private void ApplyButton_OnHold(object sender, RoutedEventArgs e)
        {
            DanteFocusViewModel viewModel = DataContext as DanteFocusViewModel;

            if (viewModel != null)
            {
                ApplyInputOutputValues(viewModel.NumInputs.Value,viewModel.NumOutputs.Value);
            }
        }

        /// <summary>
        /// Toggles the menu, so a second press while it is open closes it. The menu is placed to
        /// the left of the button that raised the event.
        /// </summary>
        private void ButtonWithContextMenu_OpenContext(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                button.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Left;
                button.ContextMenu.PlacementTarget = button;
                button.ContextMenu.IsOpen = !button.ContextMenu.IsOpen;
            }
        }

        /// <summary>
        /// The preset is the menu item's CommandParameter. It is written into the staged values
        /// first, so the editors show it, and then applied right away.
        /// </summary>
        private void ApplyPreset(object sender)
        {
            MenuItem item = sender as MenuItem;

            DanteFocusViewModel viewModel = DataContext as DanteFocusViewModel;

            DanteFocusViewModel.ConfigurationPreset preset = item?.CommandParameter as DanteFocusViewModel.ConfigurationPreset;

            if ( viewModel != null && preset != null )
            {
                viewModel.NumInputs.Value = preset.Inputs;
                viewModel.NumOutputs.Value = preset.Outputs;

                ApplyInputOutputValues(viewModel.NumInputs.Value, viewModel.NumOutputs.Value);
            }

        }

        private void PresetMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            ApplyPreset(sender);
        }

        /// <summary>
        /// Unlike the click handler, this also closes the owning ContextMenu, which it finds by
        /// walking up the visual tree.
        /// </summary>
        private void PresetMenuItem_OnTouchUp(object sender, TouchEventArgs e)
        {
            ApplyPreset(sender);

            // close top menu
            if (sender is MenuItem item)
            {
                ContextMenu menu = item.FindVisualParent<ContextMenu>();
                if (menu != null)
                {
                    menu.IsOpen = false;
                }
            }
        }

        /// <summary>
        /// Acts only when the control becomes hidden. For example, if the device reports 8 in and 8
        /// out and the user staged 16 and 16 without applying, hiding the control restores 8 and 8.
        /// </summary>
        private void FocusDeviceInfo_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UserControl userControl = sender as UserControl;

            DanteFocusViewModel viewModel = DataContext as DanteFocusViewModel;

            if (userControl != null && !userControl.IsVisible)
            {
                if (viewModel?.FocusedDevice?.Capabilities != null)
                {
                    viewModel.NumInputs.Value = viewModel.FocusedDevice.Capabilities.NumInputs;
                    viewModel.NumOutputs.Value = viewModel.FocusedDevice.Capabilities.NumOutputs;
                }
            }
        }
    }
}
