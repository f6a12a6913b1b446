/*
 * Keeps domain group membership in step with offline configurations. As a shared part it
 * subscribes once to the configuration events. A device that gains a configuration is assigned to
 * the group for the assembly origin. A device that loses one, through deletion or replacement,
 * goes to the group for the provisional origin.
 */
namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    using System.ComponentModel.Composition;

    using PRIRORA.IODevice;

    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;

    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IOfflineSetupInitComponent))]
    internal sealed class PartitionSetToolbarProvider : IOfflineSetupInitComponent
    {
        private const DeviceOrigin ConfiguredOrigin = DeviceOrigin.Assembly;
        private const DeviceOrigin ReleasedOrigin = DeviceOrigin.Provisional;
        private readonly DomainsManager domainsManager = CoreComponentsImporter.DomainsManager;

        [ImportingConstructor]
        private PartitionSetToolbarProvider(IConfiguresOfflineDevices offlineDevices)
        {
            offlineDevices.ConfigurationAdded += OnConfigurationAdded;
            offlineDevices.ConfigurationUpdated += OnConfigurationUpdated;
            offlineDevices.ConfigurationDeleted += OnConfigurationDeleted;
        }

        private void AssignDeviceToGroup(DanteDeviceDriver device, DeviceOrigin origin)
        {
            // Null devices are skipped, so an added or deleted configuration without a driver, or
            // an update with no old device, changes nothing on that side.
            if (device == null)
            {
                return;
            }

            domainsManager.AssignToGroup(device.NetHost.Address, GroupingIdsProvider.Instance.GetGroupingId(origin));
        }

        private void OnConfigurationAdded(object sender, ConfigurationEventArgs e)
        {
            AssignDeviceToGroup(e.Device, ConfiguredOrigin);
        }

        private void OnConfigurationUpdated(object sender, ConfigurationChangeEventArgs e)
        {
            // The old device is released before the new one is assigned, so if both are the same
            // driver it ends up in the configured group.
            AssignDeviceToGroup(e.OldDevice, ReleasedOrigin);
            AssignDeviceToGroup(e.Device, ConfiguredOrigin);
        }

        private void OnConfigurationDeleted(object sender, ConfigurationEventArgs e)
        {
            AssignDeviceToGroup(e.Device, ReleasedOrigin);
        }
    }
}
