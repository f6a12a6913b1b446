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

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary>
    /// Manages the configuration of <see cref="DanteDeviceDriver"/> objects.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IConfiguresOfflineDevices))]
    [Export]
    internal sealed class ConfigurationContainer : IConfiguresOfflineDevices
    {
        private readonly OfflineDeviceDriverFactory deviceFactory;
        private readonly Purger purger;
        private ISpecifiesOfflineDevice configurationUndergoingReassignment;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationContainer"/> class.
        /// </summary>
        /// <param name="deviceFactory">The object which manages Dante devices created from offline configuration.</param>
        /// <param name="purger">The object to use to remove Dante devices from the hosted Dante devices.</param>
        [ImportingConstructor]
        private ConfigurationContainer(OfflineDeviceDriverFactory deviceFactory, Purger purger)
        {
            this.deviceFactory = deviceFactory;
            this.purger = purger;
            // This singleton subscribes for the lifetime of the process and never unsubscribes.
            // Removal events arrive through RemoveDanteDevice, which takes the write lock.
            DanteDevicesHost.Instance.HostedDevices.RemovedDevice += OnHostedDeviceRemoved;
            DanteDevicesHost.Instance.HostedDevices.AddedDevice += OnHostedDeviceAdded;
        }

        /// <summary>
        /// The trace source keeps the ConfigurationContainer name, so log filters keyed on that
        /// name keep working.
        /// </summary>
        private static readonly SeverityTraceSource Log = new SeverityTraceSource(
            "TempestDante.IODevice.OfflineSetup.Implementation.ConfigurationContainer", 
            SourceLevels.Information);
        
        /// <summary>
        /// <see cref="IConfiguresOfflineDevices.AddDanteDevice"/>
        /// </summary>
        public ISpecifiesOfflineDevice AddDanteDevice(DanteDeviceDriver danteDeviceDriver, bool? overrideHasEverBeenBrowsed)
        {
            ushort configUid;
            OfflineDeviceConfiguration activeConfig;
            using (configurationsLock.Write())
            {
                // Normally, this method is called when a DanteDeviceDriver is added to DanteDevicesHost.Instance.HostedDevices.
                // However, when merging a previous configuration no clash occurs so need to check this.
                if (!DanteDevicesHost.Instance.HostedDevices.Contains(danteDeviceDriver))
                {
                    throw new ArgumentException("Dante device is not hosted", "danteDeviceDriver");
                }

                // A device may own at most one configuration. A duplicate add returns null and
                // raises no events.
                if (FindConfiguration(danteDeviceDriver) != null)
                {
                    return null;
                }
                
                configUid = NextFreeUid;
                activeConfig = new OfflineDeviceConfiguration(configUid, danteDeviceDriver, overrideHasEverBeenBrowsed);
                activeConfig.IsNetworkedChanged += OnIsNetworkedChanged;
                configurations[configUid] = activeConfig;
            }

            // Events are raised only after the write lock is released. The lock uses NoRecursion,
            // so a handler that calls back into this class, even a read such as
            // AllOfflineDeviceConfigurations, would throw a LockRecursionException if it ran while
            // the lock was held.
            OnConfigurationAdded(new ConfigurationEventArgs(configUid, danteDeviceDriver));
            OnConfigurationCollectionChanged();
            return activeConfig;
        }

        /// <summary>
        /// <see cref="IConfiguresOfflineDevices.RemoveDanteDevice"/>
        /// </summary>
        public bool RemoveDanteDevice(DanteDeviceDriver danteDeviceDriver)
        {
            OfflineDeviceConfiguration configuration;
            bool deleted = false;
            using (configurationsLock.Write())
            {
                configuration = FindConfiguration(danteDeviceDriver);
                if (configuration == null)
                {
                    return false;
                }

                // Removing a hosted device does not drop its configuration. The configuration is
                // relinked to a freshly made placeholder of the same classification, so the
                // prepared settings survive the device leaving.
                var danteDeviceDriver2 = deviceFactory.BuildDeviceDriver(danteDeviceDriver.Classification);
                if (danteDeviceDriver2 == null)
                {
                    // If no placeholder can be made, the configuration is deleted here and
                    // ConfigurationDeleted is raised below instead of ConfigurationUpdated.
                    Log.TraceEvent(TraceEventType.Warning, 0, 
                                   "Failed to replace Dante device ({0}) undergoing removal from offline setup; deleting {1}.", 
                                   danteDeviceDriver, configuration);
                    configuration.IsNetworkedChanged -= OnIsNetworkedChanged;
                    configurations.Remove(configuration.Uid);
                    configuration.Dispose();
                    deleted = true;
                }
                else if (!ChangeDevice(configuration, danteDeviceDriver2, false))
                {
                    return false;
                }
            }

            if (deleted)
            {
                OnConfigurationDeleted(new ConfigurationEventArgs(configuration.Uid, danteDeviceDriver));
                OnConfigurationCollectionChanged();
                return true;
            }

            // The old device is not purged here, unlike the other relinking paths. This runs when
            // the device has already left the hosted set.
            OnConfigurationUpdated(new ConfigurationChangeEventArgs(
                configuration.Uid, configuration.LinkedDevice, danteDeviceDriver));
            return true;
        }

        /// <summary>
        /// Gets or sets the Dante device which is currently being reassigned and is not static in the UI.
        /// </summary>
        private ISpecifiesOfflineDevice ConfigurationUndergoingReassignment
        {
            get { return configurationUndergoingReassignment; }
            set { configurationUndergoingReassignment = value; }
        }

        /// <summary>
        /// <see cref="IConfiguresOfflineDevices.CreateConfiguration"/>
        /// </summary>
        public ISpecifiesOfflineDevice CreateConfiguration(DanteDeviceClassification danteDeviceClassification, Capabilities danteDeviceCapabilities = null)
        {
            var danteDeviceDriver = deviceFactory.BuildDeviceDriver(danteDeviceClassification, danteDeviceCapabilities);
            if (danteDeviceDriver == null)
            {
                return null;
            }

            // This returns null both when the factory fails and when the new device somehow
            // already has a configuration.
            return AddDanteDevice(danteDeviceDriver, null);
        }

        /// <summary>
        /// <see cref="IConfiguresOfflineDevices.Reconfigure"/>
        /// </summary>
        public bool Reconfigure(ushort configUid, Capabilities capabilities)
        {
            DanteDeviceDriver danteDeviceDriver, danteDeviceDriver2;
            string previousName = null;
            bool relinked = true;
            using (configurationsLock.Write())
            {
                var configuration = configurations.TryGetValueOrDefault(configUid);
                if (configuration == null)
                {
                    return false;
                }

                // A networked configuration is bound to a real device, so its capabilities come
                // from that device and cannot be reconfigured.
                if (configuration.IsNetworked)
                {
                    return false;
                }
                
                danteDeviceDriver2 = configuration.LinkedDevice;
                // Only an offline placeholder may be swapped out. A null link is rejected through
                // the same branch and logged as online.
                if (danteDeviceDriver2 == null || danteDeviceDriver2.IsOnline)
                {
                    Log.TraceEvent(TraceEventType.Warning, 0, 
                                   "Aborting reconfiguration of {0} with [{1}] because the device is online.",
                                   danteDeviceDriver2, capabilities);
                    return false;
                }

                // Name and classification are carried over and only the capabilities are replaced.
                // Placeholders are rebuilt because the capabilities are given at creation.
                var danteDeviceSettings = new DanteDeviceSettings
                                              {
                                                  Name = danteDeviceDriver2.Name, 
                                                  Classification = danteDeviceDriver2.Classification, 
                                                  Capabilities = capabilities
                                              };
                // The old placeholder is renamed before the new one is made. The new device takes
                // the old name from the settings above, so the rename presumably keeps the two
                // from clashing on a name. If creation or relinking fails afterwards, the old
                // device gets its name back.
                previousName = danteDeviceDriver2.Name;
                danteDeviceDriver2.Name = "Unconfigured";
                danteDeviceDriver = deviceFactory.BuildDeviceDriver(danteDeviceSettings);
                if (danteDeviceDriver == null)
                {
                    danteDeviceDriver2.Name = previousName;
                    return false;
                }

                if (!ChangeDevice(configuration, danteDeviceDriver, false))
                {
                    relinked = false;
                }
            }

            if (!relinked)
            {
                PurgeIfOffline(danteDeviceDriver);
                danteDeviceDriver2.Name = previousName;
                return false;
            }

            OnConfigurationUpdated(new ConfigurationChangeEventArgs(configUid, danteDeviceDriver, danteDeviceDriver2));
            // The replaced placeholder is purged after the update is announced, so handlers still
            // see it as the "previous" device in the event arguments.
            PurgeIfOffline(danteDeviceDriver2);
            return true;
        }

        /// <summary>
        /// <see cref="IConfiguresOfflineDevices.ReassignConfiguration"/>
        /// </summary>
        public bool ReassignConfiguration(ushort configUid, DanteDeviceDriver danteDeviceDriver)
        {
            DanteDeviceDriver danteDeviceDriver2;
            using (configurationsLock.Write())
            {
                var configuration = configurations.TryGetValueOrDefault(configUid);
                if (configuration == null)
                {
                    return false;
                }

                danteDeviceDriver2 = configuration.LinkedDevice;
                // The browsed state comes from the incoming real device, while the paths that make
                // a fresh placeholder pass false.
                if (!ChangeDevice(configuration, danteDeviceDriver, danteDeviceDriver.HasBeenBrowsed))
                {
                    return false;
                }
            }

            OnConfigurationUpdated(new ConfigurationChangeEventArgs(configUid, danteDeviceDriver, danteDeviceDriver2));
            // If the previous device is still online, it is kept. Only an offline placeholder is
            // removed from the hosted set.
            PurgeIfOffline(danteDeviceDriver2);
            return true;
        }

        /// <summary>
        /// <see cref="IConfiguresOfflineDevices.DeassignConfiguration"/>
        /// </summary>
        public bool DeassignConfiguration(ushort configUid)
        {
            DanteDeviceDriver danteDeviceDriver, danteDeviceDriver2;
            using (configurationsLock.Write())
            {
                var configuration = configurations.TryGetValueOrDefault(configUid);
                if (configuration == null)
                {
                    return false;
                }

                danteDeviceDriver2 = configuration.LinkedDevice;
                // This assumes a linked device is always present. A null LinkedDevice would throw
                // a NullReferenceException here.
                danteDeviceDriver = deviceFactory.BuildDeviceDriver(danteDeviceDriver2.Classification);
                if (danteDeviceDriver == null)
                {
                    return false;
                }

                if (!ChangeDevice(configuration, danteDeviceDriver, false))
                {
                    return false;
                }
            }

            OnConfigurationUpdated(new ConfigurationChangeEventArgs(configUid, danteDeviceDriver, danteDeviceDriver2));
            PurgeIfOffline(danteDeviceDriver2);
            return true;
        }

        /// <summary>
        /// <see cref="IConfiguresOfflineDevices.DeleteConfiguration"/>
        /// </summary>
        public bool DeleteConfiguration(ushort configUid)
        {
            DanteDeviceDriver linkedDevice;
            using (configurationsLock.Write())
            {
                if (!CloseConfiguration(configUid, out linkedDevice))
                {
                    return false;
                }
            }
            
            RaiseConfigurationDeleted(configUid, linkedDevice);
            OnConfigurationCollectionChanged();
            return true;
        }

        /// <summary>
        /// <see cref="IConfiguresOfflineDevices.DeleteAllConfigurations"/>
        /// </summary>
        public void DeleteAllConfigurations()
        {
            var danteDeviceDrivers = new Dictionary<ushort, DanteDeviceDriver>();
            using (configurationsLock.Write())
            {
                // The keys are copied to an array because CloseConfiguration removes entries, and
                // changing a Dictionary while enumerating its live key collection would throw.
                foreach (var configUid in configurations.Keys.ToArray())
                {
                    DanteDeviceDriver danteDeviceDriver;
                    if (CloseConfiguration(configUid, out danteDeviceDriver))
                    {
                        danteDeviceDrivers.Add(configUid, danteDeviceDriver);
                    }
                }
            }

            // If nothing was deleted, no events are raised at all, including
            // ConfigurationCollectionChanged.
            if (danteDeviceDrivers.Count == 0)
            {
                return;
            }

            // Each deletion is announced and its offline device is purged before the single
            // collection-changed notification.
            foreach (var entry in danteDeviceDrivers)
            {
                RaiseConfigurationDeleted(entry.Key, entry.Value);
            }

            OnConfigurationCollectionChanged();
        }

        /// <summary>
        /// Occurs when configuration of a Dante device has been created.
        /// </summary>
        public event EventHandler<ConfigurationEventArgs> ConfigurationAdded;

        /// <summary>
        /// Raises <see cref="ConfigurationAdded"/>.
        /// </summary>
        private void OnConfigurationAdded(ConfigurationEventArgs e)
        {
            var added = ConfigurationAdded;
            if (added != null) added(this, e);
        }

        /// <summary>
        /// Occurs when configuration of a Dante device has been deleted.
        /// </summary>
        public event EventHandler<ConfigurationEventArgs> ConfigurationDeleted;

        /// <summary>
        /// Raises <see cref="ConfigurationDeleted"/>.
        /// </summary>
        private void OnConfigurationDeleted(ConfigurationEventArgs e)
        {
            var deleted = ConfigurationDeleted;
            if (deleted != null) deleted(this, e);
        }

        /// <summary>
        /// Occurs when configuration of a Dante device has been updated.
        /// </summary>
        public event EventHandler<ConfigurationChangeEventArgs> ConfigurationUpdated;

        /// <summary>
        /// Raises <see cref="ConfigurationUpdated"/>.
        /// </summary>
        private void OnConfigurationUpdated(ConfigurationChangeEventArgs e)
        {
            var updated = ConfigurationUpdated;
            if (updated != null) updated(this, e);
        }

        /// <summary>
        /// Occurs when the properties of a configuration changes.
        /// </summary>
        public event EventHandler<ConfigurationEventArgs> ConfigurationPropertiesChanged;

        /// <summary>
        /// Raises <see cref="ConfigurationPropertiesChanged"/>.
        /// </summary>
        private void OnConfigurationPropertiesChanged(ConfigurationEventArgs e)
        {
            var propertiesChanged = ConfigurationPropertiesChanged;
            if (propertiesChanged != null) propertiesChanged(this, e);
        }

        /// <summary>
        /// Occurs when the number or order of configurations changes.
        /// </summary>
        public event EventHandler ConfigurationCollectionChanged;

        /// <summary>
        /// Raises <see cref="ConfigurationCollectionChanged"/>.
        /// </summary>
        private void OnConfigurationCollectionChanged()
        {
            var collectionChanged = ConfigurationCollectionChanged;
            if (collectionChanged != null) collectionChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets all registered configuration options.
        /// </summary>
        public ISpecifiesOfflineDevice[] AllOfflineDeviceConfigurations
        {
            get
            {
                using (configurationsLock.Read())
                {
                    // A snapshot array is returned so callers can enumerate it without holding the
                    // lock.
                    return configurations.Values.ToArray<ISpecifiesOfflineDevice>();
                }
            }
        }

        /// <summary>
        /// Gets the configuration options associated with the <see cref="DanteDeviceDriver"/>.
        /// </summary>
        /// <param name="danteDeviceDriver">The automatically created Dante device associated with the configuration.</param>
        /// <returns>The configuration options associated with the automatically created Dante device.</returns>
        public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(DanteDeviceDriver danteDeviceDriver)
        {
            using (configurationsLock.Read())
            {
                return FindConfiguration(danteDeviceDriver);
            }
        }

        /// <summary>
        /// <see cref="IConfiguresOfflineDevices.GetOfflineDeviceConfiguration(UInt16)"/>
        /// </summary>
        public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(ushort configUid)
        {
            using (configurationsLock.Read())
            {
                return configurations.TryGetValueOrDefault(configUid);
            }
        }

        /// <summary>
        /// Gets the configuration options associated with the provided Dante device.
        /// </summary>
        /// <param name="danteDeviceDriver">The automatically created Dante device whose configuration options shall be obtained.</param>
        /// <returns>The configuration options associated with the provided Dante device.</returns>
        private OfflineDeviceConfiguration FindConfiguration(DanteDeviceDriver danteDeviceDriver)
        {
            // This is a linear scan by reference, so the cost is O(n) per lookup. Callers must
            // hold the lock.
            return configurations.Values.FirstOrDefault(p => p.LinkedDevice == danteDeviceDriver);
        }

        private readonly ReaderWriterLockSlim configurationsLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
        private readonly Dictionary<ushort, OfflineDeviceConfiguration> configurations = new Dictionary<ushort, OfflineDeviceConfiguration>();

        /// <summary>
        /// Changes the device driver linked to a configuration.
        /// </summary>
        /// <param name="configuration">The configuration options to change.</param>
        /// <param name="danteDeviceDriver">The new device driver.</param>
        /// <param name="hasEverBeenBrowsed">Whether the device has ever been browsed.</param>
        /// <returns>
        /// True if the device was changed, false if it was not.
        /// </returns>
        private bool ChangeDevice(OfflineDeviceConfiguration configuration, DanteDeviceDriver danteDeviceDriver, bool? hasEverBeenBrowsed = null)
        {
            // This marks the configuration while ChangeCommand runs, so OnIsNetworkedChanged
            // ignores the IsNetworkedChanged events it raises during the swap. The caller raises a
            // single ConfigurationUpdated instead of a stream of property changes.
            ConfigurationUndergoingReassignment = configuration;
            try
            {
                return configuration.ChangeCommand(danteDeviceDriver, hasEverBeenBrowsed);
            }
            finally
            {
                // This is cleared in finally so a throwing ChangeCommand cannot leave the
                // configuration's later networked changes suppressed for good.
                ConfigurationUndergoingReassignment = null;
            }
        }

        /// <summary>
        /// Closes and removes the provided configuration.
        /// </summary>
        /// <param name="configUid">The configuration to close.</param>
        /// <param name="linkedDevice">The Dante device which was linked to the configuration.</param>
        private bool CloseConfiguration(ushort configUid, out DanteDeviceDriver linkedDevice)
        {
            linkedDevice = null;
            var configuration = configurations.TryGetValueOrDefault(configUid);
            if (configuration == null)
            {
                return false;
            }

            linkedDevice = configuration.LinkedDevice;
            // The handler is detached before Dispose, so any IsNetworkedChanged raised during
            // disposal is not forwarded for a configuration that is being removed. The caller must
            // hold the write lock.
            configuration.IsNetworkedChanged -= OnIsNetworkedChanged;
            configuration.Dispose();
            configurations.Remove(configUid);
            return true;
        }

        /// <summary>
        /// Announces the deletion of a configuration and purges its device if it is offline.
        /// </summary>
        /// <param name="configUid">The deleted configuration.</param>
        /// <param name="linkedDevice">The Dante device which was linked to the configuration.</param>
        private void RaiseConfigurationDeleted(ushort configUid, DanteDeviceDriver linkedDevice)
        {
            OnConfigurationDeleted(new ConfigurationEventArgs(configUid, linkedDevice));
            // Subscribers are told of the deletion before the offline device is purged, so they
            // receive the device while it is still hosted.
            PurgeIfOffline(linkedDevice);
        }

        /// <summary>
        /// Purges a Dante device if it is not online.
        /// </summary>
        /// <param name="danteDeviceDriver">The device to potentially purge.</param>
        private void PurgeIfOffline(DanteDeviceDriver danteDeviceDriver)
        {
            // This expects a non-null device. Online devices are left alone because they are real
            // network devices and not placeholders.
            if (danteDeviceDriver.IsOnline)
            {
                return;
            }            

            Log.TraceEvent(TraceEventType.Information, 0, 
                           "Automatically purging Dante device {0} because it is not online.", danteDeviceDriver);
            purger.PurgeDevice(danteDeviceDriver);
        }

        /// <summary>
        /// Gets a unique identifier for a Dante device.
        /// </summary>
        private ushort NextFreeUid
        {
            // This returns the lowest unused id in 0..65534, since Range(0, ushort.MaxValue) stops
            // one short of 65535. With ids 0, 1 and 3 in use it returns 2. First throws
            // InvalidOperationException when every id in that range is taken. It must be read
            // under the write lock so two adds cannot pick the same id.
            get { return Enumerable.Range(0, ushort.MaxValue).Select(i => (ushort)i).First(IsUidFree); }
        }

        /// <summary>
        /// Handles the event of a Dante device having been removed from the hosted Dante devices.
        /// </summary>
        /// <param name="sender">The object which raised the event.</param>
        /// <param name="e">The event arguments.</param>
        private void OnHostedDeviceRemoved(object sender, DeviceEventArgs e)
        {
            var danteDeviceDriver = e.DeviceDriver as DanteDeviceDriver;
            if (danteDeviceDriver != null)
            {
                // This unhooks the rename watcher before the configuration is relinked, so the
                // departing device raises no further clash events.
                danteDeviceDriver.AttemptedRenameToOfflineDevice -= OnAttemptedRenameToOfflineDevice;
            }

            // This is a hard cast, so a removed device that is not a DanteDeviceDriver reaches
            // RemoveDanteDevice as an InvalidCastException.
            RemoveDanteDevice((DanteDeviceDriver)e.DeviceDriver);
        }

        /// <summary>
        /// Handles the event of a Dante device having been added to the hosted Dante devices.
        /// </summary>
        /// <param name="sender">The object which raised the event.</param>
        /// <param name="e">The event arguments.</param>
        private void OnHostedDeviceAdded(object sender, DeviceEventArgs e)
        {
            var danteDeviceDriver = e.DeviceDriver as DanteDeviceDriver;
            if (danteDeviceDriver != null)
            {
                danteDeviceDriver.AttemptedRenameToOfflineDevice += OnAttemptedRenameToOfflineDevice;
            }
        }

        /// <summary>
        /// Raises <see cref="ConfigurationPropertiesChanged"/> when a configuration's networked state changes,
        /// unless that configuration is currently being reassigned.
        /// </summary>
        /// <param name="sender">The configuration whose state changed.</param>
        /// <param name="e">The event arguments.</param>
        private void OnIsNetworkedChanged(object sender, ConfigurationEventArgs e)
        {
            // This compares references, so only events from the configuration currently inside
            // ChangeDevice are dropped. Changes on any other configuration still raise
            // ConfigurationPropertiesChanged.
            if (ConfigurationUndergoingReassignment == sender)
            {
                return;
            }

            OnConfigurationPropertiesChanged(e);
        }

        /// <summary>
        /// Handles notification of an attempt to rename a device to an offline device configuration.
        /// </summary>
        /// <param name="sender">The object raising the event.</param>
        /// <param name="e">The event arguments, containing the device whose name was clashed with.</param>
        private void OnAttemptedRenameToOfflineDevice(object sender, NameClashEventArgs e)
        {
            // The target is the existing device whose name was requested. The sender is the device
            // being renamed.
            var danteDeviceDriver = (DanteDeviceDriver)e.Target;
            OfflineDeviceConfiguration configuration;
            using (configurationsLock.Read())
            {
                configuration = FindConfiguration(danteDeviceDriver);
            }
            
            if (configuration != null)
            {
                var danteDeviceDriver2 = (DanteDeviceDriver) sender;
                Log.TraceEvent(TraceEventType.Warning, 0,
                          "Handling attempt to rename Dante device {0} to {1}. Since {1} is offline, it will reconfigured to use {0} as its actual device driver.",
                          danteDeviceDriver2.Name, danteDeviceDriver.Name);
                // The real device takes over the offline configuration, and the placeholder is
                // purged if it is offline.
                ReassignConfiguration(configuration.Uid, danteDeviceDriver2);
            }
            else
            {
                // If the name belongs to an unconfigured offline device, that device is purged so
                // the name becomes free.
                PurgeIfOffline(danteDeviceDriver);
            }
        }

        /// <summary>
        /// Determines whether an identifier is not used by any configuration.
        /// </summary>
        private bool IsUidFree(ushort configUid)
        {
            return !configurations.ContainsKey(configUid);
        }
    }
}
