namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Threading;

    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Destruction;
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

    using PRIRORA.UtilsLib;

    using PRIRORA.Severity;

    /// <summary>
    /// Discovers and configures offline Dante devices.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IConfiguresOfflineDevices))]
    [Export]
    internal sealed class ActionSerializerActivityService : IConfiguresOfflineDevices
    {
        #region Fields

        /// <summary>
        /// Thread synchronization.
        /// </summary>
        private readonly ReaderWriterLockSlim syncLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);

        /// <summary>
        /// Collection of offline device configurations indexed by unique IDs.
        /// </summary>
        private readonly Dictionary<ushort, DiskScopeActivityService> configurations = new Dictionary<ushort, DiskScopeActivityService>();

        /// <summary>
        /// Hosted devices collection.
        /// </summary>
        private readonly PRIRORA.IODevice.DeviceCollection hostedDevices;

        /// <summary>
        /// Helper for managing offline device lifecycles.
        /// </summary>
        private readonly IconAttributeActivityService offlineDevicePool;

        /// <summary>
        /// Helper for purging devices that are not online.
        /// </summary>
        private readonly Purger danteDeviceCleaner;

        /// <summary>
        /// Trace source.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource(
            "TempestDante.IODevice.OfflineSetup.Implementation.ConfigurationContainer",
            System.Diagnostics.SourceLevels.Information);

        /// <summary>
        /// Configuration undergoing reassignment control value.
        /// </summary>
        private ISpecifiesOfflineDevice configurationUndergoingReassignment;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ActionSerializerActivityService"/> class.
        /// </summary>
        /// <param name="danteDevice">
        /// Host whose hosted devices are tracked.
        /// </param>
        /// <param name="offlineDevicePool">
        /// Pool that supplies offline devices.
        /// </param>
        /// <param name="danteDeviceCleaner">
        /// Helper that purges devices.
        /// </param>
        [ImportingConstructor]
        private ActionSerializerActivityService(
            DevicesHost danteDevice,
            IconAttributeActivityService offlineDevicePool,
            Purger danteDeviceCleaner)

        {
            this.hostedDevices = danteDevice.HostedDevices;
            this.offlineDevicePool = offlineDevicePool;
            this.danteDeviceCleaner = danteDeviceCleaner;

            // Subscribed for the lifetime of this shared part; nothing shown unsubscribes, so the
            // host collection keeps this instance alive.
            this.hostedDevices.RemovedDevice += this.OnRemovedDevice;
            this.hostedDevices.AddedDevice += this.OnAddedDevice;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets <see cref="ConfigurationUndergoingReassignment"/> property value.
        /// </summary>
        private ISpecifiesOfflineDevice ConfigurationUndergoingReassignment
        {
            get { return this.configurationUndergoingReassignment; }
            set { this.configurationUndergoingReassignment = value; }
        }

        /// <summary>
        /// Gets all offline device configurations discovered by the service.
        /// </summary>
        public ISpecifiesOfflineDevice[] AllOfflineDeviceConfigurations
        {
            get
            {
                // Snapshot under the read lock so callers get an array that later changes to the
                // dictionary cannot disturb.
                using (this.syncLock.Read())
                {
                    return this.configurations.Values.ToArray<ISpecifiesOfflineDevice>();
                }
            }
        }

        /// <summary>
        /// Gets the first configuration ID that is not in use.
        /// </summary>
        /// <value>
        /// Free configuration ID.
        /// </value>
        private ushort AvailableFreeUid
        {
            get
            {
                // Scans IDs from 0 upward and takes the lowest free one, so a deleted ID is
                // reused, e.g. with 0, 1 and 3 in use this yields 2. Range(0, ushort.MaxValue)
                // stops at 65534, so when all of those are taken First throws
                // InvalidOperationException; callers hold the write lock so the scan and the
                // insert that follows stay atomic.
                return
                    Enumerable.Range(0, ushort.MaxValue).Select(value => (ushort)value)
                        .First(this.IsUidFree);
            }
        }
        #endregion

        /// <summary>
        /// Implements <see cref="M:TempestDante.IODevice.OfflineSetup.Implementation.IConfiguresOfflineDevices.AddDanteDevice(TempestDante.IODevice.DanteDeviceDriver, System.Nullable{System.Boolean})" />.
        /// </summary>
        public ISpecifiesOfflineDevice AddDanteDevice(DanteDeviceDriver danteDeviceDriver, bool? overrideHasEverBeenBrowsed)
        {
            ushort uid;
            DiskScopeActivityService offlineDeviceConfig;

            using (this.syncLock.Write())
            {
                // Only devices in the hosted collection may be configured; a second add for the
                // same device returns null instead of throwing.
                if (!this.hostedDevices.Contains(danteDeviceDriver))
                {
                    throw new ArgumentException(@"Dante device is not hosted", "danteDeviceDriver");
                }

                // already configured
                if (this.FindConfiguration(danteDeviceDriver) != null)
                {
                    return null;
                }

                uid = this.AvailableFreeUid;

                offlineDeviceConfig = new DiskScopeActivityService(uid, danteDeviceDriver, overrideHasEverBeenBrowsed);

                // Subscribed before insertion so every stored configuration forwards networked
                // changes; TryRemoveConfiguration undoes this before disposal.
                offlineDeviceConfig.IsNetworkedChanged += this.OnIsNetworkedChanged;
                this.configurations[uid] = offlineDeviceConfig;
            }

            //
            // Don't notify clients while within context of writers-lock.
            // This is meant to avoid reentrancy on the the same thread while we hold on to
            // an (unreleased) upgradable reader lock from the caller.
            //
            this.OnConfigurationAdded(new ConfigurationEventArgs(uid, danteDeviceDriver));
            this.OnConfigurationCollectionChanged();

            return offlineDeviceConfig;
        }

        public bool RemoveDanteDevice(DanteDeviceDriver danteDeviceDriver)
        {
            DiskScopeActivityService configuration;
            ushort? deletedUid = null;

            using (this.syncLock.Write())
            {
                configuration = this.FindConfiguration(danteDeviceDriver);
                if (configuration == null)
                {
                    return false;
                }

                // Revert outstanding device configurations
                var offlineDevice = this.offlineDevicePool.IncreaseAction(danteDeviceDriver.Classification);
                if (offlineDevice == null)
                {
                    traceSource.TraceEvent(
                        System.Diagnostics.TraceEventType.Warning,
                        0,
                        @"Failed to replace Dante device ({0}) undergoing removal from offline setup; deleting {1}.",
                        danteDeviceDriver,
                        configuration);
                    deletedUid = configuration.Uid;
                    this.configurations.Remove(configuration.Uid);
                    // This path detaches IsNetworkedChanged, and a deletion is reported below.
                    configuration.IsNetworkedChanged -= this.OnIsNetworkedChanged;
                    configuration.Dispose();
                }
                else
                {
                    // Passing false as the browsed state marks the substituted pool device as not
                    // browsed.
                    if (!this.ReassignConfigurationCore(configuration, offlineDevice, false))
                    {
                        return false;
                    }
                }
            }

            //
            // Don't notify clients while within context of writers-lock.
            // This is meant to avoid reentrancy on the the same thread while we hold on to
            // an (unreleased) upgradable reader lock from the caller.
            //
            if (deletedUid.HasValue)
            {
                this.OnConfigurationDeleted(new ConfigurationEventArgs(deletedUid.Value, danteDeviceDriver));
                this.OnConfigurationCollectionChanged();
                return true;
            }

            this.OnConfigurationUpdated(
                new ConfigurationChangeEventArgs(configuration.Uid, configuration.LinkedDevice, danteDeviceDriver));

            return true;
        }

        public ISpecifiesOfflineDevice CreateConfiguration(DanteDeviceClassification danteDeviceClassification)
        {
            var offlineDevice = this.offlineDevicePool.IncreaseAction(danteDeviceClassification);
            if (offlineDevice == null)
            {
                return null;
            }

            // A null override leaves the browsed state to the configuration's own rule.
            return this.AddDanteDevice(offlineDevice, null);
        }

        /// <summary>
        /// Implements <see cref="M:TempestDante.IODevice.OfflineSetup.Implementation.IConfiguresOfflineDevices.Reconfigure(System.UInt16,TempestDante.NetworkTypes.IODevice.Capabilities)" />.
        /// </summary>
        public bool Reconfigure(ushort configUid, PRIRORA.NetworkTypes.IODevice.Capabilities capabilities)
        {
            DanteDeviceDriver newOfflineDeviceDriver;
            DanteDeviceDriver oldOfflineDeviceDriver;
            DanteDeviceSettings deviceSettings;
            bool reassigned;
            
            using (this.syncLock.Write())
            {
                var configuration = this.configurations.TryGetValueOrDefault(configUid);
                if (configuration == null)
                {
                    return false;
                }

                if (configuration.IsNetworked)
                {
                    return false;
                }

                oldOfflineDeviceDriver = configuration.LinkedDevice;

                // We want to make sure the device we're undoing has been released
                if ((oldOfflineDeviceDriver == null) || oldOfflineDeviceDriver.IsOnline)
                {
                    traceSource.TraceEvent(
                        System.Diagnostics.TraceEventType.Warning,
                        0,
                        "Aborting reconfiguration of {0} with [{1}] because the device is online.",
                        oldOfflineDeviceDriver,
                        capabilities);

                    return false;
                }

                // Name and classification are copied before the rename so the new pool device
                // takes over the old name.
                deviceSettings = new DanteDeviceSettings()
                {
                    Name = oldOfflineDeviceDriver.Name,
                    Classification = oldOfflineDeviceDriver.Classification,
                    Capabilities = capabilities
                };

                // Renamed before the pool request so the new device can take the name without a
                // clash. If the pool or the reassignment then fails, the old device gets its
                // name back.
                oldOfflineDeviceDriver.Name = "Unconfigured";

                newOfflineDeviceDriver = this.offlineDevicePool.IncreaseAction(deviceSettings);
                if (newOfflineDeviceDriver == null)
                {
                    oldOfflineDeviceDriver.Name = deviceSettings.Name;
                    return false;
                }

                // Reassign the configuration to the new device
                reassigned = this.ReassignConfigurationCore(configuration, newOfflineDeviceDriver, false);
            }

            if (!reassigned)
            {
                this.PurgeIfOffline(newOfflineDeviceDriver);
                oldOfflineDeviceDriver.Name = deviceSettings.Name;
                return false;
            }

            //
            // Don't notify clients while within context of writers-lock.
            // This is meant to avoid reentrancy on the the same thread while we hold on to
            // an (unreleased) upgradable reader lock from the caller.
            //
            this.OnConfigurationUpdated(
                new ConfigurationChangeEventArgs(configUid, newOfflineDeviceDriver, oldOfflineDeviceDriver));
            // Purged after the event so listeners still see the old device while handling the
            // update.
            this.PurgeIfOffline(oldOfflineDeviceDriver);

            return true;
        }

        public bool ReassignConfiguration(ushort configUid, DanteDeviceDriver danteDeviceDriver)
        {
            DanteDeviceDriver oldOfflineDeviceDriver;

            using (this.syncLock.Write())
            {
                var configuration = this.configurations.TryGetValueOrDefault(configUid);
                if (configuration == null)
                {
                    return false;
                }

                oldOfflineDeviceDriver = configuration.LinkedDevice;

                // The incoming device's own browsed state is passed on, unlike pool substitutions
                // which pass false.
                if (!this.ReassignConfigurationCore(configuration, danteDeviceDriver, danteDeviceDriver.HasBeenBrowsed))
                {
                    return false;
                }
            }

            //
            // Don't notify clients while within context of writers-lock.
            // This is meant to avoid reentrancy on the the same thread while we hold on to
            // an (unreleased) upgradable reader lock from the caller.
            //
            this.OnConfigurationUpdated(
                new ConfigurationChangeEventArgs(configUid, danteDeviceDriver, oldOfflineDeviceDriver));
            // An old device that is still online is left alone; only an offline one is purged.
            this.PurgeIfOffline(oldOfflineDeviceDriver);

            return true;
        }

        /// <summary>
        /// Implements <see cref="M:TempestDante.IODevice.OfflineSetup.Implementation.IConfiguresOfflineDevices.DeassignConfiguration(System.UInt16)" />.
        /// </summary>
        public bool DeassignConfiguration(ushort configUid)
        {
            DanteDeviceDriver newOfflineDeviceDriver;
            DanteDeviceDriver oldOfflineDeviceDriver;

            using (this.syncLock.Write())
            {
                var configuration = this.configurations.TryGetValueOrDefault(configUid);
                if (configuration == null)
                {
                    return false;
                }
                
                oldOfflineDeviceDriver = configuration.LinkedDevice;
                // Assumes a linked device is always present; a null LinkedDevice throws here.
                newOfflineDeviceDriver = this.offlineDevicePool.IncreaseAction(oldOfflineDeviceDriver.Classification);

                if (newOfflineDeviceDriver == null)
                {
                    return false;
                }

                if (!this.ReassignConfigurationCore(configuration, newOfflineDeviceDriver, false))
                {
                    return false;
                }
            }

            //
            // Don't notify clients while within context of writers-lock.
            // This is meant to avoid reentrancy on the the same thread while we hold on to
            // an (unreleased) upgradable reader lock from the caller.
            //
                this.OnConfigurationUpdated(
                    new ConfigurationChangeEventArgs(configUid, newOfflineDeviceDriver, oldOfflineDeviceDriver));
                this.PurgeIfOffline(oldOfflineDeviceDriver);

                return true;
        }

        public bool DeleteConfiguration(ushort configUid)
        {
            DanteDeviceDriver offlineDevice;

            using (this.syncLock.Write())
            {
                // Unsubscribing, disposing and removing all happen together under the write lock,
                // so readers never see a disposed configuration.
                if (!this.TryRemoveConfiguration(configUid, out offlineDevice))
                {
                    return false;
                }
            }

            //
            // Don't notify clients while within context of writers-lock.
            // This is meant to avoid reentrancy on the the same thread while we hold on to
            // an (unreleased) upgradable reader lock from the caller.
            //
            this.OnConfigurationRemoved(configUid, offlineDevice);
            this.OnConfigurationCollectionChanged();

            return true;
        }

        public void DeleteAllConfigurations()
        {
            var offlineDevices = new Dictionary<ushort, DanteDeviceDriver>();

            using (this.syncLock.Write())
            {
                // Keys are copied first because TryRemoveConfiguration changes the dictionary
                // during the loop.
                foreach (var configUid in this.configurations.Keys.ToArray())
                {
                    DanteDeviceDriver offlineDevice;
                    if (!this.TryRemoveConfiguration(configUid, out offlineDevice))
                    {
                        continue;
                    }

                    offlineDevices.Add(configUid, offlineDevice);
                }
            }

            // With nothing removed no events are raised, not even a collection change.
            if (offlineDevices.Count == 0)
            {
                return;
            }

            //
            // Don't notify clients while within context of writers-lock.
            // This is meant to avoid reentrancy on the the same thread while we hold on to
            // an (unreleased) upgradable reader lock from the caller.
            //
            foreach (var pair in offlineDevices)
            {
                this.OnConfigurationRemoved(pair.Key, pair.Value);
            }

            this.OnConfigurationCollectionChanged();
        }

        /// <summary>
        /// Implements
        /// <see
        ///     cref="E:TempestDante.IODevice.OfflineSetup.Implementation.IConfiguresOfflineDevices.ConfigurationAdded" />
        /// .
        /// </summary>
        public event EventHandler<ConfigurationEventArgs> ConfigurationAdded;

        /// <summary>
        /// Raises the <see cref="ConfigurationAdded"/> event.
        /// </summary>
        private void OnConfigurationAdded(ConfigurationEventArgs e)
        {
            // Handler copied to a local so an unsubscribe on another thread between the check and
            // the call cannot cause a null reference.
            var handler = this.ConfigurationAdded;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Implements
        /// <see
        ///     cref="E:TempestDante.IODevice.OfflineSetup.Implementation.IConfiguresOfflineDevices.ConfigurationDeleted" />
        /// .
        /// </summary>
        public event EventHandler<ConfigurationEventArgs> ConfigurationDeleted;

        /// <summary>
        /// Raises the <see cref="ConfigurationDeleted"/> event.
        /// </summary>
        private void OnConfigurationDeleted(ConfigurationEventArgs e)
        {
            var handler = this.ConfigurationDeleted;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Implements
        /// <see
        ///     cref="E:TempestDante.IODevice.OfflineSetup.Implementation.IConfiguresOfflineDevices.ConfigurationUpdated" />
        /// .
        /// </summary>
        public event EventHandler<ConfigurationChangeEventArgs> ConfigurationUpdated;

        /// <summary>
        /// Raises the <see cref="ConfigurationUpdated"/> event.
        /// </summary>
        private void OnConfigurationUpdated(ConfigurationChangeEventArgs e)
        {
            var handler = this.ConfigurationUpdated;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Implements
        /// <see
        ///     cref="E:TempestDante.IODevice.OfflineSetup.Implementation.IConfiguresOfflineDevices.ConfigurationPropertiesChanged" />
        /// .
        /// </summary>
        public event EventHandler<ConfigurationEventArgs> ConfigurationPropertiesChanged;

        /// <summary>
        /// Raises the <see cref="ConfigurationPropertiesChanged"/> event.
        /// </summary>
        private void OnConfigurationPropertiesChanged(ConfigurationEventArgs e)
        {
            var handler = this.ConfigurationPropertiesChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Implements
        /// <see
        ///     cref="E:TempestDante.IODevice.OfflineSetup.Implementation.IConfiguresOfflineDevices.ConfigurationCollectionChanged" />
        /// .
        /// </summary>
        public event EventHandler ConfigurationCollectionChanged;

        /// <summary>
        /// Raises the <see cref="ConfigurationCollectionChanged"/> event.
        /// </summary>
        private void OnConfigurationCollectionChanged()
        {
            var handler = this.ConfigurationCollectionChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Retrieves the configuration for the offline device associated with the specified
        /// <see cref="DanteDeviceDriver"/>.
        /// </summary>
        public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(DanteDeviceDriver danteDeviceDriver)
        {
            using (this.syncLock.Read())
            {
                // FindConfiguration is a linear scan over all configurations, comparing by
                // reference; null is returned when no configuration links to the device.
                return this.FindConfiguration(danteDeviceDriver);
            }
        }

        /// <summary>
        /// Retrieves the configuration for the offline device associated with the specified configuration ID.
        /// </summary>
        public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(ushort configUid)
        {
            using (this.syncLock.Read())
            {
                return this.configurations.TryGetValueOrDefault(configUid);
            }
        }

        /// <summary>
        /// Finds the configuration linked to the specified device driver.
        /// </summary>
        /// <param name="danteDeviceDriver">
        /// The dante device driver.
        /// </param>
        /// <returns>
        /// Offline device configuration, or null if none is linked to the device driver.
        /// </returns>
        private DiskScopeActivityService FindConfiguration(DanteDeviceDriver danteDeviceDriver)
        {
            // With duplicate links the first match in dictionary order wins; AddDanteDevice blocks
            // duplicates by calling this under the write lock.
            return this.configurations.Values.FirstOrDefault(
                configuration => configuration.LinkedDevice == danteDeviceDriver);
        }

        /// <summary>
        /// Allows an offline device configuration to be assigned different device driver.
        /// </summary>
        /// <param name="configuration">
        /// The configuration to reassign.
        /// </param>
        /// <param name="danteDeviceDriver">
        /// The device driver the configuration is assigned to.
        /// </param>
        /// <param name="hasBeenBrowsed">
        /// Optional browsed state passed on to the configuration.
        /// </param>
        private bool ReassignConfigurationCore(DiskScopeActivityService configuration, DanteDeviceDriver danteDeviceDriver, bool? hasBeenBrowsed = null)
        {
            //
            // This is here to make sure that the change-network state event in the config doesn't result
            // in the device being cleaned again.
            //
            this.ConfigurationUndergoingReassignment = configuration;

            try
            {
                // Result is passed straight through; callers treat false as "no change" and raise
                // no event.
                return configuration.DeployDockingPane(danteDeviceDriver, hasBeenBrowsed);
            }
            finally
            {
                // Cleared in finally so a throwing reassignment never leaves a stale marker that
                // would swallow later IsNetworkedChanged events for this configuration.
                this.ConfigurationUndergoingReassignment = null;
            }
        }

        /// <summary>
        /// Finds the offline device configuration with the specified configuration ID, with the intent
        /// to delete it.
        /// </summary>
        private bool TryRemoveConfiguration(ushort configUid, out DanteDeviceDriver offlineDevice)
        {
            // Set first so the out value is null on every failing path.
            offlineDevice = null;

            var configuration = this.configurations.TryGetValueOrDefault(configUid);
            if (configuration == null)
            {
                return false;
            }

            // Linked device captured before disposal so listeners and the purge can still use it
            // after the lock is released.
            offlineDevice = configuration.LinkedDevice;
            configuration.IsNetworkedChanged -= this.OnIsNetworkedChanged;
            configuration.Dispose();
            this.configurations.Remove(configUid);

            return true;
        }

        private void OnConfigurationRemoved(ushort configUid, DanteDeviceDriver offlineDevice)
        {
            this.OnConfigurationDeleted(new ConfigurationEventArgs(configUid, offlineDevice));

            // Purge the device if it is not online
            this.PurgeIfOffline(offlineDevice);
        }

        private void PurgeIfOffline(DanteDeviceDriver danteDeviceDriver)
        {
            // Online devices are never purged; this also protects real devices reached through the
            // reassign and delete paths.
            if (danteDeviceDriver.IsOnline)
            {
                return;
            }

            traceSource.TraceEvent(
                System.Diagnostics.TraceEventType.Information,
                0,
                @"Automatically purging Dante device {0} because it is not online.",
                danteDeviceDriver);

            this.danteDeviceCleaner.PurgeDevice(danteDeviceDriver);
        }

        /// <summary>
        /// Invoked each time a device is removed from the hosted devices collection.
        /// </summary>
        /// <param name="sender">
        /// The event sender.
        /// </param>
        /// <param name="e">
        /// The event data.
        /// </param>
        private void OnRemovedDevice(object sender, PRIRORA.IODevice.DeviceEventArgs e)
        {
            var danteDeviceDriver = e.DeviceDriver as DanteDeviceDriver;
            if (danteDeviceDriver != null)
            {
                danteDeviceDriver.AttemptedRenameToOfflineDevice -= this.OnAttemptedRenameToOfflineDevice;
            }

            // A removed device that is not a DanteDeviceDriver is skipped. The write lock is
            // taken inside RemoveDanteDevice, and the lock uses NoRecursion, so this must not be
            // raised while this thread already holds syncLock.
            if (danteDeviceDriver != null)
            {
                this.RemoveDanteDevice(danteDeviceDriver);
            }
        }

        /// <summary>
        /// Invoked each time a device is added to the hosted devices collection.
        /// </summary>
        /// <param name="sender">
        /// The event sender.
        /// </param>
        /// <param name="e">
        /// The event data.
        /// </param>
        private void OnAddedDevice(object sender, PRIRORA.IODevice.DeviceEventArgs e)
        {
            var danteDeviceDriver = e.DeviceDriver as DanteDeviceDriver;
            if (danteDeviceDriver != null)
            {
                danteDeviceDriver.AttemptedRenameToOfflineDevice += this.OnAttemptedRenameToOfflineDevice;
            }
        }

        /// <summary>
        /// Dispatches the networked-state change of a configuration.
        /// </summary>
        /// <param name="sender">
        /// The configuration whose networked state changed.
        /// </param>
        /// <param name="e">
        /// The event data.
        /// </param>
        private void OnIsNetworkedChanged(object sender, ConfigurationEventArgs e)
        {
            // Configuration is currently being re-assigned to another DanteDeviceDriver (no need to purge).
            if (this.ConfigurationUndergoingReassignment == sender)
            {
                return;
            }

            this.OnConfigurationPropertiesChanged(e);
        }

        /// <summary>
        /// Handles attempted rename of <see cref="DanteDeviceDriver"/> instance.
        /// </summary>
        /// <param name="sender">
        /// The instance that wants to rename itself.
        /// </param>
        /// <remarks>
        /// Only used to handle offline device names.
        /// </remarks>
        private void OnAttemptedRenameToOfflineDevice(object sender, PRIRORA.IODevice.NameClashEventArgs e)
        {
            var target = (DanteDeviceDriver)e.Target;
            DiskScopeActivityService configuration;
            using (this.syncLock.Read())
            {
                configuration = this.FindConfiguration(target);
            }

            if (configuration != null)
            {
                var device = (DanteDeviceDriver)sender;

                traceSource.TraceEvent(
                    System.Diagnostics.TraceEventType.Warning,
                    0,
                    "Handling attempt to rename Dante device {0} to {1}. Since {1} is offline, it will reconfigured to use {0} as its actual device driver.",
                    device.Name,
                    target.Name);

                // Called without holding syncLock here; FindConfiguration above reads the
                // dictionary under a read lock released before this call, and ReassignConfiguration takes the write lock itself, so
                // taking it first would throw under NoRecursion.
                this.ReassignConfiguration(configuration.Uid, device);
            }
            else
            {
                // A clashing name held by a device with no configuration is purged only when that
                // device is offline.
                this.PurgeIfOffline(target);
            }
        }

        /// <summary>
        /// Helper to filter out used IDs.
        /// </summary>
        private bool IsUidFree(ushort configUid)
        {
            return !this.configurations.ContainsKey(configUid);
        }
    }
}
