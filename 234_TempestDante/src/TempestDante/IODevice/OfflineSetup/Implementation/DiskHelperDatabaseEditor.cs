/*
 * Keeps the registry of offline device configurations, each stored under a 16-bit uid and linked
 * to one DanteDeviceDriver, and lets callers add, reconfigure, reassign, deassign and delete them.
 * Each public mutator changes the dictionary under the write side of configurationLock, then,
 * after releasing it, raises its Added, Deleted, Updated or CollectionChanged events, and most
 * pass the driver they unlinked to the Purger when it is not online. Replacement drivers come from
 * the ActivatorSiteDatabaseEditor factory. Relinking goes through AssignDevice, so
 * IsNetworkedChanged raised during the switch is not forwarded. Host add and remove events attach
 * each Dante driver's rename-clash handler and drop configurations of drivers leaving the host.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Destruction;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using DevicesHost = PRIRORA.TempestDante.IODevice.DevicesHost;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary>
    /// MEF exports it under the interface and under its own type; Shared gives one instance per
    /// container, so all importers share one dictionary and one set of host subscriptions.
    /// </summary>
    [Export(typeof(IConfiguresOfflineDevices))]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
    internal sealed class DiskHelperDatabaseEditor : IConfiguresOfflineDevices
    {
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("TempestDante.IODevice.OfflineSetup.Implementation.ConfigurationContainer", SourceLevels.Information);

        /// <summary>
        /// Creates replacement drivers, either unconfigured ones from a classification or ones
        /// built from DanteDeviceSettings; every call site treats a null result as failure.
        /// </summary>
        private readonly ActivatorSiteDatabaseEditor deviceFactory;
        /// <summary>
        /// Used only through PurgeIfOffline.
        /// </summary>
        private readonly Purger purger;

        /// <summary>
        /// Guards configurations and ConfigurationUndergoingReassignment. With NoRecursion, a
        /// thread that holds the lock and tries to enter it again gets a LockRecursionException.
        /// That is why the public methods here don't call one another inside a using block, and why
        /// they raise their own events only after it.
        /// </summary>
        private readonly ReaderWriterLockSlim configurationLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);

        /// <summary>
        /// An entry keeps the uid it was created with as its key until it is removed; lookups by
        /// driver scan the values instead.
        /// </summary>
        private readonly Dictionary<ushort, ResourceManagerDatabaseEditor> configurations = new Dictionary<ushort, ResourceManagerDatabaseEditor>();

        [ImportingConstructor]
        private DiskHelperDatabaseEditor(ActivatorSiteDatabaseEditor deviceFactory, Purger purger)
        {
            this.deviceFactory = deviceFactory;
            this.purger = purger;

            DevicesHost.Instance.HostedDevices.RemovedDevice += OnHostedDeviceRemoved;
            DevicesHost.Instance.HostedDevices.AddedDevice += OnHostedDeviceAdded;
        }

        /// <summary>
        /// Set only by AssignDevice, for the length of one DisconnectStub call, so
        /// OnConfigurationIsNetworkedChanged can tell a change caused by relinking from one to
        /// report.
        /// </summary>
        private ISpecifiesOfflineDevice ConfigurationUndergoingReassignment { get; set; }

        #region Devices
        /// <summary>
        /// Registers a hosted driver under the lowest free uid and returns the new configuration.
        /// For example, with uids 0, 1 and 3 in use the new entry gets uid 2. A driver not in
        /// DevicesHost causes an ArgumentException.
        /// </summary>
        public ISpecifiesOfflineDevice AddDanteDevice ( DanteDeviceDriver danteDeviceDriver, bool? overrideHasEverBeenBrowsed )
        {
            ResourceManagerDatabaseEditor configuration;
            ushort configurationUid;
            using (configurationLock.Write())
            {
                if (!DevicesHost.Instance.HostedDevices.Contains( danteDeviceDriver ))
                    throw new ArgumentException( "Dante device is not hosted", "danteDeviceDriver" );

                // A duplicate is not an error: the caller gets null and no events are raised.
                if (FindConfiguration( danteDeviceDriver ) != null)
                    return null;

                // Computed inside the write lock, so two concurrent adds can't pick the same uid.
                configurationUid = NextFreeUid;

                configuration = new ResourceManagerDatabaseEditor( configurationUid, danteDeviceDriver, overrideHasEverBeenBrowsed );
                // Every path that removes the entry unhooks this handler again.
                configuration.IsNetworkedChanged += OnConfigurationIsNetworkedChanged;
                configurations[configurationUid] = configuration;
            }

            // generate the event outside of the lock just to be prudent
            OnConfigurationAdded( new ConfigurationEventArgs( configurationUid, danteDeviceDriver ) );
            OnConfigurationCollectionChanged();

            return configuration;
        }

        /// <summary>
        /// Rather than losing the configuration of a departing driver, this relinks it to a fresh
        /// unconfigured driver of the same classification. The configuration is deleted only when
        /// the factory returns null. Returns false when the driver has no configuration or
        /// relinking fails.
        /// </summary>
        public bool RemoveDanteDevice ( DanteDeviceDriver danteDeviceDriver )
        {
            ResourceManagerDatabaseEditor configuration;
            ushort? deletedUid = null;
            using (configurationLock.Write())
            {
                configuration = FindConfiguration( danteDeviceDriver );
                if (configuration == null)
                    return false;

                var replacementDevice = deviceFactory.EnableQueue( danteDeviceDriver.Classification );
                if (replacementDevice == null)
                {
                    // if creation of replacement device fails, just delete the device
                    traceSource.TraceEvent( TraceEventType.Warning, 0, "Failed to replace Dante device ({0}) undergoing removal from offline setup; deleting {1}.", danteDeviceDriver, configuration );

                    // The configuration is unhooked, removed and disposed; its deletion is
                    // announced after the lock is released.
                    deletedUid = configuration.Uid;
                    configuration.IsNetworkedChanged -= OnConfigurationIsNetworkedChanged;
                    configurations.Remove( configuration.Uid );
                    configuration.Dispose ();
                }
                else
                {
                    // On failure no event is raised and the method returns false.
                    if (!AssignDevice( configuration, replacementDevice, false ))
                        return false;
                }
            }
            // On the delete path, the uid captured before disposal is reported as a deletion.
            if (deletedUid.HasValue)
            {
                OnConfigurationDeleted( new ConfigurationEventArgs( deletedUid.Value, danteDeviceDriver ) );
                OnConfigurationCollectionChanged();
                return true;
            }
            // LinkedDevice is read after the lock is released, so it reports the driver linked
            // when this line runs.
            OnConfigurationUpdated( new ConfigurationChangeEventArgs( configuration.Uid, configuration.LinkedDevice, danteDeviceDriver ) );

            return true;
        }

        /// <summary>
        /// Runs outside the lock because AddDanteDevice takes the write lock itself. Null means
        /// either the factory failed or AddDanteDevice found the driver already configured.
        /// </summary>
        public ISpecifiesOfflineDevice CreateConfiguration ( DanteDeviceClassification danteDeviceClassification )
        {
            var danteDevice = deviceFactory.EnableQueue( danteDeviceClassification );
            if (danteDevice == null)
                return null;

            return ( (IConfiguresOfflineDevices) this ).AddDanteDevice( danteDevice, null );
        }

        /// <summary>
        /// Swaps the driver of an unnetworked, offline configuration for a new one with the same
        /// name and classification but the given capabilities. Returns false with nothing changed
        /// for an unknown uid, a networked configuration, or a linked driver that is missing or
        /// online.
        /// </summary>
        public bool Reconfigure ( ushort configUid, Capabilities capabilities )
        {
            DanteDeviceDriver danteDevice;
            DanteDeviceDriver danteDeviceOld;
            DanteDeviceSettings settings;
            bool assigned;
            using (configurationLock.Write())
            {
                var offlineDevice = configurations.TryGetValueOrDefault( configUid );
                if (offlineDevice == null)
                    return false;

                if (offlineDevice.IsNetworked)
                    return false;

                danteDeviceOld = offlineDevice.LinkedDevice;
                if ((danteDeviceOld == null) || danteDeviceOld.IsOnline)
                {
                    traceSource.TraceEvent( TraceEventType.Warning, 0, "Aborting reconfiguration of {0} with [{1}] because the device is online.", danteDeviceOld, capabilities );
                    return false;
                }

                // Name and classification are captured before the rename, so settings.Name is both
                // the new driver's name and the value that restores the old one.
                settings = new DanteDeviceSettings { Name = danteDeviceOld.Name, Classification = danteDeviceOld.Classification, Capabilities = capabilities };
                // This rename is rolled back if creating or assigning the replacement fails
                // below.
                danteDeviceOld.Name = "Unconfigured";

                danteDevice = deviceFactory.EnableQueue( settings );
                if (danteDevice == null)
                {
                    danteDeviceOld.Name = settings.Name;
                    return false;
                }

                assigned = AssignDevice( offlineDevice, danteDevice, false );
            }
            // The new driver holds the name, so it is purged, outside the lock, before the old
            // driver takes the name back.
            if (!assigned)
            {
                PurgeIfOffline( danteDevice );
                danteDeviceOld.Name = settings.Name;
                return false;
            }
            // Updated lists the new driver before the replaced one, as the other relinking methods
            // do.
            OnConfigurationUpdated( new ConfigurationChangeEventArgs( configUid, danteDevice, danteDeviceOld ) );
            PurgeIfOffline( danteDeviceOld );

            return true;
        }

        /// <summary>
        /// Passes the given driver's HasBeenBrowsed as the override. Returns false for an unknown
        /// uid or a failed assignment; otherwise it raises Updated and purges the previous driver
        /// if it is offline.
        /// </summary>
        public bool ReassignConfiguration ( ushort configUid, DanteDeviceDriver danteDeviceDriver )
        {
            DanteDeviceDriver danteDeviceOld;
            using (configurationLock.Write())
            {
                var offlineDevice = configurations.TryGetValueOrDefault( configUid );
                if (offlineDevice == null)
                    return false;

                danteDeviceOld = offlineDevice.LinkedDevice;

                if (!AssignDevice( offlineDevice, danteDeviceDriver, danteDeviceDriver.HasBeenBrowsed ))
                    return false;
            }
            OnConfigurationUpdated( new ConfigurationChangeEventArgs( configUid, danteDeviceDriver, danteDeviceOld ) );
            PurgeIfOffline( danteDeviceOld );

            return true;
        }

        /// <summary>
        /// Detaches the configuration by linking it to a new unconfigured driver of the current
        /// driver's classification. Nothing is raised when the uid is unknown, the factory returns
        /// null or the assignment fails.
        /// </summary>
        public bool DeassignConfiguration ( ushort configUid )
        {
            DanteDeviceDriver danteDeviceUnconfigured;
            DanteDeviceDriver danteDeviceOld;
            using (configurationLock.Write())
            {
                var offlineDevice = configurations.TryGetValueOrDefault( configUid );
                if (offlineDevice == null)
                    return false;

                danteDeviceOld = offlineDevice.LinkedDevice;
                danteDeviceUnconfigured = deviceFactory.EnableQueue( danteDeviceOld.Classification );
                if (danteDeviceUnconfigured == null)
                    return false;

                if (!AssignDevice( offlineDevice, danteDeviceUnconfigured, false ))
                    return false;
            }
            OnConfigurationUpdated( new ConfigurationChangeEventArgs( configUid, danteDeviceUnconfigured, danteDeviceOld ) );
            PurgeIfOffline( danteDeviceOld );

            return true;
        }

        /// <summary>
        /// The linked driver is captured inside the lock so it can be announced and purged after
        /// release.
        /// </summary>
        public bool DeleteConfiguration ( ushort configUid )
        {
            DanteDeviceDriver danteDeviceDriver;
            using (configurationLock.Write())
            {
                if (!RemoveConfiguration( configUid, out danteDeviceDriver ))
                    return false;
            }
            NotifyConfigurationDeleted( configUid, danteDeviceDriver );
            OnConfigurationCollectionChanged();

            return true;
        }

        public void DeleteAllConfigurations ()
        {
            var danteDevices = new Dictionary<ushort, DanteDeviceDriver>();
            using (configurationLock.Write())
            {
                // Keys are copied first because removing from a Dictionary while enumerating its
                // Keys throws InvalidOperationException.
                var keys = configurations.Keys.ToArray();
                foreach (var configUid in keys)
                {
                    DanteDeviceDriver danteDeviceDriver;
                    if (RemoveConfiguration( configUid, out danteDeviceDriver ))
                        danteDevices.Add( configUid, danteDeviceDriver );
                }
            }
            // With nothing removed, no events fire. Otherwise each removed configuration gets its
            // own Deleted and purge, and CollectionChanged fires once; three configurations give
            // three Deleted events and one CollectionChanged.
            if (danteDevices.Count == 0)
                return;

            foreach (var device in danteDevices)
                NotifyConfigurationDeleted( device.Key, device.Value );
            OnConfigurationCollectionChanged();
        }

        public event EventHandler<ConfigurationEventArgs> ConfigurationAdded;

        private void OnConfigurationAdded ( ConfigurationEventArgs e )
        {
            // The delegate is copied to a local so that a handler unsubscribing on another thread
            // between the check and the call can't leave null to invoke; the other raisers do the
            // same.
            var eh = ConfigurationAdded;
            if (eh != null)
                eh( this, e );
        }

        public event EventHandler<ConfigurationEventArgs> ConfigurationDeleted;

        private void OnConfigurationDeleted ( ConfigurationEventArgs e )
        {
            var eh = ConfigurationDeleted;
            if (eh != null)
                eh( this, e );
        }


        public event EventHandler<ConfigurationChangeEventArgs> ConfigurationUpdated;

        private void OnConfigurationUpdated ( ConfigurationChangeEventArgs e )
        {
            var eh = ConfigurationUpdated;
            if (eh != null)
                eh( this, e );
        }

        /// <summary>
        /// Raised only from OnConfigurationIsNetworkedChanged, for a configuration that
        /// AssignDevice is not relinking at that moment.
        /// </summary>
        public event EventHandler<ConfigurationEventArgs> ConfigurationPropertiesChanged;

        private void OnConfigurationPropertiesChanged ( ConfigurationEventArgs e )
        {
            var eh = ConfigurationPropertiesChanged;
            if (eh != null)
                eh( this, e );
        }

        /// <summary>
        /// Always fires after the specific Added or Deleted event of the same operation.
        /// </summary>
        public event EventHandler ConfigurationCollectionChanged;

        private void OnConfigurationCollectionChanged ()
        {
            var eh = ConfigurationCollectionChanged;
            if (eh != null)
                eh( this, EventArgs.Empty );
        }

        /// <summary>
        /// A snapshot taken under the read lock; later changes don't show in the array.
        /// </summary>
        public ISpecifiesOfflineDevice[] AllOfflineDeviceConfigurations
        {
            get
            {
                using (configurationLock.Read())
                    return configurations.Values.ToArray<ISpecifiesOfflineDevice>();
            }
        }

        public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration ( DanteDeviceDriver danteDeviceDriver )
        {
            using (configurationLock.Read())
                return FindConfiguration( danteDeviceDriver );
        }

        public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration ( ushort configUid )
        {
            using (configurationLock.Read())
                return configurations.TryGetValueOrDefault( configUid );
        }

        #endregion

        /// <summary>
        /// Linear scan comparing LinkedDevice with ==, returning the first match or null; callers
        /// must hold configurationLock.
        /// </summary>
        private ResourceManagerDatabaseEditor FindConfiguration ( DanteDeviceDriver danteDeviceDriver )
        {
            return configurations.Values.FirstOrDefault( c => c.LinkedDevice == danteDeviceDriver );
        }

        /// <summary>
        /// Returns the result of DisconnectStub. The finally block clears the reassignment mark
        /// even if DisconnectStub throws. Every caller holds the write lock, so another thread
        /// can't overwrite the mark.
        /// </summary>
        private bool AssignDevice ( ResourceManagerDatabaseEditor configuration, DanteDeviceDriver danteDeviceDriver, bool? overrideHasEverBeenBrowsed = null )
        {
            ConfigurationUndergoingReassignment = configuration;
            try
            {
                return configuration.DisconnectStub( danteDeviceDriver, overrideHasEverBeenBrowsed );
            }
            finally
            {
                ConfigurationUndergoingReassignment = null;
            }
        }

        /// <summary>
        /// Caller must hold the write lock. For an unknown uid it returns false with a null driver.
        /// Otherwise the handler is unhooked before Dispose, so no networked-state change from the
        /// disposed configuration is forwarded.
        /// </summary>
        private bool RemoveConfiguration ( ushort configUid, out DanteDeviceDriver danteDeviceDriver )
        {
            danteDeviceDriver = null;
            var configuration = configurations.TryGetValueOrDefault( configUid );
            if (configuration == null)
                return false;

            danteDeviceDriver = configuration.LinkedDevice;
            configuration.IsNetworkedChanged -= OnConfigurationIsNetworkedChanged;
            configuration.Dispose ();
            configurations.Remove( configUid );

            return true;
        }

        /// <summary>
        /// The deletion is announced before PurgeDevice runs on the driver.
        /// </summary>
        private void NotifyConfigurationDeleted ( ushort configUid, DanteDeviceDriver danteDeviceDriver )
        {
            OnConfigurationDeleted( new ConfigurationEventArgs( configUid, danteDeviceDriver ) );
            PurgeIfOffline( danteDeviceDriver );
        }

        private void PurgeIfOffline ( DanteDeviceDriver danteDeviceDriver )
        {
            if (danteDeviceDriver.IsOnline)
                return;

            traceSource.TraceEvent( TraceEventType.Information, 0, "Automatically purging Dante device {0} because it is not online.", danteDeviceDriver );
            purger.PurgeDevice( danteDeviceDriver );
        }

        /// <summary>
        /// Scans upward from 0 and returns the first uid not in use. Enumerable.Range(0,
        /// UInt16.MaxValue) yields 0 through 65534, so 65535 is never handed out, and First throws
        /// InvalidOperationException when all 65535 are taken. Read only under the write lock.
        /// </summary>
        private ushort NextFreeUid
        {
            get { return Enumerable.Range( 0, UInt16.MaxValue ).Select( i => (ushort) i ).First( IsUidFree ); }
        }

        /// <summary>
        /// Detaches the rename-clash handler that OnHostedDeviceAdded attached.
        /// </summary>
        private void OnHostedDeviceRemoved ( object sender, DeviceEventArgs e )
        {
            var danteDeviceDriver = e.DeviceDriver as DanteDeviceDriver;
            if (danteDeviceDriver != null)
                danteDeviceDriver.AttemptedRenameToOfflineDevice -= OnAttemptedRenameToOfflineDevice;

            // Non-Dante drivers are ignored; RemoveDanteDevice returns false for a
            // driver that has no configuration.
            if (danteDeviceDriver != null)
                RemoveDanteDevice( danteDeviceDriver );
        }

        /// <summary>
        /// Only drivers added after this instance subscribed get the rename-clash handler.
        /// </summary>
        private void OnHostedDeviceAdded ( object sender, DeviceEventArgs e )
        {
            var danteDeviceDriver = e.DeviceDriver as DanteDeviceDriver;
            if (danteDeviceDriver != null)
                danteDeviceDriver.AttemptedRenameToOfflineDevice += OnAttemptedRenameToOfflineDevice;
        }

        /// <summary>
        /// sender is compared by reference with the configuration being relinked; a match means the
        /// change comes from the relink itself.
        /// </summary>
        private void OnConfigurationIsNetworkedChanged ( object sender, ConfigurationEventArgs e )
        {
            if (ConfigurationUndergoingReassignment == sender)
            {
                // ignore
                return;
            }
            OnConfigurationPropertiesChanged( e );
        }

        /// <summary>
        /// FindConfiguration here runs under the read lock, which is released before
        /// ReassignConfiguration takes the lock itself.
        /// </summary>
        private void OnAttemptedRenameToOfflineDevice ( object sender, NameClashEventArgs e )
        {
            // e.Target is the driver that already has the requested name; sender is the driver
            // trying to take it, as the trace message below shows.
            var danteDeviceSource = (DanteDeviceDriver) e.Target;

            // see if this device has an offline device config for it
            ResourceManagerDatabaseEditor configuration;
            using (configurationLock.Read())
                configuration = FindConfiguration( danteDeviceSource );
            // When the name holder backs a configuration, the configuration moves to the renaming
            // driver, and ReassignConfiguration purges the old holder if it is offline. If the
            // configuration is deleted in between, ReassignConfiguration returns false.
            if (configuration != null)
            {
                var danteDeviceTarget = (DanteDeviceDriver) sender;
                // rename happening but target with same name exists
                traceSource.TraceEvent( TraceEventType.Warning, 0, "Handling attempt to rename Dante device {0} to {1}. Since {1} is offline, it will reconfigured to use {0} as its actual device driver.", danteDeviceTarget.Name, danteDeviceSource.Name );
                ReassignConfiguration( configuration.Uid, danteDeviceTarget );
            }
            else
                PurgeIfOffline( danteDeviceSource );
        }

        /// <summary>
        /// The predicate NextFreeUid uses; the caller must hold configurationLock.
        /// </summary>
        private bool IsUidFree ( ushort configUid )
        {
            return !configurations.ContainsKey( configUid );
        }
    }
}
