using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ProtoBuf.Meta;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    ///  Implements the core server-side client logic for a project controlled over
    ///  a network.  An individual Project will typically have exactly one client.
    /// </summary>
    public class ProjectClient : IProjectClient
    {
        /// <summary>
        ///  Simple utility class to hold a serialization scheme so that registered
        ///  serializers can be matched against it.
        /// </summary>
        private sealed class StreamSerializer
        {
            public MementoSerializationScheme Scheme;

            /// <summary>
            /// Two match methods with the same body are kept so each lookup path in
            /// GetSerializerForItem can pass its own method group to FirstOrDefault. The Scheme
            /// field is filled in before either is used.
            /// </summary>
            public bool MatchesCallbackScheme(IMementoSerializer serializer)
            {
                return serializer.Scheme == Scheme;
            }

            public bool MatchesHeaderScheme(IMementoSerializer serializer)
            {
                return serializer.Scheme == Scheme;
            }
        }

        /// <summary>
        /// This length must match the header size written by DatabaseResolverRegistryTree.SortForm,
        /// since loading skips exactly this many bytes.
        /// </summary>
        private const int MementoHeaderLength = 256;

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ProjectClient", true);

        private readonly object _projectOperationsLock = new object();
        private readonly object _commandModeLock = new object();
        private readonly EditorInvokerRegistryTree mProjectItems = new EditorInvokerRegistryTree();
        private IEnumerable<string> mPermanentList = new List<string>();

        private CommandMode _commandMode;
        private ClientDetails myDetails;
        private Guid myClientGuid;
        private ClientState myClientState;

        #region object State and Lifecycle

        /// <summary>
        /// Raise this event as appropriate when <see cref="ReadyForLoadOrSave"/> changes
        /// value.
        /// </summary>
        public event EventHandler ReadyStateChanged;

        /// <summary>
        /// Raise this event as appropriate when the client's <see cref="CommandMode"/> changes.
        /// See remarks.
        /// </summary>
        /// <remarks>
        /// The framework holds a lock while sending configuration commands.  It will therefore deadlock
        /// if any partner object tries to call back into the framework in the UI thread in response to
        /// a command change event using normal send.  At that point the command change dialog box will
        /// not appear as the UI is busy waiting for the configuration command to be sent.
        ///
        /// To avoid this the logic to change all the partner object modes must use BeginInvoke
        /// and NOT Invoke.
        /// </remarks>
        public event EventHandler<CommandModeChangedEventArgs> CommandModeChanged;

        /// <summary>
        /// Get the normal configurable properties for the project (path, name, etc.) stored
        /// in a record.
        /// </summary>
        public ClientDetails Details
        {
            get { return myDetails; }
            private set { myDetails = value; }
        }

        /// <summary>
        /// Get the unique identifier allocated to this project object.  This is unique
        /// for the duration of this instance only, and is filled in automatically
        /// on project creation.  It uniquely identifies the project
        /// instance during the lifetime of the program.
        ///
        /// Projects created with this class will have different UniqueIDs
        /// to those with the same user-visible path and name even if only one of these
        /// projects exists at any given time.
        /// </summary>
        public Guid UniqueId
        {
            get { return myClientGuid; }
            private set { myClientGuid = value; }
        }

        /// <summary>
        /// Gets the current state of the client.
        /// </summary>
        public ClientState CurrentClientState
        {
            get { return myClientState; }
            set { myClientState = value; }
        }

        /// <summary>
        /// The constructor for this class is relatively simple.  Once constructed the owner calls the
        /// <see cref="SetReadyForLoad"/> method when the project is ready to be fully initialized.
        /// </summary>
        /// <param name="clientType">Type of the client.</param>
        /// <param name="project">The pathname to the project.</param>
        /// <param name="clientDelay">The delay.</param>
        public ProjectClient(ComponentType clientType, string project, uint clientDelay)
        {
            UniqueId = Guid.NewGuid();

            Details = new ClientDetails(clientType, Environment.MachineName, project, clientDelay);
            // The MAC address is taken once at construction, so Details does not reflect later
            // network changes.
            Details.MacAddress = Singleton<HostNetworkInfo>.Instance.GetMainMacAddress();
        }


        /// <summary>
        /// Returns true if the project is ready to be loaded or saved to.  You cannot add project
        /// items, for example, to a project that is not yet ready.
        /// </summary>
        public bool ReadyForLoadOrSave
        {
            get { return CurrentClientState == ClientState.Ready; }
        }

        /// <summary>
        /// Gets the client's current CommandMode.
        /// </summary>
        public CommandMode ProjectCommandMode
        {
            get
            {
                lock (_commandModeLock)
                {
                    return _commandMode;
                }
            }
        }

        /// <summary>
        /// Indicate to the client via its interface that it is now ready to have data
        /// and commands sent to it.  The list of data and commands to be processed prior to
        /// this notification, and any requirements for the server to accept a client in this
        /// state are up to the project implementation of this Interface.
        /// </summary>
        public void SetReadyForLoad()
        {
            try
            {
                lock (_projectOperationsLock)
                {
                    // Ready is set before the permanent list is applied and before the event
                    // fires, so handlers already see ReadyForLoadOrSave as true. From this point
                    // AddProjectItem and the serializer registrations throw.
                    CurrentClientState = ClientState.Ready;

                    // Calling this while already holding _projectOperationsLock is allowed because
                    // Monitor locks are reentrant on the same thread.
                    ApplyPermanentProjectItems();

                    if (ReadyStateChanged != null)
                    {
                        ReadyStateChanged(this, new EventArgs());
                    }
                }
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "SetReadyForLoad: exception {0}", e);
            }
        }

        #endregion

        #region Project Item Definitions
        /// <summary>
        /// Add a project item that is directly managed by the project (as opposed to one
        /// of the indexed variety).  The name must be unique within the scope of the entire
        /// project.
        ///
        /// Before adding a new item, the caller needs to have an implementation of the
        /// IProjectItem interface and to know its name.  The caller should add this item
        /// first with the AddProjectItem method, and then add one or more serialization
        /// schemes to it.  These are further categories of information that allow
        /// a client to serialize and deserialize the contents of the item for saving to disk
        /// and reloading.  Each item should have a default schema.
        /// </summary>
        /// <exception cref="InvalidOperationException">If called after project is ready</exception>
        public void AddProjectItem(IProjectItem projectItem, MementoSerializationScheme defaultSerializationScheme)
        {
            lock (_projectOperationsLock)
            {
                // Items and serializers must be registered before the client becomes ready.
                // Afterwards the registry structure is fixed, apart from indexed items.
                if (ReadyForLoadOrSave)
                {
                    throw new InvalidOperationException("Cannot add IProjectItem to Client at this point");
                }

                mProjectItems.QuoteOptions(projectItem, defaultSerializationScheme);
            }
        }

        /// <summary>
        /// Requested if an indexed item is added to the server.
        /// </summary>
        /// <param name="indexedItem"></param>
        public void RequestAddIndexedProjectItem(IProjectItem indexedItem)
        {
            lock (_projectOperationsLock)
            {
                mProjectItems.LoadWindow(indexedItem, OptionsRegistryTree.urlList);
            }
        }

        /// <summary>
        /// Requested if an indexed item is removed from the server.
        /// </summary>
        /// <param name="indexedItem"></param>
        public void RequestRemoveIndexedProjectItem(IProjectItem indexedItem)
        {
            lock (_projectOperationsLock)
            {
                mProjectItems.LoadWindow(indexedItem, OptionsRegistryTree.cancelInitialized);
            }
        }

        /// <summary>
        /// Add a serialization method to a previously added project item.  Because any given serialization
        /// method might not be present in all servers that might load this project, each item
        /// could in theory have several alternative serialization schemes, and the client can use
        /// any one that it understands to load the item successfully.
        /// </summary>
        /// <param name="item">
        /// The IProjectItem reference previously passed to the AddProjectItem method
        /// </param>
        /// <param name="knownTypes">
        /// List of all System.Type objects to associate to this serialization method.  This
        /// will typically consist of the type of the item followed by all the types it contains.
        /// </param>
        public void AddDataContractLz4Serialization(IProjectItem item, List<Type> knownTypes)
        {
            AddSerializationMethod(item, new SelectionDesignerRegistryTree(knownTypes), false);
        }

        /// <summary>
        /// Add a serialization method to a previously added project item.  Because any given serialization
        /// method might not be present in all servers that might load this project, each item
        /// could in theory have several alternative serialization schemes, and the client can use
        /// any one that it understands to load the item successfully.
        /// </summary>
        /// <param name="item">
        /// The ProjectItem to add a serializer method to
        /// </param>
        /// <param name="typeData">
        /// Meta-information object describing the serialization method.  You must have run the
        /// protobuf-net compiler on your class description to create the serialization methods
        /// before calling this call (see http://code.google.com/p/protobuf-net/ for more details)
        /// </param>
        public void AddProtoBufSerialization(IProjectItem item, RuntimeTypeModel typeData)
        {
            AddSerializationMethod(item, new SolutionScopeRegistryTree(typeData), false);
        }

        /// <summary>
        /// Indexed items can only have a single serialization method defined as it must be
        /// the same for all instances of the indexed items. So there is no need to pass
        /// a list of IProjectItems here.  All instances of an indexed item will use the same
        /// serialization scheme.
        /// </summary>
        /// <param name="item">
        /// The ProjectItem to set the serialization scheme on
        /// </param>
        /// <param name="scheme">
        /// The MementoSerializationScheme to associate with the indexed item
        /// </param>
        public void SetIndexedItemDefaultSerializationScheme(IProjectItem item, MementoSerializationScheme scheme)
        {
            // Unlike the other registration methods, this one neither takes the lock nor checks
            // readiness.
            mProjectItems.SortForm(item, scheme);
        }

        /// <summary>
        /// Add a serialization method to a previously added indexed project item.  Because any given serialization
        /// method might not be present in all servers that might load this project, each indexed
        /// project item could in theory have several alternative serialization schemes though only one
        /// can be used per item.
        /// </summary>
        /// <param name="item">
        /// The indexed IProjectItem reference previously passed to the AddProjectItem method
        /// </param>
        /// <param name="knownTypes">List of all System.Type objects to associate to this serialization method</param>
        public void AddIndexedItemDataContractLz4Serialization(IProjectItem item, System.Collections.Generic.List<System.Type> knownTypes)
        {
            AddSerializationMethod(item, new SelectionDesignerRegistryTree(knownTypes), true);
        }

        /// <summary>
        /// Add a serialization method to a previously added project item.  Because any given serialization
        /// method might not be present in all servers that might load this project, each indexed
        /// project item could in theory have several alternative serialization schemes, though only one
        /// can be used per item.
        /// </summary>
        /// <param name="item">
        /// The indexed IProjectItem reference previously passed to the AddProjectItem method
        /// </param>
        /// <param name="typeData">
        /// Meta-information object describing the serialization method. You must have run the
        /// protobuf-net compiler on your class description to create the serialization methods
        /// before calling this call (see http://code.google.com/p/protobuf-net/ for more details)
        /// </param>
        public void AddIndexedItemProtoBufSerialization(IProjectItem item, RuntimeTypeModel typeData)
        {
            AddSerializationMethod(item, new SolutionScopeRegistryTree(typeData), true);
        }
        #endregion

        #region IProjectClient interface
        /// <summary>
        /// Required method for IProjectClient interface.
        /// </summary>
        IEnumerable<string> IProjectClient.GetPermanentProjectItemsNames()
        {
            lock (_projectOperationsLock)
            {
                if (!ReadyForLoadOrSave)
                {
                    throw new InvalidOperationException("Cannot run operation on non-ready Client");
                }

                // Throws unless the client is ready, because the permanent list is applied only in
                // SetReadyForLoad.
                return mProjectItems.ExtractBuilder();
            }
        }

        /// <summary>
        /// Required IProjectClient method.  It can be used to load an individual project
        /// item while the client's command mode is controlled by humans.
        /// </summary>
        /// <param name="projectItemName">name of the item assigned to <see cref="IProjectItem.Name"/></param>
        /// <param name="projectItemData">
        /// byte array which has been generated by a call to SaveProjectItem.
        /// See remarks in that function for the meaning of the data.
        /// </param>
        void IProjectClient.LoadProjectItem(string projectItemName, byte[] projectItemData)
        {
            if (ProjectCommandMode != CommandMode.Human)
            {
                throw new InvalidOperationException("LoadProjectItem: bad command mode!");
            }

            trace.TraceEvent(TraceEventType.Information, 0, "LoadProjectItem started for {0}.", projectItemName);

            // Null data is treated as nothing to load: the call returns quietly after the start
            // trace and leaves the item's state unchanged.
            if (projectItemData == null)
            {
                return;
            }

            // TickCount wraps about every 24.9 days, but the subtraction is still right for short
            // intervals because int arithmetic wraps the same way.
            int startTime = Environment.TickCount;

            IProjectItem item;
            ProjectItemMemento memento;
            // The lookup and deserialization run under the lock because the registry may change
            // through indexed add and remove requests on other threads.
            lock (_projectOperationsLock)
            {
                item = GetProjectItem(projectItemName);
                if (item != null)
                {
                    memento = DeserializeAndLoadItem(item, projectItemData);
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "LoadProjectItem: item \"{0}\" does not exist", projectItemName);
                    return;
                }
            }

            // Deserialize can return null. The NullReferenceException is thrown deliberately so
            // the caller gets the item name rather than a bare failure inside Load.
            if (memento == null)
            {
                throw new NullReferenceException("Null memento for item '" + item.Name() + "'");
            }
            // Load runs outside the operations lock, so another item's operation can proceed while
            // this item applies its state.
            item.Load(memento);

            int endTime = Environment.TickCount;

            trace.TraceEvent(TraceEventType.Information, 0, "LoadProjectItem finished for {0} after {1}ms.", projectItemName, endTime - startTime);
        }

        /// <summary>
        /// Required IProjectClient method.  Used by the startup code OnCommandModeChanged handler
        /// to wait for asynchronous loading to complete before moving into BCM.
        /// </summary>
        /// <param name="projectItemName">name of the item assigned to <see cref="IProjectItem.Name"/></param>
        void IProjectClient.WaitForLoadCompletion(string projectItemName)
        {
            if (ProjectCommandMode != CommandMode.Human)
            {
                throw new InvalidOperationException("WaitForLoadCompletion: bad command mode!");
            }

            // Unlike load and clear, the wait happens under the operations lock, so every other
            // locked operation blocks until the item finishes loading.
            lock (_projectOperationsLock)
            {
                trace.TraceEvent(TraceEventType.Information, 0, "WaitForLoadCompletion started for {0}.", projectItemName);

                int startTime = Environment.TickCount;

                IProjectItem item = GetProjectItem(projectItemName);
                if (item != null)
                {
                    item.WaitForLoadCompletion();
                }

                int endTime = Environment.TickCount;

                trace.TraceEvent(TraceEventType.Information, 0, "WaitForLoadCompletion finished for {0} after {1}ms.",
                    projectItemName, endTime - startTime);
            }
        }

        /// <summary>
        /// Description of the data saved in the byte array returned by this call.
        /// The data stored in this array is typically data stored by the serialization scheme.
        /// It would be reasonable for projects to just use this byte array to store its own
        /// items, but this class doesn't do this as we allow partial saving of data.
        ///
        /// To make this work we need easy access to the metadata about the item - state like
        /// version numbers, the serialization scheme, etc.. So we
        /// add a fixed length block on the front of this buffer that can be deserialized to get this.
        /// </summary>
        /// <param name="projectItemName">Name of the project item assigned to <see cref="IProjectItem.Name"/></param>
        /// <param name="requestedDataMode">
        /// Indicates how the save should treat the item's unsaved data flag:
        /// one mode always saves the data, one saves only if the item has unsaved data (clearing
        /// the flag), and one clears the flag and always saves.
        /// </param>
        /// <returns>
        /// A byte array made of the fixed length header followed by the serialized item data, or
        /// null if nothing was saved.
        /// </returns>
        byte[] IProjectClient.SaveProjectItem(string projectItemName, SaveRequestDataMode requestedDataMode)
        {
            // Saving is allowed only in Down mode, while loading, clearing and waiting are allowed
            // only in Human mode. The two never overlap in a single mode.
            if (ProjectCommandMode != CommandMode.Down)
            {
                throw new InvalidOperationException("SaveProjectItem: bad command mode!");
            }
            lock (_projectOperationsLock)
            {
                byte[] projectItemData = null;

                var item = GetProjectItem(projectItemName);
                if (item == null)
                {
                    throw new InvalidOperationException("SaveProjectItem: missing Project item: " + projectItemName);
                }

                trace.TraceEvent(TraceEventType.Information, 0, "SaveProjectItem started for {0}, mode={1}.", projectItemName, requestedDataMode);

                int startTime = Environment.TickCount;
                // The flag is read once before the switch, so NeededFalse decides from the state
                // at entry. The flag is cleared before Save, so changes made during the save set
                // it again and are not lost.
                var hasUnsavedData = item.UnsavedData();

                switch (requestedDataMode)
                {
                    case SaveRequestDataMode.Include:
                        projectItemData = SaveAndSerializeItemMemento(item);
                        break;
                    // Returns null, and leaves the flag unchanged, when there is nothing unsaved.
                    // Callers must treat null as "nothing saved".
                    case SaveRequestDataMode.NeededFalse:
                        if (hasUnsavedData)
                        {
                            item.ClearUnsavedDataFlag();
                            projectItemData = SaveAndSerializeItemMemento(item);
                        }
                        break;
                    case SaveRequestDataMode.Reset:
                        item.ClearUnsavedDataFlag();
                        projectItemData = SaveAndSerializeItemMemento(item);
                        break;
                    // An unrecognized mode is logged and returns null rather than throwing.
                    default:
                        trace.TraceEvent(TraceEventType.Error, 0, "SaveProjectItem: unknown save mode {0}", requestedDataMode);
                        break;
                }

                int endTime = Environment.TickCount;

                trace.TraceEvent(TraceEventType.Information, 0, "SaveProjectItem finished for {0}, incremental={1} after {2}.",
                    projectItemName, requestedDataMode, endTime - startTime);

                return projectItemData;
            }
        }

        /// <summary>
        /// Function required by IProjectClient interface.  Used to reset the state
        /// of a data source without unloading it.
        /// </summary>
        /// <param name="projectItemName"></param>
        void IProjectClient.ClearProjectItem(string projectItemName)
        {
            if (ProjectCommandMode != CommandMode.Human)
            {
                throw new InvalidOperationException("ClearProjectItem: bad command mode!");
            }

            trace.TraceEvent(TraceEventType.Information, 0, "ClearProjectItem started for {0}.", projectItemName);

            // The lookup is under the lock, but Clear runs outside it so a slow clear does not
            // block other operations. A missing item is only traced.
            IProjectItem item;
            lock (_projectOperationsLock)
            {
                item = GetProjectItem(projectItemName);
            }

            if (item != null)
            {
                item.Clear();
            }

            trace.TraceEvent(TraceEventType.Information, 0, "ClearProjectItem finished for {0}.", projectItemName);
        }

        /// <summary>
        /// Function required by IProjectClient interface.  Called if the server needs the
        /// project item to wind down all its threads and go into a safe state before
        /// the server shuts down.
        /// </summary>
        /// <param name="projectItemName">name of the item assigned to <see cref="IProjectItem.Name"/></param>
        void IProjectClient.SafeShutdownProjectItem(string projectItemName)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "SafeShutdownProjectItem started for {0}.", projectItemName);

            IProjectItem item;
            lock (_projectOperationsLock)
            {
                item = GetProjectItem(projectItemName);
            }

            // There is no command-mode check here, so shutdown can be requested in any mode.
            // Unknown names are ignored after the warning in GetProjectItem.
            if (item != null)
            {
                item.SafeShutdown();
            }

            trace.TraceEvent(TraceEventType.Information, 0, "SafeShutdownProjectItem finished for {0}.", projectItemName);
        }

        /// <summary>
        /// Method required by IProjectClient interface.
        /// Called by an external controller to notify the client of a command mode change.
        /// </summary>
        void IProjectClient.NotifyCommandModeChange(CommandMode cmdMode)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "NotifyCommandModeChange to {0} called for client {1}.", cmdMode, Details);
            try
            {
                // The ready state is read without the operations lock, so this check can race with
                // SetReadyForLoad.
                if (!ReadyForLoadOrSave)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "NotifyCommandModeChange: Cannot process if not ready");
                    throw new InvalidOperationException("Cannot run operation on non-ready Client");
                }

                CommandMode oldMode;
                lock (_commandModeLock)
                {
                    // A repeated notification is a no-op. A repeat of Server mode is expected and
                    // is not warned about, but any other repeat is logged.
                    if (_commandMode == cmdMode)
                    {
                        if (_commandMode != CommandMode.Server)
                        {
                            trace.TraceEvent(TraceEventType.Warning, 0,
                                             "NotifyCommandModeChange called with {0}, but already in this mode!",
                                             cmdMode);
                        }
                        return;
                    }

                    oldMode = _commandMode;

                    switch (cmdMode)
                    {
                        case CommandMode.Human:
                            // The GcModeControl calls run under _commandModeLock, so
                            // ProjectCommandMode readers wait until the switch finishes and the
                            // new mode is stored.
                            Singleton<NodeRegistryTree>.Instance.GcModeControl.UnregisterEditor();
                            break;

                        case CommandMode.Server:
                            // InsertPane is called only on the Human-to-Server transition, not
                            // when Server follows Down.
                            if (oldMode == CommandMode.Human)
                            {
                                Singleton<NodeRegistryTree>.Instance.GcModeControl.InsertPane();
                            }
                            PrintProjectItemsStatus();
                            break;

                        case CommandMode.Down:
                            break;
                    }

                    // The mode is stored only after the per-mode actions succeed. If one of them
                    // throws, the old mode stays and no event is raised.
                    _commandMode = cmdMode;
                }

                // The event is raised outside _commandModeLock, so a handler that reads
                // ProjectCommandMode does not deadlock. The remarks on CommandModeChanged still
                // require handlers to use BeginInvoke.
                if (CommandModeChanged != null)
                {
                    CommandModeChanged(this, new CommandModeChangedEventArgs { OldMode = oldMode, NewMode = cmdMode });
                }
            }
            catch (Exception t)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "NotifyCommandModeChange: threw {0}", t);
            }
        }

        /// <summary>
        /// Required method for IProjectClient interface.
        /// </summary>
        public void RegisterItemSerializationSchemeCallback(IProjectItem item, SerializationSchemeDelegate callback)
        {
            lock (_projectOperationsLock)
            {
                mProjectItems.CheckMenuItem(item, callback);
            }
        }

        /// <summary>
        /// method called by clients to verify that the client software understands
        /// how to load data being sent by the server.  If not this could indicate a
        /// mismatch in client versions that means the data will not be loaded correctly and needs
        /// to be addressed.
        /// </summary>
        public void CheckProjectItemDataVersion(string projectItemName, byte[] dataBytes)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "CheckProjectItemDataVersion called for {0}.", projectItemName);

            lock (_projectOperationsLock)
            {
                var item = GetProjectItem(projectItemName);
                if (item != null)
                {
                    // Only the header's version is checked. Null data is logged as a warning and
                    // accepted, and an unknown item name passes silently.
                    if (dataBytes != null)
                    {
                        var sentSerializationVersion = DatabaseResolverRegistryTree.QuoteSymbol(dataBytes);
                        if (!item.CheckValidDataVersion(sentSerializationVersion))
                        {
                            // InvalidDataException is thrown when the item rejects the stored
                            // version, so incompatible data is reported before a load is
                            // attempted.
                            throw new InvalidDataException("Data too new for " + projectItemName);
                        }
                    }
                    else
                    {
                        trace.TraceEvent(TraceEventType.Warning, 0, "CheckProjectItemDataVersion called with null data for {0}.", projectItemName);
                    }
                }
            }
        }

        /// <summary>
        /// Required method for IProjectClient interface.
        /// </summary>
        void IProjectClient.ClearUnsavedStatusFlag(string projectItemName)
        {
            lock (_projectOperationsLock)
            {
                trace.TraceEvent(TraceEventType.Information, 0, "ClearUnsavedStatusFlag called for {0}.", projectItemName);

                var item = GetProjectItem(projectItemName);
                if (item != null)
                {
                    item.ClearUnsavedDataFlag();
                }
            }
        }

        /// <summary>
        /// Required method for IProjectClient interface.
        /// </summary>
        bool IProjectClient.GetUnsavedStatus(string projectItemName)
        {
            lock (_projectOperationsLock)
            {
                bool unsavedData = false;

                trace.TraceEvent(TraceEventType.Information, 0, "GetUnsavedStatus called for {0}.", projectItemName);

                var item = GetProjectItem(projectItemName);
                if (item != null)
                {
                    unsavedData = item.UnsavedData();
                }

                return unsavedData;
            }
        }

        /// <summary>
        /// Required method for IProjectClient interface.
        /// </summary>
        IEnumerable<ItemStatusData> IProjectClient.GetAllProjectItemsStatus(bool printStatus)
        {
            lock (_projectOperationsLock)
            {
                var result = mProjectItems.ResolveDockingPane();

                if (printStatus)
                {
                    PrintProjectItemsStatus();
                }

                return result;
            }
        }

        /// <summary>
        /// Assign a list of project items to be permanent.
        /// </summary>
        /// <param name="projectItemNames">The project item names.</param>
        public void SetPermanentProjectItems(IEnumerable<string> projectItemNames)
        {
            lock (_projectOperationsLock)
            {
                // The stored sequence is kept by reference and enumerated later in
                // ApplyPermanentProjectItems, so it should be set before SetReadyForLoad and not
                // changed afterwards.
                mPermanentList = projectItemNames;
            }
        }
        #endregion

        #region Internal Utility methods

        /// <summary>
        /// Called from inside _commandModeLock in NotifyCommandModeChange, so this takes the
        /// operations lock while holding the mode lock. Any path that takes them in the opposite
        /// order could deadlock.
        /// </summary>
        private void PrintProjectItemsStatus()
        {
            lock (_projectOperationsLock)
            {
                mProjectItems.RebuildImage();
            }
        }

        /// <summary>
        /// Based on a single method in the project item implementation, save the
        /// real state for an item, then use the
        /// client-configured serialization methods to serialize this item.
        /// </summary>
        private byte[] SaveAndSerializeItemMemento(IProjectItem projectItem)
        {
            ProjectItemMemento itemMemento;
            projectItem.Save(out itemMemento);
            if (itemMemento != null)
            {
                var serializer = mProjectItems.SplitStore(projectItem.Name());
                var stateBlock = serializer.Serialize(itemMemento);
                // The header records the scheme of the serializer actually used, so a later load
                // can find the matching registered serializer even if the item has several
                // schemes.
                var headerBlock = DatabaseResolverRegistryTree.SortForm(itemMemento, serializer.Scheme);

                trace.TraceEvent(TraceEventType.Information, 0, "SaveAndSerializeItemMemento: using {0} item {1}",
                    serializer.Scheme, projectItem.Name());

                // The header is prepended so that a load can pick the serializer from the first
                // MementoHeaderLength bytes without touching the item data. GetSerializerForItem
                // and CheckProjectItemDataVersion both read only this front block.
                return headerBlock.Concat(stateBlock).ToArray();
            }
            else
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "SaveAndSerializeItemMemento: null save data for item {0}", projectItem.Name());
                return null;
            }
        }

        /// <summary>
        /// Reverses the operation of SaveAndSerializeItemMemento.  The matching serialization method is used to turn
        /// the stored, serialized item back into a valid memento that is given back
        /// to the project item implementation to set its new state.
        /// </summary>
        private ProjectItemMemento DeserializeAndLoadItem(IProjectItem projectItem, byte[] data)
        {
            if (data != null)
            {
                var serializer = GetSerializerForItem(projectItem, data);
                // The stored buffer is a fixed 256-byte header followed by the serializer's
                // output, so the header is skipped before deserializing. Example: a 1,280-byte
                // buffer yields 1,024 bytes of item data. A buffer shorter than the header gives a
                // negative Take count, which yields an empty sequence.
                var bytes = data.Skip(MementoHeaderLength).Take(data.Length - MementoHeaderLength);
                var memento = serializer.Deserialize(bytes.ToArray());

                return memento;
            }
            else
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "DeserializeAndLoadItem: null data for item {0}", projectItem.Name());
                return null;
            }
        }

        /// <summary>
        /// Chooses the scheme for an item based on the header in the
        /// serialized project item data, or on the item's registered callback.
        /// </summary>
        private IMementoSerializer GetSerializerForItem(IProjectItem projectItem, byte[] data)
        {
            IMementoSerializer result = null;
            var sz = new StreamSerializer();
            var serializers = mProjectItems.DisconnectDialog(projectItem.Name());
            var serializerCallback = mProjectItems.HideMethod(projectItem);

            // with a callback, just take the first one - we can't tell the difference
            // between serializations anyway, because all we know is what the item says,
            // which is the same as the callback
            if (serializerCallback != null)
            {
                // The callback maps the version stored in the header to a scheme, so an item can
                // choose how to read older data by its version rather than by the scheme written
                // into the header.
                int dataSchemeVersion = DatabaseResolverRegistryTree.QuoteSymbol(data);
                sz.Scheme = serializerCallback(dataSchemeVersion);

                // Only the first serializer whose scheme equals the callback's answer is used. If
                // none match, result stays null and the exception below is thrown.
                result = serializers.FirstOrDefault(sz.MatchesCallbackScheme);
            }
            else
            {
                // Without a callback the scheme comes straight from the header. If the header
                // cannot be read, result stays null and the load fails with the exception below.
                if (DatabaseResolverRegistryTree.HideMethod(data, out sz.Scheme))
                {
                    result = serializers.FirstOrDefault(sz.MatchesHeaderScheme);
                }
            }

            // Failing here keeps an unmatched scheme from reaching Deserialize with the wrong
            // serializer. The exception propagates out of LoadProjectItem while the operations
            // lock is held, which releases the lock as the stack unwinds.
            if (result == null)
            {
                throw new InvalidOperationException("Unknown or unregistered serialization scheme for item " + projectItem.Name());
            }

            trace.TraceEvent(TraceEventType.Information, 0, "GetSerializerForItem: item name '{0}' uses {1}", projectItem.Name(), result.Scheme);

            return result;
        }

        /// <summary>
        /// Utility method to check parameters for adding of serialization methods, then
        /// add a given serialization method to a given item.
        /// </summary>
        private void AddSerializationMethod(IProjectItem item, IMementoSerializer serializer,  bool indexed)
        {
            lock (_projectOperationsLock)
            {
                trace.TraceEvent(TraceEventType.Information, 0, "AddSerializer: Adding {0} for {1} item '{2}'",
                    serializer.Scheme, indexed ? "indexed" : "", item.Name());

                if (ReadyForLoadOrSave)
                {
                    throw new InvalidOperationException("Cannot add IProjectItem serializer to Client at this time");
                }

                mProjectItems.NavigateSolution(item, serializer, indexed);
            }
        }

        /// <summary>
        /// Get a specific project item by name, tracing a warning if it is missing.
        /// This method MUST be called with the lock held.
        /// </summary>
        private IProjectItem GetProjectItem(string projectItemName)
        {
            // Callers hold _projectOperationsLock. A null result means the name is unregistered,
            // and each caller decides whether that is an error.
            var item = mProjectItems.QuoteSymbol(projectItemName);
            if (item == null)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "GetProjectItem: Cannot find Project Item " + projectItemName);
            }
            return item;
        }

        private void ApplyPermanentProjectItems()
        {
            lock (_projectOperationsLock)
            {
                mProjectItems.DisposeDirectory(mPermanentList);
            }
        }

        #endregion

        public override string ToString()
        {
            return Details.ToString();
        }
    }
}
