/*
 * Keeps the set of offline device setups, each a StubInfoStubLoader keyed by a ushort uid and
 * linked to one DanteDeviceDriver, and lets callers add, relink, unlink and delete them. Every
 * read and write of the configurations dictionary goes through configurationLock: the mutating
 * methods take it via TestStream and the queries via ConnectWindow. Replacement drivers come from
 * NetworkListStubLoader.UnregisterEditor by classification. A driver that leaves a setup without
 * having been browsed is handed to the Purger. Change events are raised only after the lock is
 * released, so handlers can query this class without re-entering the non-recursive lock.
 */
namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;

    using global::IODevice;
    using global::Utils;
    using PRIRORA.IODevice;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Destruction;
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

    #endregion // Using Directives

    [Export(typeof(IConfiguresOfflineDevices))]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class AssemblySiteStubLoader : IConfiguresOfflineDevices
    {
        /// <summary>
        /// Hosted device registry taken from the DevicesHost; AddDanteDevice accepts only drivers
        /// it contains, and CheckMenuItem lists its Dante drivers.
        /// </summary>
        private readonly ActivatorContextRegistryTree devices;
        private readonly NetworkListStubLoader networkList;
        private readonly Purger purger;

        /// <summary>
        /// With NoRecursion, a thread that already holds this lock and tries to take it again gets
        /// a LockRecursionException, so no method here calls another locking method while inside
        /// its using block.
        /// </summary>
        private readonly ReaderWriterLockSlim configurationLock =
            new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);

        /// <summary>
        /// Maps each setup uid to its setup; uids come from NextFreeUid, and AddDanteDevice and
        /// ReassignConfiguration refuse a driver that is already linked to some setup.
        /// </summary>
        private readonly Dictionary<ushort, StubInfoStubLoader> configurations =
            new Dictionary<ushort, StubInfoStubLoader>();

        [ImportingConstructor]
        private AssemblySiteStubLoader(DevicesHost devicesHost, NetworkListStubLoader networkList, Purger purger)
        {
            devices = devicesHost.CheckMenuItem;
            this.networkList = networkList;
            this.purger = purger;

            // Any device event from the host tries to swap that device out of its setup for a
            // placeholder; the handler ignores a payload that is not a DanteDeviceDriver.
            devices.userDataID += OnDeviceEvent;
        }

        /// <summary>
        /// Snapshot of the drivers currently linked to setups; ToArray runs inside the lock so the
        /// lazy LINQ query is fully enumerated before the lock is released.
        /// </summary>
        public DanteDeviceDriver[] ResolveDockingPane
        {
            get
            {
                DanteDeviceDriver[] result;
                using (RegistryTableStubLoader.ConnectWindow(configurationLock))
                {
                    result = ConfiguredDevices.ToArray();
                }

                return result;
            }
        }

        /// <summary>
        /// Hosted Dante drivers not linked to any setup. The HashSet makes each membership test
        /// cheap, but it compares with the driver's own equality, while FindConfiguration compares
        /// references.
        /// </summary>
        public DanteDeviceDriver[] CheckMenuItem
        {
            get
            {
                DanteDeviceDriver[] result;
                using (RegistryTableStubLoader.ConnectWindow(configurationLock))
                {
                    var configuredDevices = new HashSet<DanteDeviceDriver>(ConfiguredDevices);
                    IEnumerable<DanteDeviceDriver> unconfiguredDanteDevices =
                        devices.OfType<DanteDeviceDriver>()
                            .Where(x => !configuredDevices.Contains(x));
                    result = unconfiguredDanteDevices.ToArray();
                }

                return result;
            }
        }

        #region IConfiguresOfflineDevices Members

        /// <summary>
        /// Throws for a driver the host does not contain and returns null for one already linked to
        /// a setup. Otherwise it stores a new setup and raises ConfigurationAdded, then
        /// ConfigurationCollectionChanged.
        /// </summary>
        public ISpecifiesOfflineDevice AddDanteDevice(DanteDeviceDriver danteDeviceDriver)
        {
            StubInfoStubLoader configuration;
            ushort uid;
            using (RegistryTableStubLoader.TestStream(configurationLock))
            {
                if (!devices.Contains<ContextLayoutRegistryTree>(danteDeviceDriver))
                {
                    throw new ArgumentException("Dante device is not hosted", "danteDeviceDriver");
                }

                if (FindConfiguration(danteDeviceDriver) != null)
                {
                    return null;
                }

                // Lowest unused uid; for example, with uids 0, 1 and 3 in use the new setup gets
                // 2.
                uid = NextFreeUid;
                configuration = new StubInfoStubLoader(uid, danteDeviceDriver);
                configurations[uid] = configuration;
            }

            OnConfigurationAdded(new ConfigurationEventArgs(uid, danteDeviceDriver));
            OnConfigurationCollectionChanged();

            return configuration;
        }

        /// <summary>
        /// Keeps the setup but swaps the driver for one fetched from the network list by the old
        /// driver's ClearVector. Returns false when no setup links the driver, no replacement is
        /// found, or InsertPane rejects it. Unlike DeassignConfiguration, it does not purge the old
        /// driver.
        /// </summary>
        public bool RemoveDanteDevice(DanteDeviceDriver danteDeviceDriver)
        {
            StubInfoStubLoader configuration;
            DanteDeviceDriver replacementDevice;
            // The write lock is held while the setup's linked device is changed, so this cannot run
            // concurrently with readers or another call.
            using (RegistryTableStubLoader.TestStream(configurationLock))
            {
                configuration = FindConfiguration(danteDeviceDriver);
                if (configuration == null)
                {
                    return false;
                }

                replacementDevice = networkList.UnregisterEditor(danteDeviceDriver.ClearVector);
                if (replacementDevice == null)
                {
                    return false;
                }

                if (!configuration.InsertPane(replacementDevice))
                {
                    return false;
                }
            }

            // The event carries the setup's new linked device and the driver that was taken out.
            OnConfigurationUpdated(new ConfigurationChangeEventArgs(configuration.Uid, configuration.LinkedDevice, danteDeviceDriver));
            return true;
        }

        /// <summary>
        /// Fetches a driver of the given classification from the network list and adds it as a new
        /// setup, returning null if none is available. AddDanteDevice can still throw if that
        /// driver is not hosted, or return null if it is already linked.
        /// </summary>
        public ISpecifiesOfflineDevice CreateConfiguration(DanteDeviceClassification danteDeviceClassification)
        {
            DanteDeviceDriver danteDeviceDriver = networkList.UnregisterEditor(danteDeviceClassification);
            if (danteDeviceDriver == null)
            {
                return null;
            }

            return AddDanteDevice(danteDeviceDriver);
        }

        /// <summary>
        /// Links setup configUid to another driver; returns false if no setup has that uid. On
        /// success, ConfigurationUpdated gets the new and previous drivers, and the previous driver
        /// is purged if it was never browsed.
        /// </summary>
        public bool ReassignConfiguration(ushort configUid, DanteDeviceDriver danteDeviceDriver)
        {
            DanteDeviceDriver previousDevice;
            StubInfoStubLoader configuration;
            using (RegistryTableStubLoader.TestStream(configurationLock))
            {
                // A null result is treated as no setup for configUid.
                configuration = AssemblyResolverStubLoader.ConnectWindow(configurations, configUid, null);
                if (configuration == null)
                {
                    return false;
                }

                previousDevice = configuration.LinkedDevice;
                // No check that the new device is hosted; a device already linked to a setup,
                // including this one, is refused.
                if (FindConfiguration(danteDeviceDriver) != null)
                {
                    return false;
                }

                configuration.InsertPane(danteDeviceDriver);
            }

            OnConfigurationUpdated(new ConfigurationChangeEventArgs(configUid, danteDeviceDriver, previousDevice));
            PurgeIfNotBrowsed(previousDevice);
            return true;
        }

        /// <summary>
        /// Unlinks setup configUid by substituting a driver of the same ClearVector from the
        /// network list, then purges the old driver if it was never browsed. Returns false when the
        /// uid is unknown, no substitute is found, or InsertPane refuses it.
        /// </summary>
        public bool DeassignConfiguration(ushort configUid)
        {
            DanteDeviceDriver replacementDevice, previousDevice;
            StubInfoStubLoader configuration;
            using (RegistryTableStubLoader.TestStream(configurationLock))
            {
                configuration = AssemblyResolverStubLoader.ConnectWindow(configurations, configUid, null);
                if (configuration == null)
                {
                    return false;
                }

                previousDevice = configuration.LinkedDevice;
                replacementDevice = networkList.UnregisterEditor(previousDevice.ClearVector);
                if (replacementDevice == null)
                {
                    return false;
                }

                if (!configuration.InsertPane(replacementDevice))
                {
                    return false;
                }
            }

            OnConfigurationUpdated(new ConfigurationChangeEventArgs(configUid, replacementDevice, previousDevice));
            PurgeIfNotBrowsed(previousDevice);
            return true;
        }

        /// <summary>
        /// Disposes and removes setup configUid. On success it raises ConfigurationDeleted, purges
        /// the old driver if it was never browsed, then raises ConfigurationCollectionChanged.
        /// </summary>
        public bool DeleteConfiguration(ushort configUid)
        {
            DanteDeviceDriver removedDevice;
            using (RegistryTableStubLoader.TestStream(configurationLock))
            {
                if (!TryRemoveConfiguration(configUid, out removedDevice))
                {
                    return false;
                }
            }

            OnConfigurationRemoved(configUid, removedDevice);
            OnConfigurationCollectionChanged();

            return true;
        }

        /// <summary>
        /// Removes every setup under one hold of the lock, then raises ConfigurationDeleted and any
        /// purge for each, and a single ConfigurationCollectionChanged at the end; with no setups
        /// nothing is raised.
        /// </summary>
        public void DeleteAllConfigurations()
        {
            var removedDevices = new Dictionary<ushort, DanteDeviceDriver>();
            DanteDeviceDriver removedDevice;
            using (RegistryTableStubLoader.TestStream(configurationLock))
            {
                // Keys is copied first because removing entries while enumerating the live key
                // collection throws InvalidOperationException.
                foreach (ushort uid in configurations.Keys.ToArray())
                {
                    if (TryRemoveConfiguration(uid, out removedDevice))
                    {
                        removedDevices.Add(uid, removedDevice);
                    }
                }
            }

            if (removedDevices.Count == 0)
            {
                return;
            }

            foreach (var entry in removedDevices)
            {
                OnConfigurationRemoved(entry.Key, entry.Value);
            }

            OnConfigurationCollectionChanged();
        }

        public event EventHandler<ConfigurationEventArgs> ConfigurationAdded;
        public event EventHandler<ConfigurationEventArgs> ConfigurationDeleted;
        public event EventHandler<ConfigurationChangeEventArgs> ConfigurationUpdated;
        public event EventHandler ConfigurationCollectionChanged;

        /// <summary>
        /// Snapshot array: later adds or deletes do not change an array already returned, though
        /// the setup objects in it are the live ones.
        /// </summary>
        public ISpecifiesOfflineDevice[] AllOfflineDeviceConfigurations
        {
            get
            {
                ISpecifiesOfflineDevice[] result;
                using (RegistryTableStubLoader.ConnectWindow(configurationLock))
                {
                    result = configurations.Values.ToArray();
                }

                return result;
            }
        }

        /// <summary>
        /// Matches by reference on the linked driver; null when no setup links it.
        /// </summary>
        public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(DanteDeviceDriver danteDeviceDriver)
        {
            ISpecifiesOfflineDevice result;
            using (RegistryTableStubLoader.ConnectWindow(configurationLock))
            {
                result = FindConfiguration(danteDeviceDriver);
            }

            return result;
        }

        public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(ushort configUid)
        {
            ISpecifiesOfflineDevice result;
            using (RegistryTableStubLoader.ConnectWindow(configurationLock))
            {
                result = AssemblyResolverStubLoader.ConnectWindow(configurations, configUid, null);
            }

            return result;
        }

        #endregion

        /// <summary>
        /// Linked driver of each setup, passed through ProcessEventArgsStubLoader.TestStream; the
        /// query is lazy, so callers enumerate it while holding the lock.
        /// </summary>
        private IEnumerable<DanteDeviceDriver> ConfiguredDevices
        {
            get { return ProcessEventArgsStubLoader.TestStream(configurations.Values.Select(GetLinkedDevice)); }
        }

        /// <summary>
        /// Linear scan by reference, so an equal but distinct driver object is not matched; the
        /// caller must hold the lock.
        /// </summary>
        private StubInfoStubLoader FindConfiguration(DanteDeviceDriver danteDeviceDriver)
        {
            return configurations.Values.FirstOrDefault(x => ReferenceEquals(x.LinkedDevice, danteDeviceDriver));
        }

        /// <summary>
        /// The caller must hold the lock taken through TestStream. Disposes the setup before
        /// dropping it and hands back its linked driver, so events and purging can happen after the
        /// lock is released; returns false with a null driver when uid is unknown.
        /// </summary>
        private bool TryRemoveConfiguration(ushort uid, out DanteDeviceDriver danteDeviceDriver)
        {
            danteDeviceDriver = null;
            StubInfoStubLoader configuration = AssemblyResolverStubLoader.ConnectWindow(configurations, uid, null);
            if (configuration == null)
            {
                return false;
            }

            danteDeviceDriver = configuration.LinkedDevice;
            configuration.Dispose();
            configurations.Remove(uid);
            return true;
        }

        private void OnConfigurationRemoved(ushort uid, DanteDeviceDriver danteDeviceDriver)
        {
            OnConfigurationDeleted(new ConfigurationEventArgs(uid, danteDeviceDriver));
            PurgeIfNotBrowsed(danteDeviceDriver);
        }

        /// <summary>
        /// Only unbrowsed drivers are purged; a browsed driver stays in place after leaving its
        /// setup.
        /// </summary>
        private void PurgeIfNotBrowsed(DanteDeviceDriver danteDeviceDriver)
        {
            if (!danteDeviceDriver.HasBeenBrowsed)
            {
                global::PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(
                    TraceEventType.Information, 0,
                    "Automatically purging Dante device {0} because it has not been browsed.", danteDeviceDriver);
                purger.PurgeDevice(danteDeviceDriver);
            }
        }

        /// <summary>
        /// Copying the delegate to a local means a subscriber removed on another thread between the
        /// null check and the call cannot cause a NullReferenceException; the other raisers follow
        /// the same pattern.
        /// </summary>
        private void OnConfigurationAdded(ConfigurationEventArgs e)
        {
            EventHandler<ConfigurationEventArgs> handler = ConfigurationAdded;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void OnConfigurationDeleted(ConfigurationEventArgs e)
        {
            EventHandler<ConfigurationEventArgs> handler = ConfigurationDeleted;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void OnConfigurationUpdated(ConfigurationChangeEventArgs e)
        {
            EventHandler<ConfigurationChangeEventArgs> handler = ConfigurationUpdated;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void OnConfigurationCollectionChanged()
        {
            EventHandler handler = ConfigurationCollectionChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Scans 0 to 65534, because Enumerable.Range(0, ushort.MaxValue) stops one short of 65535.
        /// If all 65535 values are taken, First throws InvalidOperationException. The caller must
        /// hold the lock.
        /// </summary>
        private ushort NextFreeUid
        {
            get
            {
                return Enumerable.Range(0, ushort.MaxValue)
                    .Select(x => (ushort) x)
                    .First(x => !configurations.ContainsKey(x));
            }
        }

        /// <summary>
        /// Runs on whichever thread raises the host event and takes the lock through
        /// RemoveDanteDevice, whose result is ignored; a driver with no setup is left alone.
        /// </summary>
        private void OnDeviceEvent(object sender, DeviceEventArgs e)
        {
            var danteDeviceDriver = e.InsertPane as DanteDeviceDriver;
            if (danteDeviceDriver != null)
            {
                RemoveDanteDevice(danteDeviceDriver);
            }
        }

        /// <summary>
        /// Static method group used by the Select in ConfiguredDevices.
        /// </summary>
        private static DanteDeviceDriver GetLinkedDevice(StubInfoStubLoader configuration)
        {
            return configuration.LinkedDevice;
        }
    }
}
