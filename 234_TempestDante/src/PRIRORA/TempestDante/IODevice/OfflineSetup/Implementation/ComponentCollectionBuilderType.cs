using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Security.Permissions;
using System.Threading;
using PRIRORA.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Destruction;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IConfiguresOfflineDevices))]
    [Export]
	internal sealed class ComponentCollectionBuilderType : IConfiguresOfflineDevices
	{
        #region Private variables

        private readonly ReaderWriterLockSlim parentName = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
	    private readonly DeviceCollection nextWrapper;
	    private readonly Dictionary<ushort, OutlineResolverBuilderType> lastSyncObject = new Dictionary<ushort, OutlineResolverBuilderType>();
        private readonly BookmarkSiteBuilderType containerSet;
        private readonly Purger previousNode;
        private EventHandler<ConfigurationEventArgs> optionsPosition;
        private EventHandler<ConfigurationEventArgs> propStore;
        private EventHandler<ConfigurationChangeEventArgs> timerEnabled;
        private EventHandler<ConfigurationEventArgs> activeQuery;
        private EventHandler firstUri;
        private ISpecifiesOfflineDevice nextLine;

        #endregion

        #region Constructor

        [ImportingConstructor]
        private ComponentCollectionBuilderType(DevicesHost parentName, BookmarkSiteBuilderType lastSyncObject, Purger nextWrapper)
	    {
            //
            // Get notified of device addition and removal.
            //

            this.nextWrapper = parentName.HostedDevices;

            containerSet = lastSyncObject;

            previousNode = nextWrapper;

	        this.nextWrapper.RemovedDevice += ViewResource;
	        this.nextWrapper.AddedDevice += OrderLine;
        }

        #endregion

        #region Private properties

	    private ISpecifiesOfflineDevice ConfigurationUndergoingReassignment
	    {
            //
            // Indicate which configuration is being reassigned a different device.
            //

	        get { return nextLine; }
	        set { nextLine = value; }
	    }

	    #endregion

        #region Managing Dante devices
        
        public ISpecifiesOfflineDevice AddDanteDevice(DanteDeviceDriver danteDeviceDriver)
	    {
	        ushort newUid;
            OutlineResolverBuilderType newConfiguration;

	        // Events are raised only after the write lock is released, so handlers may call back
	        // into this class; the lock uses NoRecursion, and re-entering it from the same thread
	        // would throw.
	        using (parentName.Write())
	        {
                // PRECONDITIONS
                if (!nextWrapper.Contains(danteDeviceDriver)) throw new ArgumentException("Dante device is not hosted", "danteDeviceDriver");

	            // A driver may back at most one configuration; if it already does, nothing is
	            // added, null is returned and no event fires.
	            if (EditProcess(danteDeviceDriver) != null) return null;

                newUid = ChangeActivator;

	            newConfiguration = new OutlineResolverBuilderType(newUid, danteDeviceDriver);

	            // JoinOutline forwards online/offline changes as ConfigurationPropertiesChanged,
	            // except while UncheckGroup is relinking this same configuration.
	            newConfiguration.IsNetworkedChanged += JoinOutline;

	            lastSyncObject[newUid] = newConfiguration;
	        }

            PrintPage(new ConfigurationEventArgs(newUid, danteDeviceDriver));

	        UncheckDisk();

	        return newConfiguration;
	    }

	    public bool RemoveDanteDevice(DanteDeviceDriver danteDeviceDriver)
	    {
	        OutlineResolverBuilderType deleteConfig;
	        DanteDeviceDriver replacement;

	        using (parentName.Write())
	        {
	            // Configurations are matched to drivers by reference, not by name or
	            // classification.
	            deleteConfig = EditProcess(danteDeviceDriver);

                if (deleteConfig == null) return false; // Not tracked.

                //
                // If device is online, swap in a new driver taking on its place.
                //

                replacement = containerSet.CheckAction(danteDeviceDriver.Classification);

                // Without a replacement the configuration cannot stay linked, so it is dropped
                // from the map and disposed while still under the lock.
                if (replacement == null)
                {
                    //
                    // Deterministic destruction.
                    //

                    SeverityTraces.SystemEventTrace.TraceEvent(
                        TraceEventType.Warning,
                        0,
                        "Failed to replace Dante device ({0}) undergoing removal from offline setup; deleting {1}.",
                        danteDeviceDriver,
                        deleteConfig);

                    lastSyncObject.Remove(deleteConfig.Uid);

                    deleteConfig.IsNetworkedChanged -= JoinOutline;

                    deleteConfig.Dispose();
                }
                else if (!UncheckGroup(deleteConfig, replacement)) return false;
            }

	        // A deleted configuration raises ConfigurationDeleted and ConfigurationCollectionChanged;
	        // a relinked one raises ConfigurationUpdated.
	        if (replacement == null)
	        {
	            ChangeNode(new ConfigurationEventArgs(deleteConfig.Uid, danteDeviceDriver));

	            UncheckDisk();

	            return true;
	        }

	        ViewGroup(new ConfigurationChangeEventArgs(deleteConfig.Uid, deleteConfig.LinkedDevice, danteDeviceDriver));

	        return true;
	    }
        
        #endregion

        #region Managing configurations
        
        public ISpecifiesOfflineDevice CreateConfiguration(DanteDeviceClassification danteDeviceClassification)
        {
            //
            // Create a first instance.
            //

            var danteDriver = containerSet.CheckAction(danteDeviceClassification);

            // Returns null when no driver can be built for the classification; otherwise the
            // result is whatever AddDanteDevice returns.
            if (danteDriver == null) return null;

            return AddDanteDevice(danteDriver);
        }

        public bool Reconfigure(ushort configUid, NetworkTypes.IODevice.Capabilities capabilities)
        {
            DanteDeviceDriver oldDriver, newDriver;
            OutlineResolverBuilderType offlineConfig;
            DanteDeviceSettings danteSettings;

            using (parentName.Write())
            {
                offlineConfig = lastSyncObject.TryGetValueOrDefault(configUid);

                if (offlineConfig == null) return false; // Not tracking.

                //
                // Do not allow replacement of device driver if device has already gone online.
                //

                if (offlineConfig.IsNetworked) return false;

                //
                // Check if device driver has not been set up, because a device driver is provisionally
                // constructed when any device subscribes to the annotated device classification.
                //

                oldDriver = offlineConfig.LinkedDevice;

                // A null driver or one that has come online is rejected, because its state cannot
                // be reset here.
                if (oldDriver == null || oldDriver.IsOnline)
                {
                    //
                    // Abort if bound device has come online --- the process state is arbitrary.
                    //

                    SeverityTraces.SystemEventTrace.TraceEvent(
                        TraceEventType.Warning,
                        0,
                        "Aborting reconfiguration of {0} with [{1}] because the device is online.",
                        oldDriver,
                        capabilities);

                    return false;
                }

                danteSettings = new DanteDeviceSettings
                {
                    Name = oldDriver.Name,
                    Classification = oldDriver.Classification,
                    Capabilities = capabilities
                };

                //
                // Borrow original name; if the naming of the device changes as a result of this
                // reconfiguration, then the subsequent driver attempt to take the same name and
                // it will thus change.
                //

                oldDriver.Name = "Unconfigured";

                // If building or relinking fails from here on, the old driver keeps the name
                // "Unconfigured" and the method returns false.
                newDriver = containerSet.CheckAction(danteSettings);

                if (newDriver == null) return false;

                if (!UncheckGroup(offlineConfig, newDriver)) return false;
            }

            ViewGroup(new ConfigurationChangeEventArgs(configUid, newDriver, oldDriver));

            // The replaced driver is purged only after listeners have seen the update, and only if
            // it is offline.
            BatchBuildPartition(oldDriver);

            return true;
        }

        public bool ReassignConfiguration(ushort configUid, DanteDeviceDriver danteDeviceDriver)
        {
            DanteDeviceDriver oldDriver;
            OutlineResolverBuilderType offlineConfig;

            using (parentName.Write())
            {
                offlineConfig = lastSyncObject.TryGetValueOrDefault(configUid);

                if (offlineConfig == null) return false; // Not tracking.

                oldDriver = offlineConfig.LinkedDevice;

                // The new driver is not checked against other configurations, so callers decide
                // whether it is already linked elsewhere.
                if (!UncheckGroup(offlineConfig, danteDeviceDriver)) return false;
            }

            ViewGroup(new ConfigurationChangeEventArgs(configUid, danteDeviceDriver, oldDriver));

            BatchBuildPartition(oldDriver);

            return true;
        }

        public bool DeassignConfiguration(ushort configUid)
        {
            DanteDeviceDriver oldDriver;
            DanteDeviceDriver newDriver;
            OutlineResolverBuilderType offlineConfig;

            using (parentName.Write())
            {
                offlineConfig = lastSyncObject.TryGetValueOrDefault(configUid);

                if (offlineConfig == null) return false;

                // Live object is paired with an offline configuration, so replace new driver in order for
                //   graph to handle gracefully.

                oldDriver = offlineConfig.LinkedDevice;

                // A fresh driver of the same classification takes the place of the current one, so
                // the configuration stays linked and listeners see an update.
                newDriver = containerSet.CheckAction(oldDriver.Classification);

                if (newDriver == null) return false;

                if (!UncheckGroup(offlineConfig, newDriver)) return false;
            }

            ViewGroup(new ConfigurationChangeEventArgs(configUid, newDriver, oldDriver));

            BatchBuildPartition(oldDriver);

            return true;
        }

        public bool DeleteConfiguration(ushort configUid)
        {
            DanteDeviceDriver danteDriver;

            using (parentName.Write())
            {
                // FreeTemplate unhooks, disposes and removes the configuration under the lock;
                // events and purging follow outside it.
                if (!FreeTemplate(configUid, out danteDriver)) return false;
            }

            SplitNetwork(configUid, danteDriver);

            UncheckDisk();

            return true;
        }

        public void DeleteAllConfigurations()
        {
            var danteDevices = new Dictionary<ushort, DanteDeviceDriver>();
            DanteDeviceDriver danteDeviceDriver;

            using (parentName.Write())
            {
                // Keys are copied first because FreeTemplate removes entries from the dictionary
                // during the loop.
                foreach (var configUid in lastSyncObject.Keys.ToArray())
                {
                    if (FreeTemplate(configUid, out danteDeviceDriver)) danteDevices.Add(configUid, danteDeviceDriver);
                }
            }

            // With nothing deleted, no ConfigurationCollectionChanged is raised.
            if (danteDevices.Count == 0) return;

            // One ConfigurationDeleted is raised per configuration, then a single
            // ConfigurationCollectionChanged for the whole batch.
            foreach (var pair in danteDevices) SplitNetwork(pair.Key, pair.Value);

            UncheckDisk();
        }

        #endregion

        #region Implementation of IConfiguresOfflineDevices

        public event EventHandler<ConfigurationEventArgs> ConfigurationAdded
        {
            add
            {
                //
                // Warning: It's possible this member is a weak-reference wrapper that may be
                // garbage collected. It's the delegates's responsibility to incorporate some
                // method to either make itself not garbage-collectable or have some way to
                // reattach itself to receiving notifications when it is garbage collected.
                //
                // For example, the Mute CDI's solution to this is to maintain a reference to itself
                // while it subscribes to notifications.
                //

                EventHandler<ConfigurationEventArgs> oldHandler, newHandler;

                // Lock-free subscribe: the combined delegate is published only if the field still
                // holds the value it was built from; otherwise the loop retries with the newer
                // value.
                do
                {
                    oldHandler = optionsPosition;
                    newHandler = (EventHandler<ConfigurationEventArgs>)Delegate.Combine(oldHandler, value);
                }
                while (Interlocked.CompareExchange(ref optionsPosition, newHandler, oldHandler) != oldHandler);
            }

            remove
            {
                EventHandler<ConfigurationEventArgs> oldHandler, newHandler;

                do
                {
                    oldHandler = optionsPosition;
                    newHandler = (EventHandler<ConfigurationEventArgs>)Delegate.Remove(oldHandler, value);
                }
                while (Interlocked.CompareExchange(ref optionsPosition, newHandler, oldHandler) != oldHandler);
            }
        }

        private void PrintPage(ConfigurationEventArgs parentName)
        {
            // The field is copied once so a concurrent unsubscribe cannot null it between the
            // check and the call.
            var handler = optionsPosition;

            if (handler != null) handler(this, parentName);
        }

        public event EventHandler<ConfigurationEventArgs> ConfigurationDeleted
        {
            add
            {

                //
                // Warning: It's possible this member is a weak-reference wrapper that may be
                // garbage collected. It's the delegates's responsibility to incorporate some
                // method to either make itself not garbage-collectable or have some way to
                // reattach itself to receiving notifications when it is garbage collected.
                //
                // For example, the Mute CDI's solution to this is to maintain a reference to itself
                // while it subscribes to notifications.
                //

                EventHandler<ConfigurationEventArgs> oldHandler, newHandler;

                do
                {
                    oldHandler = propStore;
                    newHandler = (EventHandler<ConfigurationEventArgs>)Delegate.Combine(oldHandler, value);
                }
                while (Interlocked.CompareExchange(ref propStore, newHandler, oldHandler) != oldHandler);
            }

            remove
            {
                EventHandler<ConfigurationEventArgs> oldHandler, newHandler;

                do
                {
                    oldHandler = propStore;
                    newHandler = (EventHandler<ConfigurationEventArgs>)Delegate.Remove(oldHandler, value);
                }
                while (Interlocked.CompareExchange(ref propStore, newHandler, oldHandler) != oldHandler);
            }
        }

        private void ChangeNode(ConfigurationEventArgs parentName)
        {
            var handler = propStore;

            if (handler != null) handler(this, parentName);
        }

        public event EventHandler<ConfigurationChangeEventArgs> ConfigurationUpdated
        {
            add
            {

                //
                // Warning: It's possible this member is a weak-reference wrapper that may be
                // garbage collected. It's the delegates's responsibility to incorporate some
                // method to either make itself not garbage-collectable or have some way to
                // reattach itself to receiving notifications when it is garbage collected.
                //
                // For example, the Mute CDI's solution to this is to maintain a reference to itself
                // while it subscribes to notifications.
                //

                EventHandler<ConfigurationChangeEventArgs> oldHandler, newHandler;

                do
                {
                    oldHandler = timerEnabled;
                    newHandler = (EventHandler<ConfigurationChangeEventArgs>)Delegate.Combine(oldHandler, value);
                }
                while (Interlocked.CompareExchange(ref timerEnabled, newHandler, oldHandler) != oldHandler);
            }

            remove
            {
                EventHandler<ConfigurationChangeEventArgs> oldHandler, newHandler;

                do
                {
                    oldHandler = timerEnabled;
                    newHandler = (EventHandler<ConfigurationChangeEventArgs>)Delegate.Remove(oldHandler, value);
                }
                while (Interlocked.CompareExchange(ref timerEnabled, newHandler, oldHandler) != oldHandler);
            }
        }

	    private void ViewGroup(ConfigurationChangeEventArgs parentName)
	    {
            var handler = timerEnabled;

            if (handler != null) handler(this, parentName);
	    }

	    public event EventHandler<ConfigurationEventArgs> ConfigurationPropertiesChanged
	    {
	        add
	        {

	            //
	            // Warning: It's possible this member is a weak-reference wrapper that may be
	            // garbage collected. It's the delegates's responsibility to incorporate some
	            // method to either make itself not garbage-collectable or have some way to
	            // reattach itself to receiving notifications when it is garbage collected.
	            //
	            // For example, the Mute CDI's solution to this is to maintain a reference to itself
	            // while it subscribes to notifications.
	            //

	            EventHandler<ConfigurationEventArgs> oldHandler, newHandler;

	            do
	            {
	                oldHandler = activeQuery;
	                newHandler = (EventHandler<ConfigurationEventArgs>) Delegate.Combine(oldHandler, value);
	            }
	            while (Interlocked.CompareExchange(ref activeQuery, newHandler, oldHandler) != oldHandler);
	        }

	        remove
	        {
	            EventHandler<ConfigurationEventArgs> oldHandler, newHandler;

	            do
	            {
	                oldHandler = activeQuery;
	                newHandler = (EventHandler<ConfigurationEventArgs>) Delegate.Remove(oldHandler, value);
	            }
	            while (Interlocked.CompareExchange(ref activeQuery, newHandler, oldHandler) != oldHandler);
	        }
	    }

	    private void DetachContext(ConfigurationEventArgs parentName)
	    {
            var handler = activeQuery;

            if (handler != null) handler(this, parentName);
	    }

	    public event EventHandler ConfigurationCollectionChanged
	    {
            add
            {

                //
                // Warning: It's possible this member is a weak-reference wrapper that may be
                // garbage collected. It's the delegates's responsibility to incorporate some
                // method to either make itself not garbage-collectable or have some way to
                // reattach itself to receiving notifications when it is garbage collected.
                //
                // For example, the Mute CDI's solution to this is to maintain a reference to itself
                // while it subscribes to notifications.
                //

                EventHandler oldHandler, newHandler;

                do
                {
                    oldHandler = firstUri;
                    newHandler = (EventHandler)Delegate.Combine(oldHandler, value);
                }
                while (Interlocked.CompareExchange(ref firstUri, newHandler, oldHandler) != oldHandler);
            }

            remove
            {
                EventHandler oldHandler, newHandler;

                do
                {
                    oldHandler = firstUri;
                    newHandler = (EventHandler)Delegate.Remove(oldHandler, value);
                }
                while (Interlocked.CompareExchange(ref firstUri, newHandler, oldHandler) != oldHandler);
            }
        }

        private void UncheckDisk()
        {
            var handler = firstUri;

            if (handler != null) handler(this, EventArgs.Empty);
        }

	    public ISpecifiesOfflineDevice[] AllOfflineDeviceConfigurations
		{
			get
			{
                //
                // Order is arbitrary.
                //

			    ISpecifiesOfflineDevice[] configs;

				using (parentName.Read())
                {
                    // The values are copied under the read lock; the returned array is a snapshot
                    // that later changes do not affect.
                    configs = lastSyncObject.Values.ToArray();
                }

			    return configs;
			}
		}

	    public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(DanteDeviceDriver danteDeviceDriver)
	    {
	        ISpecifiesOfflineDevice offlineConfig;

            using (parentName.Read())
	        {
                offlineConfig = EditProcess(danteDeviceDriver);
	        }

	        return offlineConfig;
	    }

        public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(ushort configUid)
        {
            ISpecifiesOfflineDevice offlineConfig;

            using (parentName.Read())
            {
                offlineConfig = lastSyncObject.TryGetValueOrDefault(configUid); // May be null.
            }

            return offlineConfig;
        }

        #endregion

        #region Private methods

        private OutlineResolverBuilderType EditProcess(DanteDeviceDriver parentName)
        {
            //
            // Look up the configuration linked to the driver.
            //

            return lastSyncObject.Values.FirstOrDefault(hsb => ReferenceEquals(hsb.LinkedDevice, parentName));
        }

        private bool UncheckGroup(OutlineResolverBuilderType parentName, DanteDeviceDriver lastSyncObject)
        {
            // The field marks the configuration being relinked so that JoinOutline ignores the
            // IsNetworkedChanged events DetachMethod raises for it.
            ConfigurationUndergoingReassignment = parentName; // Guard against reentrancy.

            try
            {
                return parentName.DetachMethod(lastSyncObject);
            }
            finally
            {
                // Cleared in finally so an exception from DetachMethod does not leave later
                // notifications suppressed.
                ConfigurationUndergoingReassignment = null; // Reset possibly spurious guard.
            }
        }

        private bool FreeTemplate(ushort parentName, out DanteDeviceDriver lastSyncObject)
        {
            lastSyncObject = null;

            // Returns false with a null driver for an unknown Uid; the caller must hold the write
            // lock.
            var deleteConfig = this.lastSyncObject.TryGetValueOrDefault(parentName);

            if (deleteConfig == null) return false; // Bad ID.

            lastSyncObject = deleteConfig.LinkedDevice;

            // The handler is detached before disposal so the disposed configuration raises no
            // further property notifications.
            deleteConfig.IsNetworkedChanged -= JoinOutline;

            deleteConfig.Dispose();

            this.lastSyncObject.Remove(parentName);

            return true;
        }

        private void SplitNetwork(ushort parentName, DanteDeviceDriver lastSyncObject)
        {
            ChangeNode(new ConfigurationEventArgs(parentName, lastSyncObject));

            BatchBuildPartition(lastSyncObject);
        }

	    private void BatchBuildPartition(DanteDeviceDriver parentName)
	    {
	        // Online drivers are left alone; only offline ones are purged.
	        if (parentName.IsOnline) return;

	        SeverityTraces.SystemEventTrace.TraceEvent(
	            TraceEventType.Information,
	            0,
	            "Automatically purging Dante device {0} because it is not online.",
	            parentName);

	        previousNode.PurgeDevice(parentName);
	    }

	    private ushort ChangeActivator
	    {
	        get
	        {
	            // Picks the lowest free Uid. Range(0, 65535) yields 0 to 65534, so 65535 is never
	            // handed out, and once all 65535 values are in use First throws
	            // InvalidOperationException. Example: with 0, 1 and 3 taken, 2 is returned.
	            return
	                Enumerable.Range(ushort.MinValue, ushort.MaxValue)
	                    .Select(DetachDirectory)
	                    .First(CheckBookmark);
	        }
	    }

	    private void ViewResource(object parentName, DeviceEventArgs lastSyncObject)
	    {
	        var danteDeviceDriver = lastSyncObject.DeviceDriver as DanteDeviceDriver;
	        // Unsubscribes the rename hook added in OrderLine before the device leaves, so the
	        // host no longer calls back into this instance for it.
	        if (danteDeviceDriver != null) danteDeviceDriver.AttemptedRenameToOfflineDevice -= SavePane;

            RemoveDanteDevice((DanteDeviceDriver)lastSyncObject.DeviceDriver);
	    }

	    private void OrderLine(object parentName, DeviceEventArgs lastSyncObject)
	    {
	        var newDanteDriver = lastSyncObject.DeviceDriver as DanteDeviceDriver;
	        // Each newly hosted Dante driver is watched for attempts to rename it onto a name held
	        // by an offline driver.
	        if (newDanteDriver != null) newDanteDriver.AttemptedRenameToOfflineDevice += SavePane;
	    }

	    private void JoinOutline(object parentName, ConfigurationEventArgs lastSyncObject)
	    {
	        // Sender is compared by reference with the configuration currently being relinked.
	        if (ConfigurationUndergoingReassignment == parentName) return;

	        DetachContext(lastSyncObject);
	    }

        //
        // Must replace pending driver renaming with driver that's about to go offline.
        //
	    private void SavePane(object parentName, NameClashEventArgs lastSyncObject)
	    {
            // Target is the offline driver whose name is wanted; the sender is the online driver
            // making the attempt.
            var offlineDriver = ((DanteDeviceDriver)lastSyncObject.Target);

	        OutlineResolverBuilderType offlineConfig;

	        using (this.parentName.Read())
	        {
	            offlineConfig = EditProcess(offlineDriver);
	        }

	        if (offlineConfig != null)
	        {
                var onlineDriver = (DanteDeviceDriver)parentName;

	            SeverityTraces.SystemEventTrace.TraceEvent(
	                TraceEventType.Warning,
	                0,
	                "Handling attempt to rename Dante device {0} to {1}. Since {1} is offline, it will reconfigured to use {0} as its actual device driver.",
	                onlineDriver.Name,
	                offlineDriver.Name
	                );

	            // The online driver takes over the offline configuration, and
	            // ReassignConfiguration then purges the previously linked offline driver.
	            ReassignConfiguration(offlineConfig.Uid, onlineDriver);
	        }
	        else
	        {
	            // An offline driver with no configuration is purged so that its name is freed.
	            BatchBuildPartition(offlineDriver);
	        }
	    }

        #endregion

        #region Private auxiliaries

	    private static ushort DetachDirectory(int parentName)
	    {
            // Values from ChangeActivator's range never exceed 65534, so this checked cast cannot
            // overflow there.
            return checked((ushort)parentName);
	    }

        private bool CheckBookmark(ushort parentName)
        {
            return !lastSyncObject.ContainsKey(parentName);
        }

        #endregion
	}
}
