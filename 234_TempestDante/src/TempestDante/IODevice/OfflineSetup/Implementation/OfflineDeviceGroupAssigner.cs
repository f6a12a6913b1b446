/*
 * Keeps devices' domain group membership in step with offline setup configurations. The
 * constructor subscribes to the configurator's added, updated and deleted events. Each handler
 * maps the affected driver to a DeviceOrigin: OfflineSetupConfiguration for a driver gaining a
 * configuration, NotDeviceDriver for one losing it. The domains manager then assigns the driver's
 * host address to the grouping id for that origin.
 */
using System.ComponentModel.Composition;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IOfflineSetupInitComponent))]
    internal sealed class OfflineDeviceGroupAssigner
        : IOfflineSetupInitComponent
    {
        private const DeviceOrigin ConfiguredOrigin = DeviceOrigin.OfflineSetupConfiguration;
        private const DeviceOrigin UnconfiguredOrigin = DeviceOrigin.NotDeviceDriver;
        private readonly DomainsManager domainsManager;

        [ImportingConstructor]
        private OfflineDeviceGroupAssigner(IConfiguresOfflineDevices configurator)
        {
            domainsManager = CoreComponentsImporter.DomainsManager;

            configurator.ConfigurationAdded += OnConfigurationAdded;
            configurator.ConfigurationUpdated += OnConfigurationUpdated;
            configurator.ConfigurationDeleted += OnConfigurationDeleted;
        }

        private void AssignToGroup(DanteDeviceDriver device, DeviceOrigin origin)
        {
            // A null driver on either side of an event is skipped rather than assigned.
            if (device == null)
            {
                return;
            }

            domainsManager.AssignToGroup(
                device.NetHost.Address,
                GroupingIdsProvider.Instance.GetGroupingId(origin));
        }

        private void OnConfigurationAdded(object sender, ConfigurationEventArgs e)
        {
            AssignToGroup(e.Device, ConfiguredOrigin);
        }

        private void OnConfigurationUpdated(object sender, ConfigurationChangeEventArgs e)
        {
            // The old driver is moved out first, so if both sides are the same driver it ends in
            // the configured group.
            AssignToGroup(e.OldDevice, UnconfiguredOrigin);
            AssignToGroup(e.Device, ConfiguredOrigin);
        }

        private void OnConfigurationDeleted(object sender, ConfigurationEventArgs e)
        {
            AssignToGroup(e.Device, UnconfiguredOrigin);
        }
    }
}
