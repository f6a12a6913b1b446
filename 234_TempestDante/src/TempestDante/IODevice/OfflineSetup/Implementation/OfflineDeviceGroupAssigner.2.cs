/*
 * Keeps domain grouping in step with offline configuration events: a driver that gains a
 * configuration is put in the network-origin group, and one that loses it moves to the
 * offline-origin group. It subscribes in its constructor, so it acts from the moment the
 * composition container creates it as a shared init component.
 */
using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    [Export(typeof(IOfflineSetupInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class OfflineDeviceGroupAssigner : IOfflineSetupInitComponent
    {
        private const DeviceOrigin NetworkOrigin = DeviceOrigin.Network;
        private const DeviceOrigin OfflineOrigin = DeviceOrigin.Offline;
        private readonly DomainsManager domainsManager;

        [ImportingConstructor]
        private OfflineDeviceGroupAssigner(IConfiguresOfflineDevices offlineDevicesConfigurator)
        {
            domainsManager = PRIRORA.SolraLor.CoreComponentsImporter.DomainsManager;
            offlineDevicesConfigurator.ConfigurationAdded += OnConfigurationAdded;
            offlineDevicesConfigurator.ConfigurationUpdated += OnConfigurationUpdated;
            offlineDevicesConfigurator.ConfigurationDeleted += OnConfigurationDeleted;
        }

        private void AssignToGroup(DanteDeviceDriver device, DeviceOrigin origin)
        {
            // A null driver on either side of an event is skipped rather than grouped.
            if (device == null)
            {
                return;
            }
            // Grouping is by the driver's network address, and the group id comes from the shared
            // GroupingIdsProvider for the given origin.
            domainsManager.AssignToGroup(device.NetHost.Address, GroupingIdsProvider.Instance.GetGroupingId(origin));
        }

        private void OnConfigurationAdded(object sender, ConfigurationEventArgs e)
        {
            AssignToGroup(e.Device, NetworkOrigin);
        }

        private void OnConfigurationUpdated(object sender, ConfigurationChangeEventArgs e)
        {
            // The old driver is regrouped first; if old and new are the same driver, it is moved
            // to the offline group and then back, ending in the network group.
            AssignToGroup(e.OldDevice, OfflineOrigin);
            AssignToGroup(e.Device, NetworkOrigin);
        }

        private void OnConfigurationDeleted(object sender, ConfigurationEventArgs e)
        {
            AssignToGroup(e.Device, OfflineOrigin);
        }
    }
}
