/*
 * Adapts a process's project items to a load, save, clear and shutdown protocol driven by the
 * server through IProjectClient. Setup runs while the client is NotReady: the allowed names are
 * set, then items and their serializers are registered, and SetReadyForLoadOrSave moves the state
 * to Ready, which closes registration. After that the server switches command modes through
 * NotifyCommandModeChange, and the load, clear, save and wait operations check the current mode
 * before they act. Saved data is a header built by ClientDataHeader followed by the serializer's
 * bytes; loading reads the header to pick a serializer and strips it before deserializing. Two
 * locks are used: lockObject guards the item collection and client state, and
 * syncObjectCommandMode guards the command mode.
 */
using ProtoBuf.Meta;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// Used to interface with an application that utilizes the LCE_NetworkUtils networking framework.  Wraps the IProjectClient and IProjectItem interfaces for ease of use.
    /// </summary>
    public class Client : IProjectClient
    {
        /// <summary>
        /// Raised only on the NotReady to Ready transition in SetReadyForLoadOrSave, from inside
        /// lockObject, so handlers run while that lock is held.
        /// </summary>
        public event EventHandler ReadyStateChanged;
        /// <summary>
        /// Raised after the mode lock is released and carries the old and new modes; it is not
        /// raised when the requested mode equals the current one.
        /// </summary>
        public event EventHandler<CommandModeChangedEventArgs> CommandModeChanged;
        /// <summary>
        /// Containing details of this instance of a client.  For debug/logging purposes.
        /// </summary>
        public ClientDetails Details
        {
            get;
            // Set once in the constructor; NotifyCommandModeChange logs its Type and ToString
            // returns its text.
            private set;
        }
        /// <summary>
        /// Unique identifier assigned to the client when their details were inited.
        /// </summary>
        public Guid UniqueId
        {
            get;
            private set;
        }
        /// <summary>
        /// This object's current client state.
        /// </summary>
        public ClientState CurrentClientState
        {
            get;
            // Publicly settable and read without a lock; SetReadyForLoadOrSave moves it only from
            // NotReady to Ready.
            set;
        }
        /// <summary>
        /// Returns true if the server has the matching client state for this object.
        /// </summary>
        public bool ReadyForLoadOrSave
        {
            get
            {
                // Ready gates the client in both directions: the registration methods throw once
                // it is true, and calls such as GetPermanentProjectItemsNames and
                // NotifyCommandModeChange throw while it is false.
                return CurrentClientState == ClientState.Ready;
            }
        }
        /// <summary>
        /// The client/server's current project command mode.
        /// </summary>
        public CommandMode CurrentCommandMode
        {
            get
            {
                // Read under its own lock so the per-item operations see the value written by
                // NotifyCommandModeChange; a mode check and the operation that follows it are not
                // atomic.
                lock (syncObjectCommandMode)
                {
                    return currentCommandMode;
                }
            }
        }

        /// <summary>
        /// Marks this client as ready for load and save once the server's project items match.
        /// </summary>
        public void SetReadyForLoadOrSave()
        {
            try
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "SetReadyForLoad started.");
                // Environment.TickCount counts milliseconds, so the difference logged below is
                // elapsed time; a start of 1000 and an end of 1250 logs 250ms.
                var startTick = Environment.TickCount;
                lock (lockObject)
                {
                    // Only the first call made while NotReady does anything; later calls just log,
                    // so the order list is applied once.
                    if (CurrentClientState == ClientState.NotReady)
                    {
                        CurrentClientState = ClientState.Ready;
                        // Hands the names stored by SetAllowedLoadOrderedProjectItemNames to the
                        // collection so that the items follow that load order.
                        projectItemCollection.ApplyProjectItemOrderList(projectItemNames);
                        ReadyStateChanged?.Invoke(this, new EventArgs());
                    }
                }
                traceSource.TraceEvent(TraceEventType.Information, 0, "SetReadyForLoad finished after {0}ms.", Environment.TickCount - startTick);
            }
            catch (Exception e)
            {
                // Exceptions, including any thrown by event handlers, are logged and swallowed, so
                // the caller cannot tell that the transition failed partway.
                traceSource.TraceEvent(TraceEventType.Error, 0, "SetReadyForLoad: exception {0}", e);
            }
        }

        /// <summary>
        /// Must run after SetAllowedLoadOrderedProjectItemNames, because the name check reads that
        /// list and it starts empty, and before SetReadyForLoadOrSave. datalessItem marks an item
        /// whose Load runs even with no data and whose Save is expected to return no memento.
        /// </summary>
        public void AddProjectItem(IProjectItem projectItem, MementoSerializationScheme defaultSerializationScheme, bool datalessItem = false)
        {
            lock (lockObject)
            {
                if (!projectItemNames.Contains(projectItem.Name()))
                {
                    // Asserts rather than throws; if the assertion returns, execution continues to
                    // the ready check and the registration.
                    PriroraAssert.Assert(false, $"Cannot add IProjectItem {projectItem.Name()} if its name is not in the load order.");
                }
                if (ReadyForLoadOrSave)
                {
                    // Once the client is Ready, the set of permanent items is fixed for the
                    // server's load and save cycle.
                    throw new InvalidOperationException("Cannot add IProjectItem to Client at this point");
                }
                projectItemCollection.AddProjectItem(projectItem, defaultSerializationScheme, datalessItem);
            }
        }

        /// <summary>
        /// Requests that an indexed project item be added.
        /// </summary>
        public void RequestAddIndexedProjectItem(IProjectItem indexedItem)
        {
            lock (lockObject)
            {
                // Only records an add request. The collection's indexers are updated in
                // UpdateCurrentProjectItems, which runs on a switch to Idle or on a status query
                // with mergeRequests. Unlike permanent items, these requests are accepted while
                // the client is Ready.
                projectItemCollection.AddIndexableItemRequest(indexedItem, RequestType.Add);
            }
        }

        /// <summary>
        /// Remove an indexed project item.
        /// </summary>
        public void RequestRemoveIndexedProjectItem(IProjectItem indexedItem)
        {
            lock (lockObject)
            {
                projectItemCollection.AddIndexableItemRequest(indexedItem, RequestType.Remove);
            }
        }

        /// <summary>
        /// An item may hold several serializers, and loading picks one by scheme in
        /// GetSerializerForItem. knownTypes and the optional resolver are passed to the LZ4
        /// DataContract serializer.
        /// </summary>
        public void AddDataContractLz4Serialization(IProjectItem item, List<Type> knownTypes, DataContractResolver dataContractResolver = null)
        {
            AddSerializer(item, new Lz4Serializer(knownTypes, dataContractResolver), false);
        }

        public void AddProtoBufSerialization(IProjectItem item, RuntimeTypeModel typeData)
        {
            AddSerializer(item, new ProtoBufSerializer(typeData), false);
        }

        public void SetIndexedItemDefaultSerializationScheme(IProjectItem item, MementoSerializationScheme scheme)
        {
            // Passes straight to the collection, without lockObject or the ready check that
            // AddSerializer applies.
            projectItemCollection.SetDefaultIndexedSerializationScheme(item, scheme);
        }

        public void AddIndexedItemDataContractLz4Serialization(IProjectItem item, List<Type> knownTypes, DataContractResolver dataContractResolver = null)
        {
            // Same as the permanent variant but with indexedItem set to true, so the collection
            // files the serializer for indexed items.
            AddSerializer(item, new Lz4Serializer(knownTypes, dataContractResolver), true);
        }

        public void AddIndexedItemProtoBufSerialization(IProjectItem item, RuntimeTypeModel typeData)
        {
            AddSerializer(item, new ProtoBufSerializer(typeData), true);
        }

        #region IProjectClient Interface

        /// <summary>
        /// As an explicit interface implementation this is reachable only through an IProjectClient
        /// reference, which is why ViewControl casts. It returns the registered item names and
        /// throws until the client is Ready.
        /// </summary>
        IEnumerable<string> IProjectClient.GetPermanentProjectItemsNames()
        {
            lock (lockObject)
            {
                if (ReadyForLoadOrSave)
                {
                    return projectItemCollection.GetItemNames();
                }

                throw new InvalidOperationException("Cannot run operation on non-ready Client");
            }
        }

        void IProjectClient.LoadProjectItem(string projectItemName, byte[] dataBytes)
        {
            // Loads run only during BusyLoadingOrClearing, so the server must switch to that mode
            // through NotifyCommandModeChange first.
            if (CurrentCommandMode != CommandMode.BusyLoadingOrClearing)
            {
                throw new InvalidOperationException("LoadProjectItem: bad command mode!");
            }

            traceSource.TraceEvent(TraceEventType.Information, 0, "LoadProjectItem started for {0}.", projectItemName);
            var startTick = Environment.TickCount;

            ProjectItemMemento itemMemento = null;
            ItemData container;
            IProjectItem projectItem;
            lock (lockObject)
            {
                projectItem = GetProjectItemDataByName(projectItemName, out container);
                if (projectItem != null)
                {
                    if (dataBytes != null)    // If dataBytes for the itemMemento is null, do nothing on deserialize/load.
                    {
                        // Deserialization runs under lockObject because it reads the item's
                        // registered serializers and callback from the shared collection.
                        itemMemento = DeserializeItemMemento(projectItem, dataBytes);
                        if (itemMemento == null)
                        {
                            // A non-null buffer that yields no memento is treated as an error, not
                            // skipped.
                            throw new NullReferenceException("Null memento for item '" + projectItem.Name() + "'");
                        }
                    }
                }
                else
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "LoadProjectItem: item \"{0}\" does not exist", projectItemName);
                    // A missing item is logged and ignored here, whereas SaveProjectItem throws in
                    // the same case.
                    return;
                }
            }

            // Load runs outside the lock so a slow item does not block other calls. With data,
            // Load gets the memento; with no data, a dataless item gets Load(null) and an ordinary
            // item gets no call at all.
            if (itemMemento != null || container.DatalessItem)
            {
                projectItem.Load(itemMemento);
            }

            var stopTick = Environment.TickCount;
            traceSource.TraceEvent(TraceEventType.Information, 0, "LoadProjectItem finished for {0} after {1}ms.", projectItemName, stopTick - startTick);
        }

        void IProjectClient.WaitForLoadCompletion(string projectItemName)
        {
            if (CurrentCommandMode != CommandMode.BusyLoadingOrClearing)
            {
                throw new InvalidOperationException("WaitForLoadCompletion: bad command mode!");
            }
            lock (lockObject)
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "WaitForLoadCompletion started for {0}.", projectItemName);
                var startTick = Environment.TickCount;

                IProjectItem projectItem = GetProjectItemDataByName(projectItemName);
                if (projectItem != null)
                {
                    // Blocks while holding lockObject, so every other call that needs that lock
                    // waits until this item has finished loading.
                    projectItem.WaitForLoadCompletion();
                }

                var stopTick = Environment.TickCount;
                traceSource.TraceEvent(TraceEventType.Information, 0, "WaitForLoadCompletion finished for {0} after {1}ms.", projectItemName, stopTick - startTick);
            }
        }

        byte[] IProjectClient.SaveProjectItem(string projectItemName, SaveRequestDataMode mode)
        {
            // Saves run only during BusySaving.
            if (CurrentCommandMode != CommandMode.BusySaving)
            {
                throw new InvalidOperationException("SaveProjectItem: bad command mode!");
            }
            lock (lockObject)
            {
                ItemData container;
                var projectItem = GetProjectItemDataByName(projectItemName, out container);

                byte[] ret = null;
                if (projectItem != null)
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0, "SaveProjectItem started for {0}, mode={1}.", projectItemName, mode);

                    var startTick = Environment.TickCount;
                    // Read before any branch clears the flag, so SaveOnlyChangedData decides on
                    // the state at entry.
                    bool isUnsaved = projectItem.UnsavedData();

                    switch (mode)
                    {
                        // Full save that leaves the unsaved flag as it is.
                        case SaveRequestDataMode.SaveData:
                            ret = SaveAndSerializeItemMemento(projectItem, container);
                            break;
                        // Returns null when nothing has changed, so the server receives no bytes
                        // for unchanged items; otherwise the flag is cleared before the save.
                        case SaveRequestDataMode.SaveOnlyChangedData:
                            if (isUnsaved)
                            {
                                projectItem.ClearUnsavedDataFlag();
                                ret = SaveAndSerializeItemMemento(projectItem, container);
                            }
                            break;
                        // Like SaveData, but it also clears the unsaved flag.
                        case SaveRequestDataMode.CopyData:
                            projectItem.ClearUnsavedDataFlag();
                            ret = SaveAndSerializeItemMemento(projectItem, container);
                            break;
                        default:
                            // An unknown mode is logged and returns null.
                            traceSource.TraceEvent(TraceEventType.Error, 0, "SaveProjectItem: unknown save mode {0}", mode);
                            break;
                    }

                    var stopTick = Environment.TickCount;
                    traceSource.TraceEvent(TraceEventType.Information, 0, "SaveProjectItem finished for {0} after {1}ms.", projectItemName, stopTick - startTick);
                }
                else
                {
                    throw new InvalidOperationException("SaveProjectItem: missing Project item: " + projectItemName);
                }

                // Null also comes back for an item whose Save produced no memento.
                return ret;
            }
        }

        void IProjectClient.ClearProjectItem(string projectItemName)
        {
            if (CurrentCommandMode != CommandMode.BusyLoadingOrClearing)
            {
                throw new InvalidOperationException("ClearProjectItem: bad command mode!");
            }

            traceSource.TraceEvent(TraceEventType.Information, 0, "ClearProjectItem started for {0}.", projectItemName);
            var startTick = Environment.TickCount;

            IProjectItem projectItem;
            lock (lockObject)
            {
                // Only the lookup is locked; Clear runs outside so it does not hold lockObject.
                projectItem = GetProjectItemDataByName(projectItemName);
            }

            if (projectItem != null)
            {
                projectItem.Clear();
            }

            var stopTick = Environment.TickCount;
            traceSource.TraceEvent(TraceEventType.Information, 0, "ClearProjectItem finished for {0} after {1}ms.", projectItemName, stopTick - startTick);
        }

        /// <summary>
        /// Unlike the load, clear and save operations, this has no command-mode check, so it runs
        /// in any mode.
        /// </summary>
        void IProjectClient.SafeShutdownProjectItem(string projectItemName)
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, "SafeShutdownProjectItem started for {0}.", projectItemName);
            var startTick = Environment.TickCount;

            IProjectItem projectItem;
            lock (lockObject)
            {
                projectItem = GetProjectItemDataByName(projectItemName);
            }

            if (projectItem != null)
            {
                projectItem.SafeShutdown();
            }

            var stopTick = Environment.TickCount;
            traceSource.TraceEvent(TraceEventType.Information, 0, "SafeShutdownProjectItem finished for {0} after {1}ms.", projectItemName, stopTick - startTick);
        }

        public void WaitForSafeShutdownCompletion(string projectItemName)
        {
            // Waiting for shutdown is allowed only in BusyShuttingDown.
            if (CurrentCommandMode != CommandMode.BusyShuttingDown)
            {
                throw new InvalidOperationException("WaitForSafeShutdownCompletion: bad command mode!");
            }

            lock (lockObject)
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "WaitForSafeShutdownCompletion started for {0}.", projectItemName);
                var startTick = Environment.TickCount;

                IProjectItem projectItem = GetProjectItemDataByName(projectItemName);
                if (projectItem != null)
                {
                    // Blocks while holding lockObject, as WaitForLoadCompletion does.
                    projectItem.WaitForSafeShutdownCompletion();
                }

                var stopTick = Environment.TickCount;
                traceSource.TraceEvent(TraceEventType.Information, 0, "WaitForSafeShutdownCompletion finished for {0} after {1}ms.", projectItemName, stopTick - startTick);
            }
        }

        void IProjectClient.NotifyCommandModeChange(CommandMode mode)
        {
            traceSource.TraceEvent(TraceEventType.Information, 0,
                "NotifyCommandModeChange to {0} called for client {1}.", mode, Details.Type);
            try
            {
                // Exceptions raised inside this try, this one included, are caught below and only
                // logged, so a caller sees no error when a mode change is refused.
                if (!ReadyForLoadOrSave)
                {
                    Client.traceSource.TraceEvent(TraceEventType.Error, 0, "NotifyCommandModeChange: Cannot process if not ready");
                    throw new InvalidOperationException("Cannot run operation on non-ready Client");
                }

                var startTick = Environment.TickCount;

                CommandMode prevOperation;

                lock (syncObjectCommandMode)
                {
                    // Sending the current mode again does nothing and raises no event; a repeated
                    // Idle passes silently, while any other repeated mode logs a warning.
                    if (currentCommandMode == mode)
                    {
                        if (currentCommandMode != CommandMode.Idle)
                        {
                            traceSource.TraceEvent(TraceEventType.Warning, 0, "NotifyCommandModeChange called with {0}, but already in this mode!", mode);
                        }

                        return;
                    }

                    prevOperation = currentCommandMode;

                    // Entering Idle runs UpdateCurrentProjectItems while the mode lock is held,
                    // and that method also takes lockObject, so here lockObject is taken inside
                    // syncObjectCommandMode.
                    if (mode == CommandMode.Idle)
                    {
                        UpdateCurrentProjectItems();
                    }

                    // Assigned after the update, so a reader sees Idle only once the indexers have
                    // been updated.
                    currentCommandMode = mode;
                }

                // Raised outside the mode lock, using the previous mode captured above.
                CommandModeChanged?.Invoke(this, new CommandModeChangedEventArgs { OldMode = prevOperation, NewMode = mode });

                // TickCount is in milliseconds, although the message calls them ticks.
                traceSource.TraceEvent(TraceEventType.Information, 0, "NotifyCommandModeChange: took {0} ticks to go from {1} to {2}", Environment.TickCount - startTick, prevOperation, mode);
            }
            catch (Exception except)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "NotifyCommandModeChange: threw {0}", except);
            }
        }

        void IProjectClient.SetInteractiveGcMode()
        {
            try
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "SetInteractiveGcMode started.");
                var startTick = Environment.TickCount;
                // Delegates to the GC control of the shared Project singleton; failures are logged
                // and not rethrown.
                Singleton<Project>.Instance.GcModeControl.SetInteractiveGcMode();
                traceSource.TraceEvent(TraceEventType.Information, 0, "SetInteractiveGcMode finished in {0}ms.", Environment.TickCount - startTick);
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "SetInteractiveGcMode: threw {0}", e);
            }
        }

        void IProjectClient.SetLowLatencyGcMode()
        {
            try
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "SetLowLatencyGcMode started.");
                var startTick = Environment.TickCount;
                // Restores the GC mode through GcModeControl and then marks the initial restore as
                // done, which releases WaitForInitialClientRestore.
                Singleton<Project>.Instance.GcModeControl.RestoreGcMode();
                SetInitialRestoreCompleted();
                traceSource.TraceEvent(TraceEventType.Information, 0, "SetLowLatencyGcMode finished in {0}ms.", Environment.TickCount - startTick);
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "SetLowLatencyGcMode: threw {0}", e);
            }
        }
        #endregion

        #region Public Interface

        private void SetInitialRestoreCompleted()
        {
            lock (lockObject)
            {
                // The flag stays true once set, so later WaitForInitialClientRestore calls return
                // at once without touching the event.
                if (!initialRestoreCompleted)
                {
                    initialRestoreCompleted = true;
                }
            }

            // Set on every call, outside the lock. An AutoResetEvent releases a single waiter and
            // then resets, or stays signaled until a waiter arrives.
            initialRestoreEvent.Set();
        }

        /// <summary>
        /// Returns true at once if the restore has already completed; otherwise it waits up to
        /// maxWaitTime and returns false on timeout. Because the event auto-resets, each Set
        /// releases only one of several concurrent waiters.
        /// </summary>
        public bool WaitForInitialClientRestore(TimeSpan maxWaitTime)
        {
            bool ret;
            lock (lockObject)
            {
                ret = initialRestoreCompleted;
            }

            return ret || (initialRestoreEvent.WaitOne(maxWaitTime));
        }

        /// <summary>
        /// When a callback is registered, loading asks it for the scheme, given the data's major
        /// version, instead of reading the scheme stored in the header.
        /// </summary>
        public void RegisterItemSerializationSchemeCallback(IProjectItem item, SerializationSchemeDelegate callback)
        {
            lock (lockObject)
            {
                projectItemCollection.SetSerializationCallback(item, callback);
            }
        }

        /// <summary>
        /// Lets a caller check data before loading: it throws InvalidDataException when the item
        /// rejects the header's major version. An unknown item or null data passes, with a warning.
        /// </summary>
        public void CheckProjectItemDataVersion(string projectItemName, byte[] dataBytes)
        {
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "CheckProjectItemDataVersion started for {0}.", projectItemName);
            var startTick = Environment.TickCount;
            lock (lockObject)
            {
                IProjectItem projectItem = GetProjectItemDataByName(projectItemName);

                if (projectItem != null)
                {
                    if (dataBytes != null)
                    {
                        // The major version comes from the header at the front of dataBytes, the
                        // same header that SaveAndSerializeItemMemento writes.
                        int major = ClientDataHeader.GetMajorVersion(dataBytes);
                        if (!projectItem.CheckValidDataVersion(major))
                        {
                            throw new InvalidDataException("Data too new for " + projectItemName);
                        }
                    }
                    else
                    {
                        traceSource.TraceEvent(TraceEventType.Warning, 0, "CheckProjectItemDataVersion called with null data for {0}.", projectItemName);
                    }
                }
            }
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "CheckProjectItemDataVersion for {0} finished in {1}ms.", projectItemName, Environment.TickCount - startTick);
        }

        /// <summary>
        /// Clears the flag without saving, so later SaveOnlyChangedData calls return null for this
        /// item until UnsavedData reports true again.
        /// </summary>
        void IProjectClient.ClearUnsavedStatusFlag(string projectItemName)
        {
            lock (lockObject)
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "ClearUnsavedStatusFlag started for {0}.", projectItemName);
                var startTick = Environment.TickCount;

                IProjectItem projectItem = GetProjectItemDataByName(projectItemName);
                if (projectItem != null)
                {
                    projectItem.ClearUnsavedDataFlag();
                }

                traceSource.TraceEvent(TraceEventType.Information, 0, "ClearUnsavedStatusFlag finished for {0} in {1}ms.", projectItemName, Environment.TickCount - startTick);
            }
        }

        bool IProjectClient.GetUnsavedStatus(string projectItemName)
        {
            lock (lockObject)
            {
                // An unknown item reports false, the same as an item with nothing unsaved.
                bool ret = false;
                traceSource.TraceEvent(TraceEventType.Verbose, 0, "GetUnsavedStatus started for {0}.", projectItemName);
                var startTick = Environment.TickCount;

                IProjectItem projectItem = GetProjectItemDataByName(projectItemName);
                if (projectItem != null)
                {
                    ret = projectItem.UnsavedData();
                }

                traceSource.TraceEvent(TraceEventType.Verbose, 0, "GetUnsavedStatus finished for {0} in {1}ms.", projectItemName, Environment.TickCount - startTick);
                return ret;
            }
        }

        IEnumerable<ItemStatusData> IProjectClient.GetAllProjectItemsStatus(bool mergeRequests)
        {
            lock (lockObject)
            {
                traceSource.TraceEvent(TraceEventType.Verbose, 0, "GetAllProjectItemsStatus started. MergeRequests={0}.", mergeRequests);
                var startTick = Environment.TickCount;

                // The status list is taken before the merge, so it reflects the items as they were
                // before UpdateCurrentProjectItems runs.
                var ret = projectItemCollection.GetItemStatusList();

                if (mergeRequests)
                {
                    UpdateCurrentProjectItems();
                }

                traceSource.TraceEvent(TraceEventType.Verbose, 0, "GetAllProjectItemsStatus finished in {0}ms. MergeRequests={1}.", Environment.TickCount - startTick, mergeRequests);
                return ret;
            }
        }
        #endregion

        /// <summary>
        /// Sets the load-ordered names of the project items this client will accept.
        /// </summary>
        /// <param name="itemNames">The names of the PI's this client will accept.</param>
        public void SetAllowedLoadOrderedProjectItemNames(IEnumerable<string> itemNames)
        {
            lock (lockObject)
            {
                // Keeps the sequence as given and does not enumerate it here, so a lazy sequence
                // is evaluated at each use: by the name check in AddProjectItem and when
                // SetReadyForLoadOrSave applies the load order.
                projectItemNames = itemNames;
            }
        }


        //
        //  Implementation
        //

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("ProjectClient", SourceLevels.Warning);
        /// <summary>
        /// Guards the item collection, the allowed names, the restore flag and the ready
        /// transition.
        /// </summary>
        private readonly object lockObject = new object();
        /// <summary>
        /// A separate lock for currentCommandMode, so reading the mode does not wait on calls that
        /// hold lockObject for a long time, such as WaitForLoadCompletion.
        /// </summary>
        private readonly object syncObjectCommandMode = new object();
        private readonly ProjectItemManager projectItemCollection = new ProjectItemManager();
        /// <summary>
        /// Holds the enum's default value until the first NotifyCommandModeChange.
        /// </summary>
        private CommandMode currentCommandMode;
        /// <summary>
        /// Empty until SetAllowedLoadOrderedProjectItemNames runs, so any AddProjectItem before
        /// then fails the name assertion.
        /// </summary>
        private IEnumerable<string> projectItemNames = new List<string>();
        private bool initialRestoreCompleted;
        /// <summary>
        /// Starts unsignaled and is signaled by SetInitialRestoreCompleted.
        /// </summary>
        private readonly AutoResetEvent initialRestoreEvent = new AutoResetEvent(false);

        public Client(ComponentType compType, string networkGroup, uint networkIndex, int processId)
        {
            // A fresh Guid for each instance, so two clients in one process with identical details
            // still differ by UniqueId.
            UniqueId = Guid.NewGuid();
            Details = new ClientDetails(compType, ProcessUtil.MachineName, networkGroup, networkIndex, processId);
        }

        private void UpdateCurrentProjectItems()
        {
            lock (lockObject)
            {
                // Called under syncObjectCommandMode from NotifyCommandModeChange and under
                // lockObject from GetAllProjectItemsStatus; in the second case the monitor is
                // simply re-entered.
                projectItemCollection.UpdateIndexers();
            }
        }

        private byte[] SaveAndSerializeItemMemento(IProjectItem projectItem, ItemData container)
        {
            projectItem.Save(out ProjectItemMemento itemMemento);
            // Logs when the item's dataless setting and what Save returned disagree, for example a
            // dataless item returning a memento; the save goes ahead either way.
            if ((itemMemento == null) != container.DatalessItem)
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0, "SaveAndSerializeItemMemento: {0} save data for {1} item {2}.",
                    itemMemento == null ? "null" : "non-null",
                    container.DatalessItem ? "dataless" : "non-dataless",
                    projectItem.Name());
            }

            if (itemMemento != null)  // Passing a null value back to the server if there was no data to save.
            {
                // The collection picks the serializer by item name, and its Scheme is written into
                // the header so that loading can find the same serializer again.
                IMementoSerializer serializer = projectItemCollection.ObtainSerializer(projectItem.Name());

                var item1 = serializer.Serialize(itemMemento);
                var item2 = ClientDataHeader.MakeDataHeader(itemMemento, serializer.Scheme);
                traceSource.TraceEvent(TraceEventType.Verbose, 0, "SaveAndSerializeItemMemento: using {0} item {1}", serializer.Scheme, projectItem.Name());
                // The result is the header bytes followed by the payload; DeserializeItemMemento
                // skips the first 256 bytes to reach that payload.
                return item2.Concat(item1).ToArray();
            }

            return null;
        }

        private ProjectItemMemento DeserializeItemMemento(IProjectItem projectItem, byte[] bytes)
        {
            if (bytes == null)
            {
                Client.traceSource.TraceEvent(TraceEventType.Warning, 0, "DeserializeAndLoadItem: null data for item {0}", projectItem.Name());
                return null;
            }

            var serializer = GetSerializerForItem(projectItem, bytes);
            // Everything after the first 256 bytes is passed to the serializer, so a 1,000-byte
            // buffer yields 744 bytes. For a buffer shorter than 256 bytes, Take gets a negative
            // count and yields nothing.
            var subdata = bytes.Skip(256).Take(bytes.Length - 256);
            var memento = serializer.Deserialize(subdata.ToArray());

            return memento;
        }

        private IMementoSerializer GetSerializerForItem(IProjectItem projectItem, byte[] bytes)
        {
            MementoSerializationScheme scheme;
            // All serializers registered under the item's name; each branch below takes the first
            // one whose Scheme matches.
            var itemCatalog = projectItemCollection.FetchSerializers(projectItem.Name());
            var serializerCallback = projectItemCollection.GetSerializationCallback(projectItem);
            IMementoSerializer serializer;

            // A registered callback takes precedence and maps the header's major version to a
            // scheme. Without a callback the scheme is read from the header, and a header that
            // cannot be parsed gives no serializer.
            if (serializerCallback != null)
            {
                int majorDataVersions = ClientDataHeader.GetMajorVersion(bytes);
                scheme = serializerCallback(majorDataVersions);
                serializer = itemCatalog.FirstOrDefault(s => s.Scheme == scheme);
            }
            else
            {
                serializer = ClientDataHeader.GetSerializationScheme(bytes, out scheme) ? itemCatalog.FirstOrDefault(s => s.Scheme == scheme) : null;
            }

            if (serializer == null)
            {
                // Thrown when no registered serializer matches the chosen scheme, for example for
                // data saved under a scheme whose serializer was never added for this item.
                throw new InvalidOperationException($"Unknown or unregistered serialization scheme for item {projectItem.Name()}");
            }

            traceSource.TraceEvent(TraceEventType.Verbose, 0, "GetSerializerForItem: item name '{0}' uses {1}", projectItem.Name(), serializer.Scheme);
            return serializer;
        }

        private void AddSerializer(IProjectItem item, IMementoSerializer serializer, bool indexedItem)
        {
            lock (lockObject)
            {
                traceSource.TraceEvent(TraceEventType.Verbose, 0, "AddSerializer: Adding {0} for {1} item '{2}'", serializer.Scheme, indexedItem ? "indexed" : "", item.Name());
                // Serializers, like items, can be added only before the client is Ready.
                if (ReadyForLoadOrSave)
                {
                    throw new InvalidOperationException("Cannot add IProjectItem serializer to Client at this time");
                }

                projectItemCollection.AddSerializer(item, serializer, indexedItem);
            }
        }

        private IProjectItem GetProjectItemDataByName(string projectItemName, out ItemData container)
        {
            IProjectItem projectItem = projectItemCollection.FindItemByName(projectItemName, out container);

            // Logs the miss but still returns the item, so a found item whose container is null
            // reaches the callers.
            if (projectItem == null || container == null)
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0, "GetProjectItemDataByName: Cannot find Project Item " + projectItemName);
            }

            return projectItem;
        }

        private IProjectItem GetProjectItemDataByName(string projectItemName)
        {
            // Discards the container for callers that do not need the dataless flag.
            return GetProjectItemDataByName(projectItemName, out ItemData container);
        }

        /// <summary>
        /// Clears every permanent item by running a BusyLoadingOrClearing cycle and then returning
        /// to Idle, all under lockObject. It goes through the interface so that the same mode
        /// checks apply, and any exception is logged at Information level.
        /// </summary>
        internal void ViewControl()
        {
            lock (lockObject)
            {
                try
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0, "NotifyIsUnsubscribed started.");
                    ((IProjectClient)this).NotifyCommandModeChange(CommandMode.BusyLoadingOrClearing);
                    // If the client is not Ready, the mode change above only logs its refusal, but
                    // this call throws, and the catch below logs it.
                    foreach (var projectItemName in ((IProjectClient)this).GetPermanentProjectItemsNames())
                    {
                        ((IProjectClient)this).ClearProjectItem(projectItemName);
                    }
                    ((IProjectClient)this).NotifyCommandModeChange(CommandMode.Idle);
                    traceSource.TraceEvent(TraceEventType.Information, 0, "NotifyIsUnsubscribed ended.");
                }
                catch (Exception e)
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0, string.Format("NotifyIsUnsubscribed threw {0}", e));
                }
            }
        }

        public override string ToString()
        {
            // Details is set in the constructor.
            return Details.ToString();
        }
    }
}
