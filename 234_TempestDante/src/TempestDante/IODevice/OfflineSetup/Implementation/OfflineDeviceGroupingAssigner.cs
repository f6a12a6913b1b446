using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary>
    /// Shared part, so only one set of handlers is attached to the configuration events.
    /// </summary>
    [Export(typeof(IOfflineSetupInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class OfflineDeviceGroupingAssigner : IOfflineSetupInitComponent
    {
        #region State

        private readonly DomainsManager _domainsManager;

        /// <summary>
        /// Devices whose configuration is deleted, or replaced as the old device, go back to the
        /// network group.
        /// </summary>
        private const DeviceOrigin GroupingId = DeviceOrigin.Network;
        /// <summary>
        /// Devices that gain an offline configuration go to the client-offline group.
        /// </summary>
        private const DeviceOrigin LocalId = DeviceOrigin.ClientOffline;

        #endregion // State

        #region Constructor

        [ImportingConstructor]
        private OfflineDeviceGroupingAssigner(IConfiguresOfflineDevices setup)
        {
            // Taken from the core importer rather than from composition, so it must already exist
            // when this part is built.
            _domainsManager = CoreComponentsImporter.DomainsManager;

            setup.ConfigurationAdded += OnConfigurationAdded;
            setup.ConfigurationUpdated += OnConfigurationUpdated;
            setup.ConfigurationDeleted += OnConfigurationDeleted;
        }

        #endregion // Constructor

        #region Private Methods

        private void AssignToGroup(DanteDeviceDriver ddd, DeviceOrigin deviceOrigin)
        {
            // Event arguments may carry no device, for example an update with no new device, and
            // then grouping is skipped.
            if (ddd == null) { return; }
            _domainsManager.AssignToGroup(ddd.NetHost.Address, GroupingIdsProvider.Instance.GetGroupingId(deviceOrigin));
        }

        #endregion // Private Methods

        #region Private Event Handlers

        /// <summary>
        /// Called in response to an offline configuration being added; assigns its device to the group of its origin.
        /// </summary>
        /// <param name="sender">The object that raised this event.</param>
        /// <param name="eventArgs">Event arguments specifying the affected device.</param>
        private void OnConfigurationAdded(object sender, ConfigurationEventArgs eventArgs)
        {
            AssignToGroup(eventArgs.Device, LocalId);
        }

        /// <summary>
        /// Called in response to an offline configuration being deleted; assigns its device back to the network group.
        /// </summary>
        /// <param name="sender">The object that raised this event.</param>
        /// <param name="eventArgs">Event arguments specifying the affected device.</param>
        private void OnConfigurationDeleted(object sender, ConfigurationEventArgs eventArgs)
        {
            AssignToGroup(eventArgs.Device, GroupingId);
        }

        /// <summary>
        /// Called in response to an offline configuration being updated to a new device; 
        /// assigns the old device back to the network group and the new device to the group of its origin.
        /// </summary>
        /// <param name="sender">The object that raised this event.</param>
        /// <param name="eventArgs">Event arguments specifying the old and new devices.</param>
        private void OnConfigurationUpdated(object sender, ConfigurationChangeEventArgs eventArgs)
        {
            // The old device is released first, so if both sides are the same device it ends up in
            // the offline group.
            AssignToGroup(eventArgs.OldDevice, GroupingId);
            AssignToGroup(eventArgs.Device, LocalId);
        }

        #endregion // Private Event Handlers
    }
}
