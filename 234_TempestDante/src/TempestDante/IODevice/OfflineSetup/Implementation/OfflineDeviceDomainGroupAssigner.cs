/*
 * Keeps each device's domain group in DomainsManager in line with the offline configuration
 * events. A single shared MEF instance subscribes in its constructor to the added, updated and
 * deleted events of the configuration manager. Each handler maps the event to a DeviceOrigin and
 * assigns the device's network address to the grouping id that IProvidesGroupingIds returns for
 * that origin. An added device goes to the Offline group and a deleted one to the Previous group.
 * An update moves the old device to Previous and then the new device to Offline.
 */
using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary>
    /// Keeps the domain group assignments of offline device configurations in sync in <see cref="DomainsManager"/>.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IOfflineSetupInitComponent))]
    internal sealed class OfflineDeviceDomainGroupAssigner : IOfflineSetupInitComponent
    {
        /// <summary>
        /// Constructor for MEF.
        /// </summary>
        /// <param name="configurationManager"></param>
        /// <param name="groupingIds"></param>
        /// <param name="domains"></param>
        [ImportingConstructor]
        private OfflineDeviceDomainGroupAssigner(IConfiguresOfflineDevices configurationManager, IProvidesGroupingIds groupingIds, DomainsManager domains)
        {
            groupIdsSource = groupingIds;
            domainsManager = domains;

            configurationManager.ConfigurationAdded += _configurationManager_ConfigurationAdded;
            configurationManager.ConfigurationUpdated += _configurationManager_ConfigurationUpdated;
            configurationManager.ConfigurationDeleted += _configurationManager_ConfigurationDeleted;
        }

        private void UpdateDeviceDomainGroup(DanteDeviceDriver device, DeviceOrigin origin)
        {
            // Events can carry no device, for example an update whose old or new side is empty, so
            // a null device simply leaves the groups unchanged.
            if (device == null) return;
            domainsManager.AssignToGroup(device.NetHost.Address, groupIdsSource.GetGroupingId(origin));
        }

        /// <summary>
        /// These two origins are the only group targets this class uses.
        /// </summary>
        private const DeviceOrigin addedOrigin = DeviceOrigin.Offline;
        private const DeviceOrigin deletedOrigin = DeviceOrigin.Previous;

        private readonly IProvidesGroupingIds groupIdsSource;
        private readonly DomainsManager domainsManager;

        private void _configurationManager_ConfigurationAdded(object sender, ConfigurationEventArgs e)
        {
            UpdateDeviceDomainGroup(e.Device, addedOrigin);
        }

        private void _configurationManager_ConfigurationUpdated(object sender, ConfigurationChangeEventArgs e)
        {
            // The old device is regrouped before the new one. If both events name the same
            // address, the final assignment is Offline.
            UpdateDeviceDomainGroup(e.OldDevice, deletedOrigin);
            UpdateDeviceDomainGroup(e.Device, addedOrigin);
        }

        private void _configurationManager_ConfigurationDeleted(object sender, ConfigurationEventArgs e)
        {
            UpdateDeviceDomainGroup(e.Device, deletedOrigin);
        }
    }
}
