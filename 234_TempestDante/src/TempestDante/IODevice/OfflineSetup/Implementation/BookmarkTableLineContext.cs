/*
 * Keeps the set of offline device configurations, each stored under a ushort UID and linked to one
 * Dante device driver, and moves them between live drivers and placeholder drivers built by the
 * names map. Each mutating public method works under the write lock, then releases it before
 * raising ConfigurationAdded, ConfigurationDeleted, ConfigurationUpdated or
 * ConfigurationCollectionChanged and before purging drivers that are left offline. Relinking goes
 * through LinkDevice, which marks the configuration as undergoing reassignment so its
 * IsNetworkedChanged notice is not forwarded as ConfigurationPropertiesChanged. The host's added
 * and removed device events drive name-clash handling and the replacement of removed drivers with
 * placeholders.
 */
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Destruction;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading;

#region ReSharper warnings
// ReSharper disable UnusedMethodReturnValue.Local
#endregion

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary>
    /// Shared creation policy makes the composition container hand out one instance, exported both
    /// as IConfiguresOfflineDevices and as the concrete type, so all importers see the same
    /// dictionary and lock.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IConfiguresOfflineDevices))]
    [Export]
    internal sealed class BookmarkTableLineContext : IConfiguresOfflineDevices
    {
        #region Diagnostics
        /// <summary>
        /// Trace output for warnings about failed replacements, aborted reconfigurations and name
        /// clashes, and for informational notices of automatic purges; the level is set to
        /// Information.
        /// </summary>
        private static readonly SeverityTraceSource TRACE_SOURCE = new SeverityTraceSource("TempestDante.IODevice.OfflineSetup.Implementation.ConfigurationContainer", SourceLevels.Information);
        #endregion
        #region Fields
        /// <summary>
        /// Guards _configurations. With NoRecursion, a thread that already holds the lock and
        /// enters it again throws, which is why events are raised, and ReassignConfiguration is
        /// called from the name-clash handler, only after the lock is released.
        /// </summary>
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
        /// <summary>
        /// Maps each config UID to its configuration; UIDs come from NextAvailableConfigUid, and an
        /// entry is removed only together with unsubscribing and disposing its configuration.
        /// </summary>
        private readonly Dictionary<ushort, AssemblyLayoutDirectoryManager> _configurations = new Dictionary<ushort, AssemblyLayoutDirectoryManager>();
        /// <summary>
        /// Source of placeholder drivers: ConnectToolbox builds one from a classification or from
        /// full settings, and every caller here treats a null result as failure.
        /// </summary>
        private readonly OutlineTreeDirectoryManager _deviceNamesMap;
        private readonly Purger _purger;
        /// <summary>
        /// Backing field for ConfigurationUndergoingReassignment; non-null only inside LinkDevice,
        /// and every caller of LinkDevice holds the write lock, so at most one configuration is
        /// marked at a time.
        /// </summary>
        private ISpecifiesOfflineDevice _offlineDeviceConfigurationUndergoingReassignment;
        #endregion

        #region Constructor
        /// <summary>
        /// Private constructor used by composition; it subscribes to the host's hosted-device
        /// events on the host singleton.
        /// </summary>
        [ImportingConstructor]
        private BookmarkTableLineContext(OutlineTreeDirectoryManager deviceNamesMap, Purger purger)
        {
            _deviceNamesMap = deviceNamesMap;
            _purger = purger;

            // Removal drives RemoveDanteDevice; addition only wires up name-clash handling for the
            // new driver.
            DanteDevicesHost.Instance.HostedDevices.RemovedDevice += deviceRemoved;
            DanteDevicesHost.Instance.HostedDevices.AddedDevice += deviceAdded;
        }
        #endregion

        /// <summary> Auxiliary that is set to the configuration currently undergoing reassignment to a different device driver. This allows clients of the <see cref="TempestDante.IODevice.OfflineSetup.Implementation.BookmarkTableLineContext.ConfigurationPropertiesChanged"/> event to know that this state transition is just part of the reassignment process.</summary>
        private ISpecifiesOfflineDevice ConfigurationUndergoingReassignment
        {
            get { return _offlineDeviceConfigurationUndergoingReassignment; }
            set { _offlineDeviceConfigurationUndergoingReassignment = value; }
        }

        #region IConfiguresOfflineDevices Members

        /// <summary>
        /// Creates and registers a configuration for a hosted driver. Throws ArgumentException if
        /// the driver is not hosted, returns null if a configuration already links that exact
        /// driver instance, and otherwise stores the new configuration under the lowest free UID,
        /// raising ConfigurationAdded and then ConfigurationCollectionChanged after the lock is
        /// released.
        /// </summary>
        public ISpecifiesOfflineDevice AddDanteDevice(DanteDeviceDriver danteDeviceDriver, bool? overrideHasEverBeenBrowsed)
        {
            ushort configUid;
            AssemblyLayoutDirectoryManager offlineDeviceConfig;

            // For ease of understanding, we will keep this locked while the following takes place:
            //      1. Ensuring that the Dante device is hosted,
            //      2. Determining the config UID that needs to be applied to the newly created offline device configuration
            //      3. Creating the offline device configuration
            using (_lock.Write())
            {
                if (!DanteDevicesHost.Instance.HostedDevices.Contains(danteDeviceDriver))
                {
                    const string MESSAGE = "Dante device is not hosted";
                    throw new ArgumentException(MESSAGE, "danteDeviceDriver");
                }

                // The duplicate check is by reference, so a second call with the same driver
                // returns null and raises nothing.
                var existingOfflineDeviceConfig = FindConfiguration(danteDeviceDriver);
                if (existingOfflineDeviceConfig != null)
                {
                    return null;
                }

                // May throw InvalidOperationException when every UID is in use; the using block
                // still releases the lock and nothing has been added yet.
                configUid = NextAvailableConfigUid;

                offlineDeviceConfig = new AssemblyLayoutDirectoryManager(configUid, danteDeviceDriver, overrideHasEverBeenBrowsed);
                // Subscribed here and unsubscribed wherever the configuration is removed, so
                // property changes reach ConfigurationPropertiesChanged only while it is
                // registered.
                offlineDeviceConfig.IsNetworkedChanged += offlineDeviceConfigIsNetworkedChanged;

                _configurations[configUid] = offlineDeviceConfig;
            }

            // Raised outside the lock so handlers may call back into this object without tripping
            // the NoRecursion policy.
            OnConfigurationAdded(new ConfigurationEventArgs(configUid, danteDeviceDriver));
            OnConfigurationCollectionChanged();

            return offlineDeviceConfig;
        }

        /// <summary>
        /// Handles a hosted driver going away. Its configuration is relinked to a fresh placeholder
        /// of the same classification, or deleted if no placeholder can be made. Returns false when
        /// no configuration links the driver or the link fails.
        /// </summary>
        public bool RemoveDanteDevice(DanteDeviceDriver danteDeviceDriver)
        {
            AssemblyLayoutDirectoryManager existingOfflineDeviceConfig;
            var configDeleted = false;

            // Hold the lock while the live Dante device is replaced with an offline device. This keeps changes to the configuration from taking place 
            using (_lock.Write())
            {
                existingOfflineDeviceConfig = FindConfiguration(danteDeviceDriver);
                if (existingOfflineDeviceConfig == null)
                {
                    return false;
                }

                // The placeholder is built from the removed driver's classification only, not its
                // name or capabilities.
                var offlineDeviceDriver = _deviceNamesMap.ConnectToolbox(danteDeviceDriver.Classification);
                if (offlineDeviceDriver == null)
                {
                    // If no placeholder can be created, the configuration is removed and disposed
                    // here, and its deletion is reported once the lock is released.
                    TRACE_SOURCE.TraceEvent(TraceEventType.Warning, 0, "Failed to replace Dante device ({0}) undergoing removal from offline setup; deleting {1}.", danteDeviceDriver, existingOfflineDeviceConfig);
                    existingOfflineDeviceConfig.IsNetworkedChanged -= offlineDeviceConfigIsNetworkedChanged;
                    _configurations.Remove(existingOfflineDeviceConfig.Uid);
                    existingOfflineDeviceConfig.Dispose();
                    configDeleted = true;
                }
                else if(!LinkDevice(existingOfflineDeviceConfig, offlineDeviceDriver, false))
                {
                    // Linking failed; the configuration is left as it was and no event is raised.
                    return false;
                }
            }

            if (configDeleted)
            {
                OnConfigurationDeleted(new ConfigurationEventArgs(existingOfflineDeviceConfig.Uid, danteDeviceDriver));
                OnConfigurationCollectionChanged();
                return true;
            }

            // LinkedDevice now holds the placeholder, so the event reports the placeholder as the
            // new device and the removed driver as the previous one; the removed driver is not
            // purged here.
            OnConfigurationUpdated(new ConfigurationChangeEventArgs(existingOfflineDeviceConfig.Uid, existingOfflineDeviceConfig.LinkedDevice, danteDeviceDriver));

            return true;
        }

        /// <summary>
        /// Builds a placeholder driver for the classification and registers it through
        /// AddDanteDevice with no browsed override; returns null if the placeholder cannot be made
        /// or is already configured.
        /// </summary>
        public ISpecifiesOfflineDevice CreateConfiguration(DanteDeviceClassification danteDeviceClassification)
        {
            var danteDeviceDriver = _deviceNamesMap.ConnectToolbox(danteDeviceClassification);

            return danteDeviceDriver != null ? AddDanteDevice(danteDeviceDriver, null) : null;
        }

        /// <summary>
        /// Replaces the linked driver of a non-networked configuration with a new placeholder
        /// carrying the same name and classification but the given capabilities. Returns false when
        /// the UID is unknown, the configuration is networked, it has no linked driver, or that
        /// driver is online.
        /// </summary>
        public bool Reconfigure(ushort configUid, Capabilities capabilities)
        {
            DanteDeviceDriver offlineDeviceDriver;
            DanteDeviceDriver previousLinkedDevice;
            DanteDeviceSettings deviceSettings;
            bool linked;

            using (_lock.Write())
            {
                var offlineDeviceConfig = _configurations.TryGetValueOrDefault(configUid);
                if (offlineDeviceConfig == null)
                {
                    return false;
                }

                if (offlineDeviceConfig.IsNetworked)
                {
                    return false;
                }

                // You cannot reconfigure a missing device or a device that is online (this is not meant to be a UI replacement for your Dante Controller software)
                previousLinkedDevice = offlineDeviceConfig.LinkedDevice;
                if (previousLinkedDevice == null || previousLinkedDevice.IsOnline)
                {
                    TRACE_SOURCE.TraceEvent(TraceEventType.Warning, 0, "Aborting reconfiguration of {0} with [{1}] because the device is online.", previousLinkedDevice, capabilities);
                    return false;
                }

                // The settings are captured before the rename, so the original name goes to the
                // new driver and can be restored to the old one on either failure path.
                deviceSettings = new DanteDeviceSettings
                    {
                        Name = previousLinkedDevice.Name,
                        Classification = previousLinkedDevice.Classification,
                        Capabilities = capabilities
                    };

                // Renaming the device before it is changed means we won't see a name clash even if there is an actual device running somewhere that has the requested name
                previousLinkedDevice.Name = "Unconfigured";

                offlineDeviceDriver = _deviceNamesMap.ConnectToolbox(deviceSettings);
                if (offlineDeviceDriver == null)
                {
                    // Creation failed: the old driver gets its name back and the configuration is
                    // untouched.
                    previousLinkedDevice.Name = deviceSettings.Name;
                    return false;
                }

                linked = LinkDevice(offlineDeviceConfig, offlineDeviceDriver, false);
            }

            // The new device holds the name, so it is purged, outside the lock, before the old
            // device takes the name back.
            if (!linked)
            {
                PurgeIfOffline(offlineDeviceDriver);
                previousLinkedDevice.Name = deviceSettings.Name;
                return false;
            }

            // Success order: report the swap first, then purge the old driver, which still carries
            // the name "Unconfigured", if it is offline.
            OnConfigurationUpdated(new ConfigurationChangeEventArgs(configUid, offlineDeviceDriver, previousLinkedDevice));

            PurgeIfOffline(previousLinkedDevice);

            return true;
        }

        /// <summary>
        /// Links the configuration to the given driver, passing that driver's own HasBeenBrowsed
        /// value, then reports the swap and purges the previously linked driver if it is offline.
        /// Returns false for an unknown UID or a failed link, with no event and no purge.
        /// </summary>
        public bool ReassignConfiguration(ushort configUid, DanteDeviceDriver danteDeviceDriver)
        {
            DanteDeviceDriver previousLinkedDevice;

            using (_lock.Write())
            {
                var offlineDeviceConfig = _configurations.TryGetValueOrDefault(configUid);
                if (offlineDeviceConfig == null)
                {
                    return false;
                }

                previousLinkedDevice = offlineDeviceConfig.LinkedDevice;
                if(!LinkDevice(offlineDeviceConfig, danteDeviceDriver, danteDeviceDriver.HasBeenBrowsed))
                {
                    return false;
                }
            }

            OnConfigurationUpdated(new ConfigurationChangeEventArgs(configUid, danteDeviceDriver, previousLinkedDevice));

            // The purge follows ConfigurationUpdated, so handlers receive the previous driver
            // before it is purged.
            PurgeIfOffline(previousLinkedDevice);

            return true;
        }

        /// <summary>
        /// Swaps a configuration from its current driver back to a new placeholder of the same
        /// classification, then purges the former driver if it is offline. Returns false for an
        /// unknown UID, when no placeholder can be made, or when linking fails.
        /// </summary>
        public bool DeassignConfiguration(ushort configUid)
        {
            DanteDeviceDriver offlineDeviceDriver;
            DanteDeviceDriver linkedDevice;

            using (_lock.Write())
            {
                var offlineDeviceConfig = _configurations.TryGetValueOrDefault(configUid);
                if (offlineDeviceConfig == null)
                {
                    return false;
                }

                linkedDevice = offlineDeviceConfig.LinkedDevice;
                // Reads the classification of the linked driver, so this path needs the
                // configuration to have one.
                offlineDeviceDriver = _deviceNamesMap.ConnectToolbox(linkedDevice.Classification);
                if (offlineDeviceDriver == null)
                {
                    return false;
                }

                if(!LinkDevice(offlineDeviceConfig, offlineDeviceDriver, false))
                {
                    return false;
                }
            }

            OnConfigurationUpdated(new ConfigurationChangeEventArgs(configUid, offlineDeviceDriver, linkedDevice));

            PurgeIfOffline(linkedDevice);

            return true;
        }

        /// <summary>
        /// Removes one configuration: detachment happens under the write lock, then
        /// ConfigurationDeleted, a purge of the former driver if offline, and
        /// ConfigurationCollectionChanged follow outside it. Returns false, raising nothing, for an
        /// unknown UID.
        /// </summary>
        public bool DeleteConfiguration(ushort configUid)
        {
            DanteDeviceDriver offlineDeviceDriver;

            using (_lock.Write())
            {
                if (!DetachConfiguration(configUid, out offlineDeviceDriver))
                {
                    return false;
                }
            }

            ReportDeletion(configUid, offlineDeviceDriver);

            OnConfigurationCollectionChanged();

            return true;
        }

        /// <summary>
        /// Detaches every configuration in one write-locked pass, then reports each deletion and
        /// purge and raises ConfigurationCollectionChanged once for the whole batch. With no
        /// configurations nothing is raised.
        /// </summary>
        public void DeleteAllConfigurations()
        {
            // Collects the UID and former driver of each detached configuration so reporting can
            // happen after the lock is released.
            var existingOfflineDeviceConfigs = new Dictionary<ushort, DanteDeviceDriver>();

            using (_lock.Write())
            {
                // Create a copy so the enumerator won't be invalidated when DetachConfiguration tinkers with the collection
                foreach (var configUid in _configurations.Keys.ToArray())
                {
                    DanteDeviceDriver linkedDevice;
                    if (DetachConfiguration(configUid, out linkedDevice))
                    {
                        existingOfflineDeviceConfigs.Add(configUid, linkedDevice);
                    }
                }
            }

            if (existingOfflineDeviceConfigs.Count == 0)
            {
                return;
            }

            foreach (var kvp in existingOfflineDeviceConfigs)
            {
                ReportDeletion(kvp.Key, kvp.Value);
            }

            OnConfigurationCollectionChanged();
        }

        public event EventHandler<ConfigurationEventArgs> ConfigurationAdded;

        /// <summary>
        /// Copying the delegate to a local means an unsubscription on another thread between the
        /// null check and the call cannot lead to invoking null; the other raisers use the same
        /// pattern.
        /// </summary>
        private void OnConfigurationAdded(ConfigurationEventArgs e)
        {
            var handler = ConfigurationAdded;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler<ConfigurationEventArgs> ConfigurationDeleted;

        private void OnConfigurationDeleted(ConfigurationEventArgs e)
        {
            var handler = ConfigurationDeleted;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler<ConfigurationChangeEventArgs> ConfigurationUpdated;

        private void OnConfigurationUpdated(ConfigurationChangeEventArgs e)
        {
            var handler = ConfigurationUpdated;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Raised only from offlineDeviceConfigIsNetworkedChanged, for IsNetworked changes that
        /// happen outside LinkDevice.
        /// </summary>
        public event EventHandler<ConfigurationEventArgs> ConfigurationPropertiesChanged;

        private void OnConfigurationPropertiesChanged(ConfigurationEventArgs e)
        {
            var handler = ConfigurationPropertiesChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Raised once per add or delete operation, after the per-configuration events.
        /// </summary>
        public event EventHandler ConfigurationCollectionChanged;

        private void OnConfigurationCollectionChanged()
        {
            var handler = ConfigurationCollectionChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A snapshot taken under the read lock; later additions or removals do not change the
        /// returned array.
        /// </summary>
        public ISpecifiesOfflineDevice[] AllOfflineDeviceConfigurations
        {
            get
            {
                using(_lock.Read())
                    return _configurations.Values.ToArray();
            }
        }

        /// <summary>
        /// Lookup by driver reference identity; null when no configuration links that instance.
        /// </summary>
        public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(DanteDeviceDriver danteDeviceDriver)
        {
            using(_lock.Read())
                return FindConfiguration(danteDeviceDriver);
        }

        public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(ushort configUid)
        {
            using(_lock.Read())
                return _configurations.TryGetValueOrDefault(configUid);
        }

        /// <summary>
        /// Linear scan comparing references; callers must already hold the lock. Returns the first
        /// match, or null if none.
        /// </summary>
        private AssemblyLayoutDirectoryManager FindConfiguration(DanteDeviceDriver danteDeviceDriver)
        {
            return _configurations.Values.FirstOrDefault(config => ReferenceEquals(config.LinkedDevice, danteDeviceDriver));
        }

        /// <summary>
        /// Marks the configuration for the duration of DetachPackage, so an IsNetworkedChanged it
        /// raises while being relinked is not forwarded; the finally clears the mark even if
        /// DetachPackage throws. The result is DetachPackage's, and every caller holds the write
        /// lock.
        /// </summary>
        private bool LinkDevice(AssemblyLayoutDirectoryManager offlineDeviceConfig, DanteDeviceDriver danteDeviceDriver, bool? hasBeenBrowsed = null)
        {
            ConfigurationUndergoingReassignment = offlineDeviceConfig;
            try
            {
                return offlineDeviceConfig.DetachPackage(danteDeviceDriver, hasBeenBrowsed);
            }
            finally
            {
                ConfigurationUndergoingReassignment = null;
            }
        }

        /// <summary>
        /// The caller holds the write lock. On success the configuration is unsubscribed, disposed
        /// and removed, and its last linked driver is handed back through the out parameter for
        /// reporting; an unknown UID gives false and a null driver.
        /// </summary>
        private bool DetachConfiguration(ushort configUid, out DanteDeviceDriver offlineDeviceDriver)
        {
            offlineDeviceDriver = null;

            var offlineDeviceConfig = _configurations.TryGetValueOrDefault(configUid);
            if (offlineDeviceConfig == null)
            {
                return false;
            }

            Debug.Assert(!offlineDeviceConfig.IsNetworked, "Deleting a configuration for a drive that is already networked should not even be an option");

            // We don't need to report the configuration's change in IsNetworked because the configuration change below takes care of that
            offlineDeviceDriver = offlineDeviceConfig.LinkedDevice;
            // Unsubscribing before Dispose keeps anything the configuration raises while disposing
            // from reaching ConfigurationPropertiesChanged.
            offlineDeviceConfig.IsNetworkedChanged -= offlineDeviceConfigIsNetworkedChanged;
            offlineDeviceConfig.Dispose();
            _configurations.Remove(configUid);

            return true;
        }

        /// <summary>
        /// The deletion event comes before the purge, so handlers receive the driver before it is
        /// purged.
        /// </summary>
        private void ReportDeletion(ushort configUid, DanteDeviceDriver offlineDeviceDriver)
        {
            OnConfigurationDeleted(new ConfigurationEventArgs(configUid, offlineDeviceDriver));
            PurgeIfOffline(offlineDeviceDriver);
        }

        /// <summary>
        /// Online drivers are left alone; only offline ones are handed to the purger, with an
        /// information trace.
        /// </summary>
        private void PurgeIfOffline(DanteDeviceDriver offlineDeviceDriver)
        {
            if (offlineDeviceDriver.IsOnline)
            {
                return;
            }

            TRACE_SOURCE.TraceEvent(TraceEventType.Information, 0, "Automatically purging Dante device {0} because it is not online.", offlineDeviceDriver);
            _purger.PurgeDevice(offlineDeviceDriver);
        }

        /// <summary>Gets the next available (unused) config UID.</summary>
        /// <exception cref="System.InvalidOperationException">All 65,535 UIDs have been used.</exception>
        private ushort NextAvailableConfigUid
        {
            // Range(0, ushort.MaxValue) yields 0 through 65534, so 65535 is never returned; First
            // takes the lowest unused value. Example: with 0, 1 and 3 in use the result is 2. The
            // caller must hold the lock.
            get { return Enumerable.Range(0, ushort.MaxValue).Select(i => (ushort)i).First(IsConfigUidUnused); }
        }

        private bool IsConfigUidUnused(ushort configUid)
        {
            return !_configurations.ContainsKey(configUid);
        }
        #endregion

        #region Event handlers

        #region DanteDevicesHost
        /// <summary>
        /// Stops name-clash handling for the removed driver, then relinks or deletes its
        /// configuration through RemoveDanteDevice; the explicit cast throws if the removed driver
        /// is some other non-null type.
        /// </summary>
        private void deviceRemoved(object sender, DeviceEventArgs e)
        {
            var offlineDevice = e.DeviceDriver as DanteDeviceDriver;
            if (offlineDevice != null)
            {
                offlineDevice.AttemptedRenameToOfflineDevice -= handleNameClash;
            }

            RemoveDanteDevice((DanteDeviceDriver)e.DeviceDriver);
        }

        /// <summary>
        /// Only Dante drivers get the name-clash handler; other driver types are ignored.
        /// </summary>
        private void deviceAdded(object sender, DeviceEventArgs e)
        {
            var offlineDevice = e.DeviceDriver as DanteDeviceDriver;
            if (offlineDevice != null)
            {
                offlineDevice.AttemptedRenameToOfflineDevice += handleNameClash;
            }
        }
        #endregion

        #region DanteDeviceOfflineConfiguration
        /// <summary>
        /// Forwards IsNetworked changes as ConfigurationPropertiesChanged, except those from the
        /// configuration that LinkDevice is relinking at that moment.
        /// </summary>
        private void offlineDeviceConfigIsNetworkedChanged(object sender, ConfigurationEventArgs e)
        {
            // This flag is set when one drive is being changed from offline device to live device or visa versa
            if (ReferenceEquals(ConfigurationUndergoingReassignment, sender))
            {
                return;
            }

            OnConfigurationPropertiesChanged(e);
        }
        #endregion

        #region DanteDeviceDriver
        /// <summary>
        /// Called when the sender driver tries to take the name of another driver, e.Target. If a
        /// configuration links the target, it is reassigned to the sender; otherwise the target is
        /// purged if it is offline.
        /// </summary>
        private void handleNameClash(object sender, NameClashEventArgs e)
        {
            var hostOfflineDevice = (DanteDeviceDriver)e.Target;
            // Only the lookup holds the read lock because ReassignConfiguration takes the write
            // lock itself, and NoRecursion would throw on re-entry.
            AssemblyLayoutDirectoryManager config;
            using (_lock.Read())
                config = FindConfiguration(hostOfflineDevice);
            if (config != null)
            {
                var actualDevice = (DanteDeviceDriver)sender;
                TRACE_SOURCE.TraceEvent(TraceEventType.Warning, 0, "Handling attempt to rename Dante device {0} to {1}. Since {1} is offline, it will reconfigured to use {0} as its actual device driver.", actualDevice.Name, hostOfflineDevice.Name);

                // The result is ignored; if reassignment fails, the configuration stays linked to
                // the target and no event is raised.
                ReassignConfiguration(config.Uid, actualDevice);

                return;
            }

            PurgeIfOffline(hostOfflineDevice);
        }
        #endregion
        #endregion
    }
}
