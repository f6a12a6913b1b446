/*
 * Keeps a thread-safe set of devices keyed by each device's IndexOnHost, guarding the dictionary
 * with one private lock object. Adding goes through QuoteSymbol and HideMethod. Removal by device,
 * by index or in bulk goes through ExtractBuilder, is gated or filtered by LoadWindow according to
 * a mode value, and reports an outcome value. Membership changes happen under the lock, while the
 * added, removed and changed events are raised only after it is released. While a device is held,
 * three of its events are subscribed and re-raised from the collection, and they are unsubscribed
 * on removal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.IODevice
{
    public sealed class ActivatorContextRegistryTree : IEnumerable<ContextLayoutRegistryTree>
    {
        /// <summary>
        /// Devices keyed by IndexOnHost cast to Int32; HideMethod keeps both keys and devices
        /// unique. Read or change it only while holding parentVersion.
        /// </summary>
        private readonly Dictionary<Int32, ContextLayoutRegistryTree> cancelInitialized =
            new Dictionary<Int32, ContextLayoutRegistryTree>();
        /// <summary>
        /// Private lock guarding cancelInitialized. Monitor locks are reentrant, so
        /// ResolveDockingPane can call SortForm while already holding it.
        /// </summary>
        private readonly Object parentVersion = new Object();

        /// <summary>
        /// Removal mode: urlList asks LoadWindow whether removal is allowed, cancelInitialized
        /// removes without asking.
        /// </summary>
        public enum DockingPaneInvokerRegistryTree
        {
            urlList,
            cancelInitialized

        }

        /// <summary>
        /// Removal outcome: urlList means nothing was found or removed, cancelInitialized means
        /// LoadWindow refused, parentVersion means the device was removed.
        /// </summary>
        public enum StoreResolverRegistryTree
        {
            urlList,
            cancelInitialized,
            parentVersion
        }

        /// <summary>
        /// One trace source shared by every instance; all Start/Stop pairs and diagnostics of this
        /// class go through it.
        /// </summary>
        private static readonly SeverityTraceSource urlList =
            new SeverityTraceSource("IODevice.DeviceCollection", true);

        
        public static SeverityTraceSource DisconnectDialog
        {
            get { return urlList; }
        }

        /// <summary>
        /// Looks up the device stored at the given index under the lock, returning null when that
        /// index is empty.
        /// </summary>
        public ContextLayoutRegistryTree SortForm(
            Int32 urlList)
        {
            lock (parentVersion)
            {
                ContextLayoutRegistryTree cancelInitialized;

                return this.cancelInitialized.TryGetValue(urlList, out cancelInitialized) ?
                    cancelInitialized :
                    null;
            }
        }

        /// <summary>
        /// Removal is allowed unless both flags are true; e.g. FreeGroupAndTestStream true and
        /// LoadMemoryAndTestStream false gives true. Takes no lock and reads only the device.
        /// </summary>
        public Boolean LoadWindow(
            ContextLayoutRegistryTree urlList)
        {
            return !urlList.FreeGroupAndTestStream || !urlList.LoadMemoryAndTestStream;
        }

        /// <summary>
        /// Adds a device, returning false when its index or the device itself is already present.
        /// On success raises childUrl and then categoryID.
        /// </summary>
        internal Boolean QuoteSymbol(
            ContextLayoutRegistryTree urlList)
        {
            DisconnectDialog.TraceEvent(TraceEventType.Start, 0,
                "{0} Add(\"{1}\")", this, urlList);

            // The try/finally makes the Stop trace appear even on an early return or an exception.
            try
            {
                lock (parentVersion)
                    if (!HideMethod(urlList))
                    {
                        DisconnectDialog.TraceEvent(TraceEventType.Warning, 0,
                            "{0} Add(\"{1}\") failed to add to collection", this, urlList);

                        return false;
                    }

                // Events are raised after the lock is released, so handlers do not run while it is
                // held.
                SelectMenu(new DeviceEventArgs(urlList));
                ProcessSolution();

                return true;
            }
            finally
            {
                DisconnectDialog.TraceEvent(TraceEventType.Stop, 0,
                    "{0} Add(\"{1}\")", this, urlList);
            }
        }

        /// <summary>
        /// Removes the given device. In mode urlList a refusal from LoadWindow returns
        /// cancelInitialized before anything changes.
        /// </summary>
        public StoreResolverRegistryTree RebuildImage(
            ContextLayoutRegistryTree urlList,
            DockingPaneInvokerRegistryTree cancelInitialized)
        {
            DisconnectDialog.TraceEvent(TraceEventType.Start, 0,
                "{0} Remove(\"{1}\")", this, urlList);

            try
            {
                lock (parentVersion)
                {
                    if (cancelInitialized == DockingPaneInvokerRegistryTree.urlList &&
                        !LoadWindow(urlList))
                        return StoreResolverRegistryTree.cancelInitialized;

                    // Fails when the device is absent, or when it is stored under a key other than
                    // its current IndexOnHost.
                    if (!ExtractBuilder(urlList))
                        return StoreResolverRegistryTree.urlList;
                }

                DisconnectDialog.TraceEvent(TraceEventType.Verbose, 0,
                    "{0} Remove(\"{1}\"): removed device",
                    this, urlList);

                // Raised outside the lock: userDataID first, then categoryID.
                DisposeTemplate(new DeviceEventArgs(urlList));
                ProcessSolution();

                return StoreResolverRegistryTree.parentVersion;
            }
            finally
            {
                DisconnectDialog.TraceEvent(TraceEventType.Stop, 0,
                    "{0} Remove(\"{1}\")", this, urlList);
            }
        }

        /// <summary>
        /// Removes the device at an index. The out value is that device, or null when the index is
        /// empty, and it is assigned before any outcome is returned.
        /// </summary>
        public StoreResolverRegistryTree ResolveDockingPane(
            Int32 urlList,
            out ContextLayoutRegistryTree cancelInitialized,
            DockingPaneInvokerRegistryTree parentVersion)
        {
            DisconnectDialog.TraceEvent(TraceEventType.Start, 0,
                "{0} RemoveAtIndex({1})", this, urlList);

            try
            {
                lock (this.parentVersion)
                {
                    cancelInitialized = SortForm(urlList);

                    if (cancelInitialized == null)
                    {
                        DisconnectDialog.TraceEvent(TraceEventType.Verbose, 0,
                            "{0} RemoveAtIndex({1}): no device at index",
                            this, urlList);

                        return StoreResolverRegistryTree.urlList;
                    }

                    if (parentVersion == DockingPaneInvokerRegistryTree.urlList &&
                        !LoadWindow(cancelInitialized))
                    {
                        DisconnectDialog.TraceEvent(TraceEventType.Verbose,
                            0,
                            "{0} RemoveAtIndex({1}): removal of \"{2}\" was prohibited",
                            this, urlList, cancelInitialized);

                        return StoreResolverRegistryTree.cancelInitialized;
                    }

                    // The result is not checked; from here on the method reports the device as
                    // removed.
                    ExtractBuilder(cancelInitialized);
                }

                DisconnectDialog.TraceEvent(TraceEventType.Verbose, 0,
                    "{0} RemoveAtIndex({1}): removed \"{2}\"", this, urlList, cancelInitialized);

                DisposeTemplate(new DeviceEventArgs(cancelInitialized));
                ProcessSolution();

                return StoreResolverRegistryTree.parentVersion;
            }
            finally
            {
                DisconnectDialog.TraceEvent(TraceEventType.Stop, 0,
                    "{0} RemoveAtIndex({1})", this, urlList);
            }
        }

        /// <summary>
        /// Removes every device in mode cancelInitialized, or otherwise only those LoadWindow
        /// permits, and returns the chosen devices. The array is returned even when no removal
        /// succeeded.
        /// </summary>
        internal ContextLayoutRegistryTree[] CheckMenuItem(
            DockingPaneInvokerRegistryTree urlList)
        {
            DisconnectDialog.TraceEvent(TraceEventType.Start, 0,
                "{0} RemoveAll({1})", this, urlList);

            try
            {
                ContextLayoutRegistryTree[] target;
                Int32 count;

                lock (parentVersion)
                {
                    // Count before removal; comparing it afterwards shows whether any removal
                    // succeeded, e.g. 3 before and 3 after means none did and no events are
                    // raised.
                    count = cancelInitialized.Count;

                    // ToArray takes a copy of the values so the loop below can remove from the
                    // dictionary without invalidating an enumerator.
                    target = urlList == DockingPaneInvokerRegistryTree.cancelInitialized ?
                        cancelInitialized.Values.ToArray() :
                        cancelInitialized.Values.Where(LoadWindow).ToArray();

                    if (target.Length == 0)
                        return target;

                    DisconnectDialog.TraceEvent(TraceEventType.Verbose, 0,
                        "{0} RemoveAll({1}): Attempting to remove {2} devices", this, urlList, count);

                    foreach (ContextLayoutRegistryTree device in target)
                    {
                        DisconnectDialog.TraceEvent(TraceEventType.Verbose, 0,
                            "{0} RemoveAll({1}): removing \"{2}\"", this, urlList, device);

                        ExtractBuilder(device);
                    }

                    if (this.cancelInitialized.Count == count)
                    {
                        DisconnectDialog.TraceEvent(TraceEventType.Verbose, 0,
                            "{0} RemoveAll({1}): no devices removed", this, urlList);

                        return target;
                    }
                }

                // One removal event per chosen device, then a single categoryID, all after the
                // lock is released.
                foreach (ContextLayoutRegistryTree device in target)
                {
                    DisposeTemplate(new DeviceEventArgs(device));
                }

                ProcessSolution();

                return target;
            }
            finally
            {
                DisconnectDialog.TraceEvent(TraceEventType.Stop, 0,
                    "{0} RemoveAll({1})", this, urlList);
            }
        }

        /// <summary>
        /// Caller must hold the lock. Both checks are needed: the key test rejects another device
        /// at the same index, and the value test rejects the same device already held under a
        /// different key.
        /// </summary>
        private Boolean HideMethod(
            ContextLayoutRegistryTree urlList)
        {
            if (cancelInitialized.ContainsKey((Int32)urlList.IndexOnHost))
            {
                DisconnectDialog.TraceEvent(TraceEventType.Verbose, 0,
                    "{0} CoreAdd({1}): already has a device at {2}", this, urlList, urlList.IndexOnHost);

                return false;
            }

            if (cancelInitialized.ContainsValue(urlList))
            {
                DisconnectDialog.TraceEvent(TraceEventType.Error, 0,
                    "{0} CoreAdd({1}): already in collection", this, urlList);

                return false;
            }

            cancelInitialized.Add((Int32)urlList.IndexOnHost, urlList);

            // Subscribes the three device events that are forwarded while the device is held;
            // ExtractBuilder removes the same three.
            urlList.syncObjectAndcancelInitialized += DisposeDirectory;
            urlList.lineInitializedAndcancelInitialized += ProcessNetwork;
            urlList.lockCacheAndcancelInitialized += QuoteDisk;

            return true;
        }

        /// <summary>
        /// Caller must hold the lock. Handlers are detached only after the key removal succeeds.
        /// </summary>
        private Boolean ExtractBuilder(
            ContextLayoutRegistryTree urlList)
        {
            if (!cancelInitialized.ContainsValue(urlList))
            {
                DisconnectDialog.TraceEvent(TraceEventType.Verbose, 0,
                    "{0} CoreRemove({1}): device not in collection", this, urlList);

                return false;
            }

            // Removal uses the device's current IndexOnHost; if that changed since adding, the
            // value is present but the key misses, so false is returned with the handlers still
            // attached.
            if (!cancelInitialized.Remove((Int32)urlList.IndexOnHost))
            {
                DisconnectDialog.TraceEvent(TraceEventType.Error, 0,
                    "{0} CoreRemove({1}): failed to remove device at {2}", this, urlList, urlList.IndexOnHost);

                return false;
            }

            urlList.syncObjectAndcancelInitialized -= DisposeDirectory;
            urlList.lineInitializedAndcancelInitialized -= ProcessNetwork;
            urlList.lockCacheAndcancelInitialized -= QuoteDisk;

            return true;
        }
        
        /// <summary>
        /// Re-raises the device's event through keywordsCount with the collection as sender,
        /// passing the device's own arguments on.
        /// </summary>
        private void DisposeDirectory(
            Object urlList,
            DeviceEventArgs cancelInitialized)
        {
            CopyBookmark(cancelInitialized);
        }

        /// <summary>
        /// Re-raises the device's event through queryCache with the collection as sender, passing
        /// its arguments on.
        /// </summary>
        private void ProcessNetwork(
            Object urlList,
            ViewLoaderRegistryTree cancelInitialized)
        {
            AttachConfig(cancelInitialized);
        }

        /// <summary>
        /// Ignores the received arguments and reports the sending device via containerCollection;
        /// the device in the new arguments is null if the sender is not a
        /// ContextLayoutRegistryTree.
        /// </summary>
        private void QuoteDisk(
            Object urlList,
            VersionListValueEventArgs cancelInitialized)
        {
            ListMemory(new DeviceEventArgs(urlList as ContextLayoutRegistryTree));
        }
        
        /// <summary>
        /// Issued after a device has been added to the collection.
        /// </summary>
        public event EventHandler<DeviceEventArgs> childUrl;

        private void SelectMenu(
            DeviceEventArgs urlList)
        {
            // Copying the delegate to a local means a handler removed on another thread between
            // the check and the call cannot cause a null invocation; the other raisers follow the
            // same pattern.
            var cancelInitialized = this.childUrl;
            
            if (cancelInitialized != null)
                cancelInitialized(this, urlList);
        }

        /// <summary>
        /// Issued after a device has been removed from the collection.
        /// </summary>
        public event EventHandler<DeviceEventArgs> userDataID;
        
        private void DisposeTemplate(
            DeviceEventArgs urlList)
        {
            var cancelInitialized = this.userDataID;

            if (cancelInitialized != null)
                cancelInitialized(this, urlList);
        }

        /// <summary>
        /// Issue when the collection has been changed
        /// </summary>
        public event EventHandler categoryID;
        
        /// <summary>
        /// Raised once per successful add, single removal or removal batch, after the specific
        /// event.
        /// </summary>
        private void ProcessSolution()
        {
            var urlList = this.categoryID;
            
            if (urlList != null)
                urlList(this, EventArgs.Empty);
        }

        /// <summary>
        /// Forwards the matching device event of a device in the collection.
        /// </summary>
        public event EventHandler<DeviceEventArgs> keywordsCount;
        
        private void CopyBookmark(
            DeviceEventArgs urlList)
        {
            var cancelInitialized = keywordsCount;

            if (cancelInitialized != null)
                cancelInitialized(this, urlList);
        }

        /// <summary>
        /// Forwards the matching device event of a device in the collection.
        /// </summary>
        public event EventHandler<ViewLoaderRegistryTree> queryCache;

        private void AttachConfig(
            ViewLoaderRegistryTree urlList)
        {
            var cancelInitialized = this.queryCache;

            if (cancelInitialized != null)
                cancelInitialized(this, urlList);
        }

        /// <summary>
        /// Issued with the sending device when a device in the collection reports a value change.
        /// </summary>
        public event EventHandler<DeviceEventArgs> containerCollection;
        
        private void ListMemory(
            DeviceEventArgs urlList)
        {
            var cancelInitialized = this.containerCollection;
            
            if (cancelInitialized != null)
                cancelInitialized(this, urlList);
        }

        /// <summary>
        /// Enumerates a list copied under the lock, so later changes to the collection do not
        /// disturb an enumeration in progress.
        /// </summary>
        public IEnumerator<ContextLayoutRegistryTree> GetEnumerator()
        {
            lock (parentVersion)
            {
                return cancelInitialized.Values.ToList().GetEnumerator();
            }
        }

        /// <summary>
        /// Non-generic enumeration uses the same copied list.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
