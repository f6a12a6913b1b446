/*
 * Keeps a thread-safe set of devices keyed by the integer value of each device's DisableNode,
 * guarded by a single lock object. Additions go through SortReference, and removals go through
 * CleanAddin, AttachNode or InsertSymbol. Each of these changes the dictionary under the lock
 * through CoreAdd or CoreRemove, then, after the lock is released, raises a per-device added or
 * removed event followed by filterInitialized. While a device is stored, the collection subscribes
 * to three of its events and re-raises them as its own, and CoreRemove detaches those handlers.
 * Removal is refused when ExitActivator reports that a device must stay, unless the chosen policy
 * ignores prohibitions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.IODevice
{
    /// <summary>
    /// A collection of devices
    /// </summary>
    public sealed class AddinSerializerServerLayout : IEnumerable<DeviceOptionsServerLayout>
    {
        /// <summary>
        /// Get the trace source used by this class.
        /// </summary>
        public static SeverityTraceSource GenerateDockingPane { get { return traceSource; } }
        /// <summary>
        /// Shared by every instance, so trace output from all collections goes to one source; each
        /// message identifies the instance through its ToString.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("IODevice.DeviceCollection", true);

        /// <summary>
        /// Outcome returned by CleanAddin and AttachNode; only activeManager is followed by removal
        /// events.
        /// </summary>
        public enum GroupProviderServerLayout
        {
            /// <summary>No such device</summary>
            nextPropStore,
            /// <summary>Removal was prohibited</summary>
            syncObjectCache,
            /// <summary>The device was removed</summary>
            activeManager,
        }

        /// <summary>
        /// Chosen by callers of the removal methods; only nextPropStore makes them consult
        /// ExitActivator.
        /// </summary>
        public enum PartitionConverterServerLayout
        {
            /// <summary>Removal prohibitions are respected</summary>
            nextPropStore,
            /// <summary>Devices are removed regardless of prohibitions</summary>
            syncObjectCache,
        }

        /// <summary>
        /// Keyed by the device's DisableNode cast to int at the moment it was added; every read and
        /// write happens while holding syncRoot.
        /// </summary>
        readonly Dictionary<int, DeviceOptionsServerLayout> devices = new Dictionary<int, DeviceOptionsServerLayout>();
        /// <summary>
        /// Private lock object, so outside code cannot take the same lock; Monitor is reentrant,
        /// which lets AttachNode call DisableWindow while already holding it.
        /// </summary>
        readonly object syncRoot = new object();

        /// <summary>
        /// Try to get a device from the collection.
        /// </summary>
        /// <param name="index">The index of the device.</param>
        /// <returns>The DeviceOptions instance on success, otherwise null.</returns>
        public DeviceOptionsServerLayout DisableWindow(int index)
        {
            DeviceOptionsServerLayout device;
            lock (syncRoot)
            {
                // Returns null for any missing index, negative ones included, rather than
                // throwing.
                return devices.TryGetValue(index, out device) ? device : null;
            }
        }

        /// <summary>
        /// Determine if a device may be removed.
        /// </summary>
        /// <param name="device">Device to check.</param>
        /// <returns>True if the device may be removed.</returns>
        public bool ExitActivator(DeviceOptionsServerLayout device)
        {
            // A device is held back only when ConnectActivator and DeployBuilder are both true;
            // for example, true/false and false/false both allow removal. The flags are read
            // without the lock, and a null device throws NullReferenceException.
            return !device.ConnectActivator || !device.DeployBuilder;
        }

        /// <summary>
        /// Add a arbitrary device to the collection.
        /// </summary>
        /// <param name="device">Device to be added.</param>
        /// <returns>True if the device was added.</returns>
        internal bool SortReference(DeviceOptionsServerLayout device)
        {
            // Every entry point logs Start here and Stop in finally, so a Stop entry appears even
            // when a path returns early or throws.
            GenerateDockingPane.TraceEvent(TraceEventType.Start, 0, "{0} Add(\"{1}\")", this, device);
            try
            {
                lock (syncRoot)
                {
                    // CoreAdd refuses a device whose key is already taken or which is already
                    // stored; either way no events are raised.
                    if (!CoreAdd(device))
                    {
                        GenerateDockingPane.TraceEvent(TraceEventType.Warning, 0, "{0} Add(\"{1}\") failed to add to collection", this, device);
                        return false;
                    }
                }

                // Raised outside the lock, so handlers run without holding syncRoot; the added
                // event always precedes filterInitialized.
                OnWrapperDisposed(new DeviceEventArgs(device));

                OnFilterInitialized();

                return true;
            }
            finally { GenerateDockingPane.TraceEvent(TraceEventType.Stop, 0, "{0} Add(\"{1}\")", this, device); }
        }

        /// <summary>
        /// Remove an arbitrary device from the collection.
        /// </summary>
        /// <param name="device">Device to be removed.</param>
        /// <param name="policy">Whether removal prohibitions are respected.</param>
        /// <returns>The outcome of the removal.</returns>
        public GroupProviderServerLayout CleanAddin(DeviceOptionsServerLayout device, PartitionConverterServerLayout policy)
        {
            GenerateDockingPane.TraceEvent(TraceEventType.Start, 0, "{0} Remove(\"{1}\")", this, device);
            try
            {
                lock (syncRoot)
                {
                    // The prohibition is checked before CoreRemove runs, so a device that is not
                    // stored but reports both flags true yields syncObjectCache rather than
                    // nextPropStore.
                    if (policy == PartitionConverterServerLayout.nextPropStore && !ExitActivator(device))
                        return GroupProviderServerLayout.syncObjectCache;

                    // Any CoreRemove failure, whether the device is absent or the dictionary
                    // removal fails, is reported as nextPropStore.
                    if (!CoreRemove(device))
                        return GroupProviderServerLayout.nextPropStore;
                }

                // Logged only on the success path; the refusals above return without a Verbose
                // entry.
                GenerateDockingPane.TraceEvent(TraceEventType.Verbose, 0, "{0} Remove(\"{1}\"): removed device", this, device);

                OnFirstName(new DeviceEventArgs(device));

                OnFilterInitialized();

                return GroupProviderServerLayout.activeManager;
            }
            finally { GenerateDockingPane.TraceEvent(TraceEventType.Stop, 0, "{0} Remove(\"{1}\")", this, device); }
        }

        /// <summary>
        /// Remove a device from the collection at index.
        /// </summary>
        /// <param name="index">Tag to remove device by.</param>
        /// <param name="device">Device that was removed.</param>
        /// <param name="policy">Whether removal prohibitions are respected.</param>
        /// <returns>The outcome of the removal.</returns>
        public GroupProviderServerLayout AttachNode(int index, out DeviceOptionsServerLayout device, PartitionConverterServerLayout policy)
        {
            GenerateDockingPane.TraceEvent(TraceEventType.Start, 0, "{0} RemoveAtIndex({1})", this, index);
            try
            {
                lock (syncRoot)
                {
                    // Takes syncRoot a second time on the same thread, which Monitor allows;
                    // lookup, check and removal share one lock hold, so another thread cannot
                    // remove or replace the entry in between.
                    device = DisableWindow(index);

                    if (device == null)
                    {
                        GenerateDockingPane.TraceEvent(TraceEventType.Verbose, 0, "{0} RemoveAtIndex({1}): no device at index", this, index);

                        return GroupProviderServerLayout.nextPropStore;
                    }

                    if (policy == PartitionConverterServerLayout.nextPropStore && !ExitActivator(device))
                    {
                        GenerateDockingPane.TraceEvent(TraceEventType.Verbose, 0, "{0} RemoveAtIndex({1}): removal of \"{2}\" was prohibited", this, index, device);

                        return GroupProviderServerLayout.syncObjectCache;
                    }

                    // The device was found under this same lock hold, and the method goes on to
                    // report activeManager whatever CoreRemove returns.
                    CoreRemove(device);
                }

                GenerateDockingPane.TraceEvent(TraceEventType.Verbose, 0, "{0} RemoveAtIndex({1}): removed \"{2}\"", this, index, device);

                OnFirstName(new DeviceEventArgs(device));

                OnFilterInitialized();

                return GroupProviderServerLayout.activeManager;
            }
            finally { GenerateDockingPane.TraceEvent(TraceEventType.Stop, 0, "{0} RemoveAtIndex({1})", this, index); }
        }

        /// <summary>
        /// Remove all devices from the collection.
        /// </summary>
        /// <param name="policy">Whether removal prohibitions are respected.</param>
        /// <returns>The devices that were selected for removal.</returns>
        internal DeviceOptionsServerLayout[] InsertSymbol(PartitionConverterServerLayout policy)
        {
            GenerateDockingPane.TraceEvent(TraceEventType.Start, 0, "{0} RemoveAll({1})", this, policy);
            try
            {
                DeviceOptionsServerLayout[] nonCached;
                int count;
                lock (syncRoot)
                {
                    // Count before removal, compared below to learn whether anything actually left
                    // the dictionary.
                    count = devices.Count;

                    // syncObjectCache selects every device, otherwise only those ExitActivator
                    // allows; ToArray snapshots the values so CoreRemove can change the dictionary
                    // during the loop without invalidating an enumerator.
                    nonCached = policy == PartitionConverterServerLayout.syncObjectCache
                                    ? devices.Values.ToArray()
                                    : devices.Values.Where(ExitActivator).ToArray();

                    // Nothing selected: the empty array is returned and no events are raised.
                    if (nonCached.Length == 0)
                        return nonCached;

                    // The logged number is the count before filtering, not the number of devices
                    // selected.
                    GenerateDockingPane.TraceEvent(TraceEventType.Verbose, 0, "{0} RemoveAll({1}): Attempting to remove {2} devices", this, policy, count);

                    foreach (var device in nonCached)
                    {
                        GenerateDockingPane.TraceEvent(TraceEventType.Verbose, 0, "{0} RemoveAll({1}): removing \"{2}\"", this, policy, device);

                        CoreRemove(device);
                    }

                    // An unchanged count means no device was removed, so no events are raised.
                    if (devices.Count == count)
                    {
                        GenerateDockingPane.TraceEvent(TraceEventType.Verbose, 0, "{0} RemoveAll({1}): no devices removed", this, policy);
                        return nonCached;
                    }
                }

                // One removed event per selected device, then a single filterInitialized for the
                // batch; with three devices selected, handlers see three removed events followed
                // by one filterInitialized.
                foreach (var device in nonCached)
                    OnFirstName(new DeviceEventArgs(device));

                OnFilterInitialized();

                return nonCached;
            }
            finally { GenerateDockingPane.TraceEvent(TraceEventType.Stop, 0, "{0} RemoveAll({1})", this, policy); }
        }

        /// <summary>
        /// Caller must hold syncRoot.
        /// </summary>
        private bool CoreAdd(DeviceOptionsServerLayout device)
        {
            // For example, a device whose DisableNode casts to 5 is rejected if any device, even a
            // different instance, already sits at key 5.
            if (devices.ContainsKey((int)device.DisableNode))
            {
                GenerateDockingPane.TraceEvent(TraceEventType.Verbose, 0, "{0} CoreAdd({1}): already has a device at {2}", this, device, device.DisableNode);
                return false;
            }

            // Catches a device equal to one already stored under a different key, using the
            // default equality comparer.
            if (devices.ContainsValue(device))
            {
                GenerateDockingPane.TraceEvent(TraceEventType.Error, 0, "{0} CoreAdd({1}): already in collection", this, device);
                return false;
            }

            devices.Add((int)device.DisableNode, device);

            // Subscribed only after the insert succeeds, so a rejected device never gets handlers
            // from this collection; CoreRemove detaches these three.
            device.idHeader += Device_idHeader;
            device.rootMessage += Device_rootMessage;
            device.categoryPosition += Device_categoryPosition;

            return true;
        }

        /// <summary>
        /// Caller must hold syncRoot; returns false and leaves subscriptions untouched when the
        /// device is absent.
        /// </summary>
        private bool CoreRemove(DeviceOptionsServerLayout device)
        {
            if (!devices.ContainsValue(device))
            {
                GenerateDockingPane.TraceEvent(TraceEventType.Verbose, 0, "{0} CoreRemove({1}): device not in collection", this, device);
                return false;
            }

            // The entry is looked up by the key the device is stored under, so a DisableNode
            // that changed since the add does not affect which entry is removed.
            int key = devices.First(p => EqualityComparer<DeviceOptionsServerLayout>.Default.Equals(p.Value, device)).Key;
            // On this failure path the three handlers stay attached.
            if (!devices.Remove(key))
            {
                GenerateDockingPane.TraceEvent(TraceEventType.Error, 0, "{0} CoreRemove({1}): failed to remove device at {2}", this, device, key);

                return false;
            }

            // Handlers are detached only after the entry is gone, so a removed device stops
            // forwarding events to this collection.
            device.idHeader -= Device_idHeader;
            device.rootMessage -= Device_rootMessage;
            device.categoryPosition -= Device_categoryPosition;

            return true;
        }

        #region Subscriptions

        /// <summary>
        /// Device_idHeader and Device_rootMessage pass the device's event args on unchanged, with
        /// the collection as sender instead of the device.
        /// </summary>
        private void Device_idHeader(object sender, DeviceEventArgs e)
        {
            OnTimerInstance(e);
        }

        private void Device_rootMessage(object sender, StoreServiceServerLayout e)
        {
            OnFirstKeywords(e);
        }

        private void Device_categoryPosition(object sender, VersionListValueEventArgs e)
        {
            // The sender becomes the device in the new args, and is null if it is not a
            // DeviceOptionsServerLayout; the VersionListValueEventArgs payload is dropped.
            OnOutputLength(new DeviceEventArgs(sender as DeviceOptionsServerLayout));
        }
        #endregion

        #region Event Wire-Up

        public event EventHandler<DeviceEventArgs> wrapperDisposed;
        void OnWrapperDisposed(DeviceEventArgs e)
        {
            // Copying the delegate first means an unsubscribe on another thread between the null
            // check and the call cannot cause a NullReferenceException; every raiser below uses
            // the same pattern.
            var handler = wrapperDisposed;
            if (handler != null)
                handler(this, e);
        }

        public event EventHandler<DeviceEventArgs> firstName;
        private void OnFirstName(DeviceEventArgs e)
        {
            var handler = firstName;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Raised once after each successful add, removal or removal batch, with empty args.
        /// </summary>
        public event EventHandler filterInitialized;
        void OnFilterInitialized()
        {
            var handler = filterInitialized;
            if (handler != null)
                handler(this, System.EventArgs.Empty);
        }

        public event EventHandler<DeviceEventArgs> timerInstance;
        private void OnTimerInstance(DeviceEventArgs e)
        {
            var handler = timerInstance;
            if (handler != null)
                handler(this, e);
        }

        public event EventHandler<StoreServiceServerLayout> firstKeywords;
        private void OnFirstKeywords(StoreServiceServerLayout e)
        {
            var handler = firstKeywords;
            if (handler != null)
                handler(this, e);
        }

        public event EventHandler<DeviceEventArgs> outputLength;
        private void OnOutputLength(DeviceEventArgs e)
        {
            var handler = outputLength;
            if (handler != null)
                handler(this, e);
        }
        #endregion

        #region IEnumerable<DeviceOptions> Members

        public IEnumerator<DeviceOptionsServerLayout> GetEnumerator()
        {
            lock (syncRoot)
            {
                // Copies the values into a list under the lock; the returned enumerator walks that
                // snapshot, so later adds or removals do not affect it and iteration holds no
                // lock.
                return devices.Values.ToList().GetEnumerator();
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            // Non-generic enumeration walks the same kind of snapshot.
            return GetEnumerator();
        }
        #endregion
    }
}
