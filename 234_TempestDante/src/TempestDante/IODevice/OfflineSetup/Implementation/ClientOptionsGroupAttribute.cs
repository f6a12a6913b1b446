/*
 * Keeps a table of offline device configurations keyed by a ushort uid, each linked to a
 * DanteDeviceDriver, and keeps that table in step with the DevicesHost hosted-device list. Public
 * operations change the table inside a write block on a non-recursive ReaderWriterLockSlim and
 * raise their added, deleted, updated, properties-changed and collection-changed events only after
 * that block ends. Every re-link of a configuration to another driver goes through
 * SwapDeviceDriver, which marks the configuration so its own IsNetworkedChanged notifications are
 * not relayed during the swap. Reconfigure, reassign, deassign and delete pass the driver they
 * unlink to PurgeIfOffline. Host events drive the rest: a removed hosted driver has its
 * configuration given a replacement driver or deleted, and a hosted driver that tries to take an
 * offline device's name is reassigned to that configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.RoutingEngine.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Destruction;
using PRIRORA.UtilsLib;
using Debug = System.Diagnostics.Debug;
using System.Diagnostics;
using System.ComponentModel.Composition;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

    /// <summary>
    /// Shared creation policy gives one instance per MEF container, so all importers see the same
    /// table and events; it is exported both under IConfiguresOfflineDevices and under its own
    /// type.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IConfiguresOfflineDevices))]
    [Export]
    internal sealed class ClientOptionsGroupAttribute : IConfiguresOfflineDevices
    {
        /// <summary>
        /// Trace source used for warnings about failed replacements and refused reconfigurations,
        /// and for information messages when offline drivers are purged.
        /// </summary>
        static readonly SeverityTraceSource Log =
            new SeverityTraceSource("TempestDante.IODevice.OfflineSetup.Implementation.ConfigurationContainer",
                                    SourceLevels.Information);

        /// <summary>
        /// Factory whose AttachConnection creates replacement drivers from a classification or from
        /// full settings; a null result is treated as failure by every caller.
        /// </summary>
        private readonly ActionLoaderGroupAttribute DriverFactory;

        /// <summary>
        /// NoRecursion means a thread already holding this lock cannot take it again; events are
        /// raised after the lock block so handlers that call back into this class do not re-enter
        /// it on the same thread.
        /// </summary>
        private readonly ReaderWriterLockSlim ConfigurationsLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
        /// <summary>
        /// Maps each configuration uid to its configuration; every read or write of it happens
        /// while ConfigurationsLock is held.
        /// </summary>
        private readonly Dictionary<ushort, NodeStreamGroupAttribute> Configurations = new Dictionary<ushort, NodeStreamGroupAttribute>();

        private readonly Purger DevicePurger;

        /// <summary>
        /// Subscribes to the DevicesHost singleton, so configurations react to hosted drivers being
        /// added or removed for as long as this instance lives.
        /// </summary>
        [ImportingConstructor]
        private ClientOptionsGroupAttribute(ActionLoaderGroupAttribute driverFactory, Purger purger)
        {
            DriverFactory = driverFactory;
            DevicePurger = purger;

            DevicesHost.Instance.HostedDevices.RemovedDevice += OnHostedDeviceRemoved;
            DevicesHost.Instance.HostedDevices.AddedDevice += OnHostedDeviceAdded;
        }

        /// <summary>
        /// Set only for the duration of a SwapDeviceDriver call, which always runs inside the write
        /// lock, so at most one configuration is marked at a time.
        /// </summary>
        private ISpecifiesOfflineDevice ConfigurationUndergoingReassignment { get; set; }

        #region Implementation of IConfiguresOfflineDevices

        /// <summary>
        /// Links a hosted driver to a new configuration under the lowest free uid. Throws if the
        /// driver is not hosted and returns null if the driver already has a configuration; events
        /// fire only when an entry was created.
        /// </summary>
        public ISpecifiesOfflineDevice AddDanteDevice(DanteDeviceDriver danteDeviceDriver,
                                                      bool? overrideHasEverBeenBrowsed)
        {
            ushort uid;
            NodeStreamGroupAttribute configuration;

            // Synchronize from here
            using (ConfigurationsLock.Write())
            {
                // Checked inside the lock so the hosting check, duplicate check and insert form a
                // single step.
                if (!DevicesHost.Instance.HostedDevices.Contains(danteDeviceDriver))
                    throw new ArgumentException("Dante device is not hosted", "danteDeviceDriver");

                // FindConfiguration compares LinkedDevice, so each driver appears in at most one
                // configuration added through this method.
                if (FindConfiguration(danteDeviceDriver) != null)
                    // An entry already exists, so do nothing.
                    return null;

                // FreeUid is read under the write lock, so two concurrent adds cannot take the
                // same uid.
                uid = FreeUid;

                configuration = new NodeStreamGroupAttribute(uid,
                                                             danteDeviceDriver, overrideHasEverBeenBrowsed);
                // Relays the configuration's networked-state changes as
                // ConfigurationPropertiesChanged, except during a swap.
                configuration.IsNetworkedChanged += OnIsNetworkedChanged;
                Configurations[uid] = configuration;
            }
            // Synchronize until here

            OnConfigurationAdded(new ConfigurationEventArgs(uid, danteDeviceDriver));
            OnConfigurationCollectionChanged();

            return configuration;
        }

        public event EventHandler<ConfigurationEventArgs> ConfigurationAdded;

        /// <summary>
        /// Copies the delegate first so a handler removed on another thread between the null check
        /// and the call cannot cause a null invocation.
        /// </summary>
        private void OnConfigurationAdded(ConfigurationEventArgs e)
        {
            var temp = ConfigurationAdded;
            if (temp != null)
                temp(this, e);
        }

        /// <summary>
        /// Called when a hosted driver goes away. The configuration survives with a fresh driver of
        /// the same classification if one can be created; otherwise it is removed and disposed.
        /// Returns false when the driver had no configuration or the swap failed, leaving the table
        /// unchanged.
        /// </summary>
        public bool RemoveDanteDevice(DanteDeviceDriver danteDeviceDriver)
        {
            NodeStreamGroupAttribute configuration;
            bool deleted = false;

            using (ConfigurationsLock.Write())
            {
                // Get the configuration, returning false if it doesn't exist
                configuration = FindConfiguration(danteDeviceDriver);
                if (configuration == null)
                    return false; /* Indicate failure */

                // Try to get a new device driver for the same classification
                var offlineDevice = DriverFactory.AttachConnection(danteDeviceDriver.Classification);
                // Only this branch removes the entry, so only it raises deleted and collection
                // events; a successful swap raises an update instead.
                if (offlineDevice == null)
                {
                    // No replacement device driver could be created, so the
                    // configuration is deleted.
                    Log.TraceEvent(TraceEventType.Warning, 0, "Failed to replace Dante device ({0}) undergoing removal from offline setup; deleting {1}.", danteDeviceDriver, configuration);
                    Configurations.Remove(configuration.Uid);
                    configuration.Dispose();
                    deleted = true;
                }
                else
                {
                    // Substitute the new device driver for the removed
                    // Dante device.
                    if (!SwapDeviceDriver(configuration, offlineDevice, false))
                        return false;
                }
            }

            // After a swap, LinkedDevice is the new placeholder driver. If the setup was deleted
            // instead, delete and collection events are raised.
            if (deleted)
            {
                OnConfigurationDeleted(new ConfigurationEventArgs(configuration.Uid, danteDeviceDriver));
                OnConfigurationCollectionChanged();
                return true;
            }
            // LinkedDevice now holds the replacement driver, reported as the new device with the
            // removed driver as the previous one.
            OnConfigurationUpdated(new ConfigurationChangeEventArgs(configuration.Uid, configuration.LinkedDevice, danteDeviceDriver));

            return true;
        }

        /// <summary>
        /// Builds a fresh driver for the classification and registers it through AddDanteDevice;
        /// returns null if the factory yields nothing.
        /// </summary>
        public ISpecifiesOfflineDevice CreateConfiguration(DanteDeviceClassification danteDeviceClassification)
        {
            // Create the device driver
            var deviceDriver = DriverFactory.AttachConnection(danteDeviceClassification);
            if (deviceDriver == null)
                // The device group could not be found, so return null
                return null;

            return AddDanteDevice(deviceDriver, null);
        }

        /// <summary>
        /// Replaces the driver of an offline, non-networked configuration with a new driver
        /// carrying the same name and classification but the given capabilities. Returns false and
        /// leaves the configuration as it was when the uid is unknown, the configuration is
        /// networked, the driver is missing or online, or creation or swap fails.
        /// </summary>
        public bool Reconfigure(ushort configUid,
                                Capabilities capabilities)
        {
            DanteDeviceDriver offlineDevice, hostedDevice;
            DanteDeviceSettings settings;
            bool swapped;

            using (ConfigurationsLock.Write())
            {
                var configuration = DictionaryHelperFunctions.TryGetValueOrDefault(Configurations, configUid,
                                                                                             (NodeStreamGroupAttribute)null);
                if (configuration == null)
                    // The configuration uid doesn't exist, so do nothing.
                    return false;

                // Networked configurations follow a real device, so their capabilities are not
                // altered here.
                if (configuration.IsNetworked)
                    // It is a networked Dante device, so don't reconfigure it.
                    return false;

                hostedDevice = configuration.LinkedDevice; // This will be removed if successful

                // Refuse to reconfigure online devices
                if (hostedDevice == null || hostedDevice.IsOnline)
                {
                    Log.TraceEvent(TraceEventType.Warning, 0, "Aborting reconfiguration of {0} with [{1}] because the device is online.", hostedDevice, capabilities);
                    return false;
                }

                // The old name and classification are captured before the rename below, so the new
                // driver receives the real name and the old one can be given it back on failure.
                settings = new DanteDeviceSettings
                {
                    Name = hostedDevice.Name,
                    Classification = hostedDevice.Classification,
                    Capabilities = capabilities
                };

                // Swap the device driver with an Unconfigured one to retain any existing connections in the device host.
                hostedDevice.Name = "Unconfigured";

                // The old driver is renamed before this call and keeps that name until the swap
                // result is known.
                offlineDevice = DriverFactory.AttachConnection(settings);
                if (offlineDevice == null)
                {
                    // Restores the name since no new driver exists to take over.
                    hostedDevice.Name = settings.Name;
                    return false;
                }
                swapped = SwapDeviceDriver(configuration, offlineDevice, false);
            }

            // The new driver holds the name, so it is purged, outside the lock, before the old
            // driver takes the name back.
            if (!swapped)
            {
                // The unused new driver, still holding the name, is purged first when offline so
                // the old driver can take the name back.
                PurgeIfOffline(offlineDevice);
                hostedDevice.Name = settings.Name;
                return false;
            }

            OnConfigurationUpdated(new ConfigurationChangeEventArgs(configUid, offlineDevice, hostedDevice));
            // The replaced driver is offline by the earlier check, so this normally purges it.
            PurgeIfOffline(hostedDevice);

            return true;
        }

        public event EventHandler<ConfigurationEventArgs> ConfigurationDeleted;

        private void OnConfigurationDeleted(ConfigurationEventArgs e)
        {
            var temp = ConfigurationDeleted;
            if (temp != null)
                temp(this, e);
        }

        /// <summary>
        /// Links an existing configuration to a given driver, passing that driver's HasBeenBrowsed
        /// value to the swap. Returns false when the uid is unknown or the swap fails, in which
        /// case nothing is purged or reported.
        /// </summary>
        public bool ReassignConfiguration(ushort configUid,
                                          DanteDeviceDriver danteDeviceDriver)
        {
            DanteDeviceDriver previousDevice;

            using (ConfigurationsLock.Write())
            {
                // Get the configuration, returning false if it doesn't exist
                var data = DictionaryHelperFunctions.TryGetValueOrDefault(Configurations, configUid,
                                                                                    (NodeStreamGroupAttribute)null);
                if (data == null)
                    // The configuration does not exist, so do nothing.
                    return false;

                previousDevice = data.LinkedDevice; // This will be removed if successful

                if (!SwapDeviceDriver(data, danteDeviceDriver, danteDeviceDriver.HasBeenBrowsed))
                    return false;
            }

            OnConfigurationUpdated(new ConfigurationChangeEventArgs(configUid, danteDeviceDriver, previousDevice));
            // Purged only after the update event, so handlers still see the previous driver before
            // it goes away.
            PurgeIfOffline(previousDevice);

            return true;
        }

        /// <summary>
        /// Detaches a configuration from its current driver by swapping in a fresh driver of the
        /// same classification, then purges the old driver if it is offline.
        /// </summary>
        public bool DeassignConfiguration(ushort configUid)
        {
            DanteDeviceDriver previousDevice, offlineDevice;

            using (ConfigurationsLock.Write())
            {
                // Get the configuration, returning false if it doesn't exist
                var data = DictionaryHelperFunctions.TryGetValueOrDefault(Configurations, configUid,
                                                                                    (NodeStreamGroupAttribute)null);
                if (data == null)
                    // The configuration does not exist, so do nothing.
                    return false;

                previousDevice = data.LinkedDevice; // This will be removed if successful

                // Try to get a new device driver for the same classification
                offlineDevice = DriverFactory.AttachConnection(previousDevice.Classification);
                // No placeholder could be made, so the configuration keeps its current driver.
                if (offlineDevice == null)
                    return false;

                if (!SwapDeviceDriver(data, offlineDevice, false))
                    return false;
            }

            OnConfigurationUpdated(new ConfigurationChangeEventArgs(configUid, offlineDevice, previousDevice));
            PurgeIfOffline(previousDevice);

            return true;
        }

        public event EventHandler<ConfigurationEventArgs> ConfigurationPropertiesChanged;

        private void OnConfigurationPropertiesChanged(ConfigurationEventArgs e)
        {
            var temp = ConfigurationPropertiesChanged;
            if (temp != null)
                temp(this, e);
        }

        /// <summary>
        /// Removes every configuration in one write block, then raises one deleted event per entry
        /// and a single collection event, skipped when nothing was removed.
        /// </summary>
        public void DeleteAllConfigurations()
        {
            var dictionary = new Dictionary<ushort, DanteDeviceDriver>();

            using (ConfigurationsLock.Write())
            {
                // The keys are copied because TryRemoveConfiguration removes from the dictionary,
                // which would invalidate a live enumeration of Keys.
                foreach (var key in Configurations.Keys.ToArray())
                {
                    DanteDeviceDriver removedDevice;
                    if (TryRemoveConfiguration(key, out removedDevice))
                        dictionary.Add(key, removedDevice);
                }
            }

            if (dictionary.Count == 0)
                return;

            foreach (var configUid in dictionary)
                NotifyConfigurationDeleted(configUid.Key, configUid.Value);

            OnConfigurationCollectionChanged();
        }

        /// <summary>
        /// Removes one configuration by uid; returns false and raises nothing when the uid is
        /// unknown.
        /// </summary>
        public bool DeleteConfiguration(ushort configUid)
        {
            DanteDeviceDriver deviceDrive;

            using (ConfigurationsLock.Write())
            {
                if (!TryRemoveConfiguration(configUid, out deviceDrive))
                    return false;
            }

            NotifyConfigurationDeleted(configUid, deviceDrive);
            OnConfigurationCollectionChanged();

            return true;
        }

        /// <summary>
        /// Returns a snapshot array, so callers can enumerate it after the read lock is released
        /// while the table keeps changing.
        /// </summary>
        public ISpecifiesOfflineDevice[] AllOfflineDeviceConfigurations
        {
            get
            {
                using (ConfigurationsLock.Read())
                    return Configurations.Values.ToArray<ISpecifiesOfflineDevice>();
            }
        }

        /// <summary>
        /// Looks up the configuration linked to a driver, returning null when there is none.
        /// </summary>
        public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(DanteDeviceDriver danteDeviceDriver)
        {
            ISpecifiesOfflineDevice configuration;

            using (ConfigurationsLock.Read())
                configuration = FindConfiguration(danteDeviceDriver);

            return configuration;
        }

        #endregion

        #region Implementation of IOfflineDeviceListProvider

        public event EventHandler<ConfigurationChangeEventArgs> ConfigurationUpdated;

        private void OnConfigurationUpdated(ConfigurationChangeEventArgs e)
        {
            var temp = ConfigurationUpdated;
            if (temp != null)
                temp(this, e);
        }

        /// <summary>
        /// Looks up by uid under the read lock, returning null for an unknown uid.
        /// </summary>
        public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(ushort configUid)
        {
            ISpecifiesOfflineDevice configuration;

            using (ConfigurationsLock.Read())
                configuration = DictionaryHelperFunctions.TryGetValueOrDefault(Configurations, configUid,
                                                                                         (NodeStreamGroupAttribute)null);

            return configuration;
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Linear scan returning the first configuration whose LinkedDevice equals the driver, or
        /// null; callers must hold ConfigurationsLock.
        /// </summary>
        private NodeStreamGroupAttribute FindConfiguration(DanteDeviceDriver deviceDriver)
        {
            return Configurations.Values
                .FirstOrDefault(configuration => configuration.LinkedDevice == deviceDriver);
        }

        /// <summary>
        /// Swaps the configuration to the new device driver
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="deviceDriver"></param>
        /// <param name="hasBeenBrowsed"></param>
        /// <returns></returns>
        private bool SwapDeviceDriver(NodeStreamGroupAttribute configuration,
                                            DanteDeviceDriver deviceDriver,
                                            bool? hasBeenBrowsed = null)
        {
            // Marks the configuration so OnIsNetworkedChanged ignores notifications it raises
            // while changing driver; the finally clears the mark even when AllocateXmlFile throws.
            ConfigurationUndergoingReassignment = configuration;
            try
            {
                return configuration.AllocateXmlFile(deviceDriver, hasBeenBrowsed);
            }
            finally
            {
                ConfigurationUndergoingReassignment = null;
            }
        }

        /// <summary>
        /// Detaches, disposes and removes one entry, returning its last driver for the caller's
        /// notifications; callers must hold the write lock and raise events after releasing it.
        /// </summary>
        private bool TryRemoveConfiguration(ushort configUid,
                                        out DanteDeviceDriver deviceDrive)
        {
            deviceDrive = null;

            var configuration = DictionaryHelperFunctions.TryGetValueOrDefault(Configurations, configUid,
                                                                                         (NodeStreamGroupAttribute)null);
            if (configuration == null)
                return false;

            deviceDrive = configuration.LinkedDevice; // Remember the Dante device

            // Unsubscribed before disposal so the disposed configuration can no longer raise
            // property-change events through this class.
            configuration.IsNetworkedChanged -= OnIsNetworkedChanged;
            configuration.Dispose();

            Configurations.Remove(configUid);
            return true;
        }

        /// <summary>
        /// Reports the deletion before purging, so handlers receive the driver while it still
        /// exists.
        /// </summary>
        private void NotifyConfigurationDeleted(ushort configUid,
                                       DanteDeviceDriver deviceDrive)
        {
            OnConfigurationDeleted(new ConfigurationEventArgs(configUid, deviceDrive));
            PurgeIfOffline(deviceDrive);
        }

        /// <summary>
        /// Online drivers are left alone; only drivers that are not online are purged.
        /// </summary>
        private void PurgeIfOffline(DanteDeviceDriver deviceDrive)
        {
            if (deviceDrive.IsOnline)
                return;

            Log.TraceEvent(TraceEventType.Information, 0, "Automatically purging Dante device {0} because it is not online.", deviceDrive);
            DevicePurger.PurgeDevice(deviceDrive);
        }

        // Fired when a Dante device is removed from the DevicesHost.HostedDevices
        private void OnHostedDeviceRemoved(object sender, DeviceEventArgs e)
        {
            // The rename listener added in OnHostedDeviceAdded is removed first, so a removed
            // driver no longer triggers reassignment.
            var danteDevice = e.DeviceDriver as DanteDeviceDriver;
            if (danteDevice != null)
                danteDevice.AttemptedRenameToOfflineDevice -= OnAttemptedRenameToOfflineDevice;

            if (danteDevice != null)
                RemoveDanteDevice(danteDevice);
        }

        // Fired by DevicesHost when a Dante device is added to the host list.
        private void OnHostedDeviceAdded(object sender, DeviceEventArgs e)
        {
            // Non-Dante drivers are ignored; Dante drivers get the rename listener handled by
            // OnAttemptedRenameToOfflineDevice.
            var danteDevice = e.DeviceDriver as DanteDeviceDriver;
            if (danteDevice != null)
                danteDevice.AttemptedRenameToOfflineDevice += OnAttemptedRenameToOfflineDevice; // Listen for when it attempts to rename to an offline device
        }
        #endregion

        /// <summary>
        /// Forwards a configuration's networked-state change as ConfigurationPropertiesChanged,
        /// except when that configuration is the one being swapped, so a swap produces only its
        /// update event.
        /// </summary>
        private void OnIsNetworkedChanged(object sender, ConfigurationEventArgs e)
        {
            if (ReferenceEquals(ConfigurationUndergoingReassignment, sender))
                return;

            OnConfigurationPropertiesChanged(e);
        }

        public event EventHandler ConfigurationCollectionChanged;

        private void OnConfigurationCollectionChanged()
        {
            var temp = ConfigurationCollectionChanged;
            if (temp != null)
                temp(this, EventArgs.Empty);
        }

        /// <summary>
        /// Increments until we find a unique virtual device index.
        /// </summary>
        private ushort FreeUid
        {
            // Tries uids 0 through 65534 in order and returns the first one not in use; with uids
            // 0, 1 and 3 taken it returns 2. First throws InvalidOperationException if every uid
            // in that range is taken.
            get { return Enumerable.Range(0, ushort.MaxValue).Select(index => (ushort)index).First(IsUidFree); }
        }

        /// <summary>
        /// Callers must hold ConfigurationsLock.
        /// </summary>
        private bool IsUidFree(ushort uid)
        {
            return (!Configurations.ContainsKey(uid));
        }

        /// <summary>
        /// Handles a hosted driver trying to take the name of another driver. If that target backs
        /// a configuration, the configuration is reassigned to the renaming driver so existing
        /// connections are kept; otherwise the target is purged if it is not online.
        /// </summary>
        private void OnAttemptedRenameToOfflineDevice(object sender, NameClashEventArgs e)
        {
            var offlineDevice = (DanteDeviceDriver)e.Target;

            NodeStreamGroupAttribute configuration;
            // Only the read lock is held here and it is released before ReassignConfiguration,
            // because a non-recursive lock cannot move from read to write on the same thread.
            using (ConfigurationsLock.Read())
                configuration = FindConfiguration(offlineDevice);
            if (configuration != null)
            {
                // Offline device exists. Swap the Dante device so we preserve all the connections to this device.
                var hostedDevice = (DanteDeviceDriver)sender;

                Log.TraceEvent(TraceEventType.Warning, 0, "Handling attempt to rename Dante device {0} to {1}. Since {1} is offline, it will reconfigured to use {0} as its actual device driver.", hostedDevice.Name, offlineDevice.Name);
                // Returns false and changes nothing when the configuration was deleted after the
                // read lock was released.
                ReassignConfiguration(configuration.Uid, hostedDevice);
            }
            else
                PurgeIfOffline(offlineDevice);
        }
    }
}
