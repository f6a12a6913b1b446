/*
 * Handles a dialog that settles a pending device assignment in one of three ways: relink the
 * source device to an existing configuration, create a new configuration for it, or cancel. The
 * DanteIoSetupViewModel comes from DataContext and supplies the source device and target
 * configuration. Each button path ends in OnClose, so CancelAssignment runs after a relink or
 * create as well as on cancel.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.DanteDetails
{
    public partial class DeviceToConfigurationAssignmentView : UserControl
    {
        public DeviceToConfigurationAssignmentView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shared exit for all three buttons. It does nothing when DataContext is not a
        /// DanteIoSetupViewModel.
        /// </summary>
        private void OnClose()
        {
            SetupMenu.ViewModels.Live.DanteIoSetupViewModel viewModel = DataContext as SetupMenu.ViewModels.Live.DanteIoSetupViewModel;

            viewModel?.CancelAssignment();
        }

        private void OnExisting()
        {
            SetupMenu.ViewModels.Live.DanteIoSetupViewModel viewModel = DataContext as SetupMenu.ViewModels.Live.DanteIoSetupViewModel;

            // Identifies the device by its domain name and the configuration by its Uid, cast to
            // int.
            viewModel?.OfflineDevices.RelinkDeviceOnConfiguration(viewModel.AssignmentSourceDevice.DeviceDomain.Name, (int) viewModel.AssignmentTargetConfig.Uid);

            OnClose();
        }

        private void OnNew()
        {
            SetupMenu.ViewModels.Live.DanteIoSetupViewModel viewModel = DataContext as SetupMenu.ViewModels.Live.DanteIoSetupViewModel;

            // The new configuration is built from the source device's domain name and
            // classification name.
            viewModel?.OfflineDevices.CreateNewConfigurationForDevice(viewModel.AssignmentSourceDevice.DeviceDomain.Name, viewModel.AssignmentSourceDevice.Classification.Name);

            OnClose();
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            OnClose();
        }

        private void ExistingDeviceButton_OnClick(object sender, RoutedEventArgs e)
        {
            OnExisting();
        }

        private void NewDeviceButton_OnClick(object sender, RoutedEventArgs e)
        {
            OnNew();
        }
    }
}
