/*
 * Keeps each Dante device's domain group in step with the offline configurations. Devices whose
 * configuration is added go to the online-origin grouping. On an update, the old device goes to
 * the offline-origin grouping and the new device to the online one. Devices whose configuration is
 * deleted go to the offline grouping. Each grouping ID comes from GroupingIdsProvider for the
 * given origin, and the device is found by its network host address.
 */
using System.ComponentModel.Composition;

using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
    [Export(typeof(IOfflineSetupInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ProjectDictionaryToolboxSite : IOfflineSetupInitComponent
    {
        private const DeviceOrigin OnlineOrigin = DeviceOrigin.OnlineDevice;
        private const DeviceOrigin OfflineOrigin = DeviceOrigin.OfflineDevice;

        private readonly SolraLor.Domains.DomainsManager domainsManager;

        [ImportingConstructor]
        private ProjectDictionaryToolboxSite(IConfiguresOfflineDevices offlineDevices)
        {
            // The domains manager comes from the static CoreComponentsImporter, not from the
            // constructor's imports, so it must be available when this part is created.
            domainsManager = CoreComponentsImporter.DomainsManager;
            offlineDevices.ConfigurationAdded += OnConfigurationAdded;
            offlineDevices.ConfigurationUpdated += OnConfigurationUpdated;
            offlineDevices.ConfigurationDeleted += OnConfigurationDeleted;
        }

        private void AssignToGroup(DanteDeviceDriver device, DeviceOrigin origin)
        {
            // Null devices are skipped. For example, an update with no old device only puts the
            // new device in the online grouping.
            if (device == null)
            {
                return;
            }

            domainsManager.AssignToGroup(device.NetHost.Address, GroupingIdsProvider.Instance.GetGroupingId(origin));
        }

        private void OnConfigurationAdded(object sender, ConfigurationEventArgs e)
        {
            AssignToGroup(e.Device, DeviceOrigin.OnlineDevice);
        }

        private void OnConfigurationUpdated(object sender, ConfigurationChangeEventArgs e)
        {
            AssignToGroup(e.OldDevice, DeviceOrigin.OfflineDevice);

            AssignToGroup(e.Device, DeviceOrigin.OnlineDevice);
        }

        private void OnConfigurationDeleted(object sender, ConfigurationEventArgs e)
        {
            AssignToGroup(e.Device, DeviceOrigin.OfflineDevice);
        }

    }
}
