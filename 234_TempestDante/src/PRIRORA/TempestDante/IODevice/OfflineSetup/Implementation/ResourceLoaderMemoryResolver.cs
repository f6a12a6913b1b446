/*
 * Keeps each device's domain group in step with the offline configurations. The constructor
 * subscribes to the configuration service's added, updated and deleted events. A device attached
 * to a configuration is moved to the grouping ID for DeviceOrigin.Configuration. A device detached
 * from one is moved to the ID for DeviceOrigin.Inactive.
 */
using PRIRORA.IODevice;
using System.ComponentModel.Composition;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IOfflineSetupInitComponent))]
    internal sealed class ResourceLoaderMemoryResolver : IOfflineSetupInitComponent
    {
        const DeviceOrigin __assignedOrigin = DeviceOrigin.Configuration;
        const DeviceOrigin __unassignedOrigin = DeviceOrigin.Inactive;
        readonly IProvidesGroupingIds __groupingIds;
        readonly DomainsManager __domainsManager;

        [ImportingConstructor]
        ResourceLoaderMemoryResolver(
            IConfiguresOfflineDevices offlineDeviceConfigurationService, 
            IProvidesGroupingIds danteDeviceManagerAccess, 
            DomainsManager domainsManager
            )
        {
            __groupingIds = danteDeviceManagerAccess;
            __domainsManager = domainsManager;
			offlineDeviceConfigurationService.ConfigurationAdded    += OnConfigurationAdded;
			offlineDeviceConfigurationService.ConfigurationUpdated  += OnConfigurationUpdated;
			offlineDeviceConfigurationService.ConfigurationDeleted  += OnConfigurationDeleted;
        }

        void AssignGroup(DanteDeviceDriver device, DeviceOrigin newState)
        {
            // A null device, such as an update with no previous device, is skipped.
            if (device == null)
                return;

            __domainsManager.AssignToGroup(device.NetHost.Address, __groupingIds.GetGroupingId(newState));
        }

        void OnConfigurationAdded(object sender, ConfigurationEventArgs e)
        {
            AssignGroup(e.Device, __assignedOrigin);
        }

        void OnConfigurationUpdated(object sender, ConfigurationChangeEventArgs e)
        {
            // The old device is released first, so if both sides are the same device it ends up in
            // the assigned group.
            AssignGroup(e.OldDevice, __unassignedOrigin);
            AssignGroup(e.Device, __assignedOrigin);
        }

        void OnConfigurationDeleted(object sender, ConfigurationEventArgs e)
        {
            AssignGroup(e.Device, __unassignedOrigin);
        }
    }
}
