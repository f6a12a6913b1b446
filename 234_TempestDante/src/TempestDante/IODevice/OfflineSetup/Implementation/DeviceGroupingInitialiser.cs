/*
 * Keeps the domains manager's grouping in step with offline configuration events. A driver named
 * by an added or updated configuration is assigned to the online-origin group. A deleted or
 * replaced driver goes back to the offline-origin group. The driver's network address is the key,
 * and GroupingIdsProvider supplies the group id for each origin. The constructor subscribes to the
 * events and never unsubscribes, so the shared instance handles every later event.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IOfflineSetupInitComponent))]
    sealed class DeviceGroupingInitialiser : IOfflineSetupInitComponent
    {
        const DeviceOrigin OfflineOrigin = DeviceOrigin.Offline;
        const DeviceOrigin OnlineOrigin = DeviceOrigin.Online;

        readonly DomainsManager domainsManager;


        [ImportingConstructor]
        DeviceGroupingInitialiser(IConfiguresOfflineDevices offlineDevicesConfigurator)
        {
            domainsManager = CoreComponentsImporter.DomainsManager;

            offlineDevicesConfigurator.ConfigurationAdded += OnConfigurationAdded;
            offlineDevicesConfigurator.ConfigurationUpdated += OnConfigurationUpdated;
            offlineDevicesConfigurator.ConfigurationDeleted += OnConfigurationDeleted;
        }

        void AssignToGroup(DanteDeviceDriver device, DeviceOrigin origin)
        {
            if (device == null)
            {
                return;
            }

            domainsManager.AssignToGroup(device.NetHost.Address, GroupingIdsProvider.Instance.GetGroupingId(origin));
        }

        void OnConfigurationAdded(Object sender, ConfigurationEventArgs e)
        {
            AssignToGroup(e.Device, OnlineOrigin);
        }

        /// <summary>
        /// The old driver is moved first, so if the old and new drivers are the same one, it ends
        /// up in the online group.
        /// </summary>
        void OnConfigurationUpdated(Object sender, ConfigurationChangeEventArgs e)
        {
            AssignToGroup(e.OldDevice, OfflineOrigin);
            AssignToGroup(e.Device, OnlineOrigin);
        }

        void OnConfigurationDeleted(Object sender, ConfigurationEventArgs e)
        {
            AssignToGroup(e.Device, OfflineOrigin);
        }
    }
}
