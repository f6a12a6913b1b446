/*
 * Keeps the offline-setup configurations, each a MemoryEditorConditionSet stored under a ushort
 * uid and linked to one DanteDeviceDriver, and moves that link between real hosted devices and
 * sample devices obtained from ActivatorQueueConditionSet. Every change to the dictionary happens
 * under the write lock; the configuration events are raised only after the lock is released, so
 * handlers can call back into this object. Drivers that lose their last link are handed to the
 * Purger when they are offline. Host add and remove events, plus each driver's rename-clash event,
 * drive relinking without any caller asking for it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Destruction;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.UtilsLib;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary>
    /// MEF creates a single shared instance, exported both as IConfiguresOfflineDevices and as its
    /// own type, so every importer sees the same configuration dictionary.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IConfiguresOfflineDevices))]
    [Export]
    internal sealed class SelectionInvokerConditionSet : IConfiguresOfflineDevices
    {
        /// <summary>
        /// Supplies replacement sample drivers through DeleteStore, either by classification or by
        /// full device settings; a null result means no driver could be supplied.
        /// </summary>
        private readonly ActivatorQueueConditionSet sampleDevicesCreator;
        private readonly Purger purger;
        /// <summary>
        /// With NoRecursion, a thread that already holds this lock and tries to take it again
        /// throws LockRecursionException, which is why no event is raised while the lock is held.
        /// </summary>
        private readonly ReaderWriterLockSlim configurationsLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
        /// <summary>
        /// Uids are reused: NextFreeConfigUid always picks the lowest uid not present, so a deleted
        /// configuration's uid goes to the next one added.
        /// </summary>
        private readonly Dictionary<ushort, MemoryEditorConditionSet> configurations = new Dictionary<ushort, MemoryEditorConditionSet>();
        /// <summary>
        /// Non-null only for the duration of TryReassign, letting OnIsNetworkedChanged drop
        /// IsNetworkedChanged notifications caused by the relink itself.
        /// </summary>
        private ISpecifiesOfflineDevice configurationUndergoingReassignment;

        [ImportingConstructor]
        private SelectionInvokerConditionSet(ActivatorQueueConditionSet sampleDevicesCreator, Purger purger)
        {
            this.sampleDevicesCreator = sampleDevicesCreator;
            this.purger = purger;
            // A device leaving the host is routed to RemoveDanteDevice, and a device joining it
            // gets the rename-clash handler attached.
            PRIRORA.TempestDante.IODevice.DevicesHost.Instance.HostedDevices.RemovedDevice += OnDeviceRemoved;
            PRIRORA.TempestDante.IODevice.DevicesHost.Instance.HostedDevices.AddedDevice += OnDeviceAdded;
        }

        /// <summary>
        /// Events at Information level or more severe are emitted; the Warning traces below report
        /// aborted or degraded operations.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("TempestDante.IODevice.OfflineSetup.Implementation.ConfigurationContainer", SourceLevels.Information);

        private ISpecifiesOfflineDevice ConfigurationUndergoingReassignment { get => configurationUndergoingReassignment; set => configurationUndergoingReassignment = value; }

        /// <summary>
        /// Returns null when the driver already has a configuration, so a duplicate add changes
        /// nothing and raises nothing. Throws ArgumentException when the host does not hold the
        /// driver, before anything is allocated. On success the new container is already in the
        /// dictionary when ConfigurationAdded fires.
        /// </summary>
        public ISpecifiesOfflineDevice AddDanteDevice(DanteDeviceDriver danteDeviceDriver, bool? overrideHasEverBeenBrowsed)
        {
            // Configuration association must be made while handling lock
            // to prevent interleaving of configuration handling with device
            // handling.
            ushort configUid;
            MemoryEditorConditionSet configurationContainer;
            using (configurationsLock.Write())
            {
                if (!PRIRORA.TempestDante.IODevice.DevicesHost.Instance.HostedDevices.Contains(danteDeviceDriver))
                    throw new ArgumentException("Dante device is not hosted", nameof(danteDeviceDriver));

                if (FindConfiguration(danteDeviceDriver) != null)
                {
                    return null;
                }

                // Picks the lowest unused uid: with 0, 1 and 3 in use this yields 2.
                configUid = NextFreeConfigUid;
                configurationContainer = new MemoryEditorConditionSet(configUid, danteDeviceDriver, overrideHasEverBeenBrowsed);
                // Detached again in TryRemoveConfiguration and in the fallback of
                // RemoveDanteDevice before the container is disposed.
                configurationContainer.IsNetworkedChanged += OnIsNetworkedChanged;
                configurations[configUid] = configurationContainer;
            }

            // Raised after the using block so a handler that calls back into this object does not
            // re-enter the held write lock.
            OnConfigurationAdded(new ConfigurationEventArgs(configUid, danteDeviceDriver));
            OnConfigurationCollectionChanged();
            return configurationContainer;
        }

        /// <summary>
        /// Keeps the configuration alive by relinking it to a fresh sample device of the removed
        /// driver's classification. Returns false when the driver has no configuration or the
        /// relink fails. Only when no sample device can be had is the configuration deleted, which
        /// raises deletion events instead of an update.
        /// </summary>
        public bool RemoveDanteDevice(DanteDeviceDriver danteDeviceDriver)
        {
            MemoryEditorConditionSet configurationContainer;
            bool configurationDeleted = false;
            using (configurationsLock.Write())
            {
                configurationContainer = FindConfiguration(danteDeviceDriver);
                if (configurationContainer == null)
                {
                    return false;
                }

                var backupLinkedDevice = sampleDevicesCreator.DeleteStore(danteDeviceDriver.Classification);
                if (backupLinkedDevice == null)
                {
                    // Should not ever happen because sample devices creator
                    // always has an unlimited supply of sample devices.
                    traceSource.TraceEvent(TraceEventType.Warning, 0, "Failed to replace Dante device ({0}) undergoing removal from offline setup; deleting {1}.", danteDeviceDriver, configurationContainer);
                    // If no sample device can be obtained, the configuration is dropped. Its
                    // IsNetworkedChanged handler is detached first.
                    configurationContainer.IsNetworkedChanged -= OnIsNetworkedChanged;
                    configurations.Remove(configurationContainer.Uid);
                    configurationContainer.Dispose();
                    configurationDeleted = true;
                }
                else
                {
                    // Will always succeed because the configuration has been
                    // grabbed out of the dictionary by virtue of deassignment
                    // and a new linked device has been allocated from the
                    // sample device providers.
                    if (!TryReassign(configurationContainer, backupLinkedDevice, false))
                    {
                        return false;
                    }
                }
            }

            // A dropped configuration raises deletion events; a relinked one raises ConfigurationUpdated.
            if (configurationDeleted)
            {
                // The container is already disposed here, but its Uid is still read to identify
                // the deleted entry.
                OnConfigurationDeleted(new ConfigurationEventArgs(configurationContainer.Uid, danteDeviceDriver));
                OnConfigurationCollectionChanged();
                return true;
            }

            // Carries the uid, the new sample device now linked, and the removed driver it
            // replaced.
            OnConfigurationUpdated(new ConfigurationChangeEventArgs(configurationContainer.Uid, configurationContainer.LinkedDevice, danteDeviceDriver));
            return true;
        }

        /// <summary>
        /// Returns null when no sample driver exists for the classification. Otherwise the new
        /// driver goes through the interface's AddDanteDevice, which takes the write lock itself,
        /// so this method takes no lock.
        /// </summary>
        public ISpecifiesOfflineDevice CreateConfiguration(DanteDeviceClassification danteDeviceClassification)
        {
            var deviceDriver = sampleDevicesCreator.DeleteStore(danteDeviceClassification);
            if (deviceDriver == null)
            {
                return null;
            }

            return ((IConfiguresOfflineDevices)this).AddDanteDevice(deviceDriver);
        }

        /// <summary>
        /// Swaps the linked device for a sample device built with new capabilities but the same
        /// name and classification. It refuses configurations that are networked, unlinked or whose
        /// linked device is online, since the old device is purged after a successful swap. On
        /// every failure path the old device's name is put back.
        /// </summary>
        public bool Reconfigure(ushort configUid, Capabilities capabilities)
        {
            DanteDeviceDriver backupLinkedDevice, danteDeviceDriver;
            DanteDeviceSettings danteDeviceSettings;
            bool reassigned;
            using (configurationsLock.Write())
            {
                var configurationContainer = configurations.TryGetValueOrDefault(configUid);
                if (configurationContainer == null)
                {
                    return false;
                }

                if (configurationContainer.IsNetworked)
                {
                    return false;
                }

                backupLinkedDevice = configurationContainer.LinkedDevice;
                // A null linked device also ends here, so the trace can print an empty device.
                if (backupLinkedDevice == null || backupLinkedDevice.IsOnline)
                {
                    traceSource.TraceEvent(TraceEventType.Warning, 0, "Aborting reconfiguration of {0} with [{1}] because the device is online.", backupLinkedDevice, capabilities);
                    return false;
                }

                // Name is captured here before the rename below, so it is the value later restored
                // on failure.
                danteDeviceSettings = new DanteDeviceSettings()
                {
                    Name = backupLinkedDevice.Name,
                    Classification = backupLinkedDevice.Classification,
                    Capabilities = capabilities
                };

                // Assignment is *not* done from name hint in the device settings.
                // Instead, a name hint *must* be set first to the current device
                // name to force a new name to be assigned as a stand-in to avoid
                // potential conflict with the previously linked device. Invalid
                // previously-linked device names are something the end-user can
                // correct later by reconfiguring/reassigning the device.
                backupLinkedDevice.Name = "Unconfigured";
                // The settings still carry the original name as a hint, which the old device no
                // longer holds after the rename above.
                danteDeviceDriver = sampleDevicesCreator.DeleteStore(danteDeviceSettings);
                if (danteDeviceDriver == null)
                {
                    // No new device was created, so the original name can be returned straight
                    // away.
                    backupLinkedDevice.Name = danteDeviceSettings.Name;
                    return false;
                }

                reassigned = TryReassign(configurationContainer, danteDeviceDriver, false);
            }

            // The new sample device holds the name, so it is purged, outside the lock, before the
            // old device takes the name back.
            if (!reassigned)
            {
                // The new sample device holds the name, so it is purged before the old device
                // takes the name back.
                PurgeIfOffline(danteDeviceDriver);
                backupLinkedDevice.Name = danteDeviceSettings.Name;
                return false;
            }

            OnConfigurationUpdated(new ConfigurationChangeEventArgs(configUid, danteDeviceDriver, backupLinkedDevice));
            // The old device is no longer linked; it is purged only when offline, so a real online
            // device remains in the host.
            PurgeIfOffline(backupLinkedDevice);
            return true;
        }

        /// <summary>
        /// Links an arbitrary driver to an existing configuration, passing the driver's own
        /// HasBeenBrowsed value as the browsed override. Returns false for an unknown uid or a
        /// failed relink, with no event and no purge.
        /// </summary>
        public bool ReassignConfiguration(ushort configUid, DanteDeviceDriver danteDeviceDriver)
        {
            DanteDeviceDriver backupLinkedDevice;
            using (configurationsLock.Write())
            {
                var configurationContainer = configurations.TryGetValueOrDefault(configUid);
                if (configurationContainer == null)
                {
                    return false;
                }

                backupLinkedDevice = configurationContainer.LinkedDevice;
                if (!TryReassign(configurationContainer, danteDeviceDriver, danteDeviceDriver.HasBeenBrowsed))
                {
                    return false;
                }
            }

            // Carries the uid, the newly linked driver and the previously linked one.
            OnConfigurationUpdated(new ConfigurationChangeEventArgs(configUid, danteDeviceDriver, backupLinkedDevice));
            PurgeIfOffline(backupLinkedDevice);
            return true;
        }

        /// <summary>
        /// Replaces whatever the configuration is linked to with a fresh sample device of the same
        /// classification and a newly assigned name. The previously linked device is purged
        /// afterwards when offline.
        /// </summary>
        public bool DeassignConfiguration(ushort configUid)
        {
            DanteDeviceDriver backupLinkedDevice, danteDeviceDriver;
            using (configurationsLock.Write())
            {
                var configurationContainer = configurations.TryGetValueOrDefault(configUid);
                if (configurationContainer == null)
                {
                    return false;
                }

                backupLinkedDevice = configurationContainer.LinkedDevice;
                // Force device settings to *not* include a name hint to cause
                // the new device to be assigned a new name. The presumption is that
                // if you have purposefully deassigned the linked device as its
                // real device that you have either renamed the real device or
                // need the name changed.
                danteDeviceDriver = sampleDevicesCreator.DeleteStore(backupLinkedDevice.Classification);
                if (danteDeviceDriver == null)
                {
                    // Should not ever happen because sample devices creator
                    // always has an unlimited supply of sample devices.
                    return false;
                }

                if (!TryReassign(configurationContainer, danteDeviceDriver, false))
                {
                    return false;
                }
            }

            OnConfigurationUpdated(new ConfigurationChangeEventArgs(configUid, danteDeviceDriver, backupLinkedDevice));
            PurgeIfOffline(backupLinkedDevice);
            return true;
        }

        /// <summary>
        /// Removes, disposes and unhooks the configuration under the lock, then raises
        /// ConfigurationDeleted, purges its offline driver and raises
        /// ConfigurationCollectionChanged. An unknown uid returns false and raises nothing.
        /// </summary>
        public bool DeleteConfiguration(ushort configUid)
        {
            DanteDeviceDriver danteDeviceDriver;
            using (configurationsLock.Write())
            {
                if (!TryRemoveConfiguration(configUid, out danteDeviceDriver))
                {
                    return false;
                }
            }

            CompleteDeletion(configUid, danteDeviceDriver);
            OnConfigurationCollectionChanged();
            return true;
        }

        /// <summary>
        /// Gathers every removed uid and driver under one write lock, then raises one deletion
        /// event and one purge per entry, followed by a single collection-changed event. An empty
        /// dictionary raises nothing.
        /// </summary>
        public void DeleteAllConfigurations()
        {
            var danteDeviceDrivers = new Dictionary<ushort, DanteDeviceDriver>();
            using (configurationsLock.Write())
            {
                // The keys are copied to an array because TryRemoveConfiguration removes entries,
                // which would invalidate a live enumerator over the dictionary.
                foreach (var configUid in configurations.Keys.ToArray())
                {
                    DanteDeviceDriver danteDeviceDriver;
                    if (TryRemoveConfiguration(configUid, out danteDeviceDriver))
                    {
                        danteDeviceDrivers.Add(configUid, danteDeviceDriver);
                    }
                }
            }

            if (danteDeviceDrivers.Count == 0)
            {
                return;
            }

            foreach (var kvp in danteDeviceDrivers)
            {
                CompleteDeletion(kvp.Key, kvp.Value);
            }

            OnConfigurationCollectionChanged();
        }

        /// <summary>
        /// Raised only from AddDanteDevice, after the container is stored.
        /// </summary>
        public event EventHandler<ConfigurationEventArgs> ConfigurationAdded;

        private void OnConfigurationAdded(ConfigurationEventArgs args)
        {
            ConfigurationAdded?.Invoke(this, args);
        }

        public event EventHandler<ConfigurationEventArgs> ConfigurationDeleted;

        private void OnConfigurationDeleted(ConfigurationEventArgs args)
        {
            ConfigurationDeleted?.Invoke(this, args);
        }

        public event EventHandler<ConfigurationChangeEventArgs> ConfigurationUpdated;

        private void OnConfigurationUpdated(ConfigurationChangeEventArgs args)
        {
            ConfigurationUpdated?.Invoke(this, args);
        }

        /// <summary>
        /// Raised when a container's IsNetworked changes outside of TryReassign.
        /// </summary>
        public event EventHandler<ConfigurationEventArgs> ConfigurationPropertiesChanged;

        private void OnConfigurationPropertiesChanged(ConfigurationEventArgs args)
        {
            ConfigurationPropertiesChanged?.Invoke(this, args);
        }

        /// <summary>
        /// Raised after additions and deletions, not after a relink, which raises
        /// ConfigurationUpdated instead.
        /// </summary>
        public event EventHandler ConfigurationCollectionChanged;

        private void OnConfigurationCollectionChanged()
        {
            ConfigurationCollectionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns a snapshot taken under the read lock; later additions or deletions do not appear
        /// in an array already returned.
        /// </summary>
        public ISpecifiesOfflineDevice[] AllOfflineDeviceConfigurations
        {
            get
            {
                using (configurationsLock.Read())
                {
                    return configurations.Values.ToArray<ISpecifiesOfflineDevice>();
                }
            }
        }

        /// <summary>
        /// Null when the driver is not linked to any configuration.
        /// </summary>
        public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(DanteDeviceDriver danteDeviceDriver)
        {
            using (configurationsLock.Read())
            {
                return FindConfiguration(danteDeviceDriver);
            }
        }

        public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(ushort configUid)
        {
            using (configurationsLock.Read())
            {
                return configurations.TryGetValueOrDefault(configUid);
            }
        }

        /// <summary>
        /// Linear scan that compares each container's LinkedDevice to the driver with ==; the
        /// caller must already hold the lock. Returns the first match or null.
        /// </summary>
        private MemoryEditorConditionSet FindConfiguration(DanteDeviceDriver danteDeviceDriver)
        {
            return configurations.Values.FirstOrDefault(container => container.LinkedDevice == danteDeviceDriver);
        }

        /// <summary>
        /// The caller must hold the write lock. The finally block clears the marker even when
        /// GenerateProject throws, so later IsNetworkedChanged notifications are not suppressed by
        /// mistake.
        /// </summary>
        private bool TryReassign(MemoryEditorConditionSet configurationContainer, DanteDeviceDriver danteDeviceDriver, bool? overrideHasEverBeenBrowsed = default)
        {
            // Associated devices may attempt to cause side-effects resulting
            // in either a recursive removal of the device or a device update event.
            ConfigurationUndergoingReassignment = configurationContainer;
            try
            {
                return configurationContainer.GenerateProject(danteDeviceDriver, overrideHasEverBeenBrowsed);
            }
            finally
            {
                ConfigurationUndergoingReassignment = null;
            }
        }

        // Makes assumption that calling method has accquired writer lock.
        private bool TryRemoveConfiguration(ushort configUid, out DanteDeviceDriver danteDeviceDriver)
        {
            // Leaves the out value null whenever false is returned.
            danteDeviceDriver = null;

            var configurationContainer = configurations.TryGetValueOrDefault(configUid);
            if (configurationContainer == null)
            {
                return false;
            }

            danteDeviceDriver = configurationContainer.LinkedDevice;
            // Detached before Dispose so any notification raised while disposing does not reach
            // OnIsNetworkedChanged.
            configurationContainer.IsNetworkedChanged -= OnIsNetworkedChanged;
            configurationContainer.Dispose();
            configurations.Remove(configUid);
            return true;
        }

        /// <summary>
        /// The deletion event comes first, while the driver has not yet been purged.
        /// </summary>
        private void CompleteDeletion(ushort configUid, DanteDeviceDriver danteDeviceDriver)
        {
            OnConfigurationDeleted(new ConfigurationEventArgs(configUid, danteDeviceDriver));
            PurgeIfOffline(danteDeviceDriver);
        }

        /// <summary>
        /// Online drivers are left untouched; only offline ones are handed to the Purger, with an
        /// Information trace.
        /// </summary>
        private void PurgeIfOffline(DanteDeviceDriver danteDeviceDriver)
        {
            if (danteDeviceDriver.IsOnline)
            {
                return;
            }

            traceSource.TraceEvent(TraceEventType.Information, 0, "Automatically purging Dante device {0} because it is not online.", danteDeviceDriver);
            purger.PurgeDevice(danteDeviceDriver);
        }

        /// <summary>
        /// Range(0, ushort.MaxValue) yields 0 through 65534, so uid 65535 is never handed out. When
        /// all of those are taken, First throws InvalidOperationException. Reads the dictionary, so
        /// the write lock must be held.
        /// </summary>
        private ushort NextFreeConfigUid => Enumerable.Range(0, ushort.MaxValue).Select(configUid => (ushort)configUid).First(IsConfigUidFree);

        /// <summary>
        /// Unhooks the rename-clash handler, then relinks the driver's configuration, if any, to a
        /// sample device through RemoveDanteDevice.
        /// </summary>
        private void OnDeviceRemoved(object sender, DeviceEventArgs e)
        {
            if (e.DeviceDriver is DanteDeviceDriver danteDeviceDriver)
            {
                danteDeviceDriver.AttemptedRenameToOfflineDevice -= OnAttemptedRenameToOfflineDevice;
            }

            if (e.DeviceDriver is DanteDeviceDriver removedDanteDeviceDriver)
            {
                ((IConfiguresOfflineDevices)this).RemoveDanteDevice(removedDanteDeviceDriver);
            }
        }

        private void OnDeviceAdded(object sender, DeviceEventArgs e)
        {
            if (e.DeviceDriver is DanteDeviceDriver danteDeviceDriver)
            {
                danteDeviceDriver.AttemptedRenameToOfflineDevice += OnAttemptedRenameToOfflineDevice;
            }
        }

        /// <summary>
        /// sender is compared by reference with the container being relinked, so only its own
        /// notifications during TryReassign are dropped.
        /// </summary>
        private void OnIsNetworkedChanged(object sender, ConfigurationEventArgs e)
        {
            if (ConfigurationUndergoingReassignment == sender)
            {
                return;
            }

            OnConfigurationPropertiesChanged(e);
        }

        /// <summary>
        /// sender is the driver trying to take the name; e.Target is the offline driver that holds
        /// it. A configured target has its configuration moved to the sender, and the target is
        /// then purged if offline. An unconfigured target is purged directly when offline.
        /// </summary>
        private void OnAttemptedRenameToOfflineDevice(object sender, NameClashEventArgs e)
        {
            var danteDeviceDriver = (DanteDeviceDriver)e.Target;
            // This lookup runs under the read lock, released before reassignment.
            MemoryEditorConditionSet configuration;
            // The read lock must be released before ReassignConfiguration, which takes the write
            // lock; with NoRecursion, asking for it while still holding the read lock would throw.
            using (configurationsLock.Read())
            {
                configuration = FindConfiguration(danteDeviceDriver);
            }
            if (configuration != null)
            {
                var replacementDanteDeviceDriver = (DanteDeviceDriver)sender;
                traceSource.TraceEvent(TraceEventType.Warning, 0, "Handling attempt to rename Dante device {0} to {1}. Since {1} is offline, it will reconfigured to use {0} as its actual device driver.", replacementDanteDeviceDriver.Name, danteDeviceDriver.Name);
                ((IConfiguresOfflineDevices)this).ReassignConfiguration(configuration.Uid, replacementDanteDeviceDriver);
            }
            else
            {
                PurgeIfOffline(danteDeviceDriver);
            }
        }

        /// <summary>
        /// Reads the dictionary without locking, so callers must hold the lock.
        /// </summary>
        private bool IsConfigUidFree(ushort configUid)
        {
            return !configurations.ContainsKey(configUid);
        }
    }
}
