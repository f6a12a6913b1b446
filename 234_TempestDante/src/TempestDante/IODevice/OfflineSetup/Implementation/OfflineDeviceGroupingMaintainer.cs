/*
 * Keeps the domains manager's group assignment of each device in step with the offline device
 * registry. The constructor subscribes to the registry's added, updated and deleted events. Each
 * handler maps a device's network address to the grouping ID for an origin. A device entering an
 * offline configuration gets the OfflineConfiguration group, and a device leaving one goes back to
 * the Discovered group.
 */
namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    using System.ComponentModel.Composition;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
    using PRIRORA.IODevice;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;

    /// <summary>
    ///   Maintains a group mapping for the grouping IDs that are specified by offline device settings, as well as
    ///   for all such devices that are later added or removed.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage ("Microsoft.Maintainability", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "MEF")]
    [Export (typeof (IOfflineSetupInitComponent))]
    [PartCreationPolicy (CreationPolicy.Shared)]
    internal sealed class OfflineDeviceGroupingMaintainer : IOfflineSetupInitComponent
    {
        [ImportingConstructor]
        private OfflineDeviceGroupingMaintainer (IConfiguresOfflineDevices offlineDeviceRegistry)
        {
            // The domains manager is taken once from CoreComponentsImporter, and every handler
            // reuses it.
            this.domainsManager = CoreComponentsImporter.DomainsManager;

            offlineDeviceRegistry.ConfigurationAdded += this.OnConfigurationAdded;
            offlineDeviceRegistry.ConfigurationUpdated += this.OnConfigurationUpdated;
            offlineDeviceRegistry.ConfigurationDeleted += this.OnConfigurationDeleted;
        }

        private void AssignToGroup (DanteDeviceDriver device, DeviceOrigin origin)
        {
            // A null device in the event args is ignored, so an update from or to no device only
            // regroups the side that exists.
            if (device == null)
            {
                return;
            }

            this.domainsManager.AssignToGroup (device.NetHost.Address, GroupingIdsProvider.Instance.GetGroupingId (origin));
        }

        private void OnConfigurationAdded (object sender, ConfigurationEventArgs e)
        {
            this.AssignToGroup (e.Device, DeviceOrigin.OfflineConfiguration);
        }

        private void OnConfigurationUpdated (object sender, ConfigurationChangeEventArgs e)
        {
            // The replaced device is moved back to Discovered before the new device is grouped as
            // OfflineConfiguration.
            this.AssignToGroup (e.OldDevice, DeviceOrigin.Discovered);
            this.AssignToGroup (e.Device, DeviceOrigin.OfflineConfiguration);
        }

        private void OnConfigurationDeleted (object sender, ConfigurationEventArgs e)
        {
            this.AssignToGroup (e.Device, DeviceOrigin.Discovered);
        }

        private const DeviceOrigin OfflineConfigurationOrigin = DeviceOrigin.OfflineConfiguration;
        private const DeviceOrigin DiscoveredOrigin = DeviceOrigin.Discovered;

        private readonly DomainsManager domainsManager;
    }
}
