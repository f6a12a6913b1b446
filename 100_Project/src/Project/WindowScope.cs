using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using System.Threading;
using PRIRORA.ProjectLib;
using PRIRORA.TalbeVik.Networking;
using PRIRORA.NetworkTypes.DirectData;


namespace Project
{

    /// <summary>
    /// Client side of the project protocol. Item operations serialise on itemLock and the command
    /// mode on modeLock; the server calls load, clear and wait only in Download mode and save only
    /// in Upload mode.
    /// </summary>
    public class WindowScope : IProjectClient
    {
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("ProjectClient",SourceLevels.Warning,true,false);

        // State of Client
        public event EventHandler StateChanged
        {
            // Lock-free add: the delegate is rebuilt from the last seen value and swapped in only
            // if no other thread changed the field meanwhile, otherwise the loop retries with the
            // newer value.
            add
            {
                // Read once before the loop; each failed CompareExchange hands back the current
                // value, so the field is not read again.
                EventHandler origHandler = stateChanged; 
                EventHandler prevHandler;
                EventHandler newHandler;

                do
                {
                    prevHandler = origHandler;
                    newHandler = (EventHandler) Delegate.Combine(prevHandler, value);
                    origHandler = Interlocked.CompareExchange(ref stateChanged, newHandler, prevHandler);
                } while (origHandler != prevHandler);
            }
            // Same compare-and-swap retry as add, so a concurrent add or remove is never lost.
            remove
            {
                EventHandler origHandler = stateChanged;
                EventHandler prevHandler;
                EventHandler newHandler;

                do
                {
                    prevHandler = origHandler;
                    newHandler = (EventHandler) Delegate.Remove(prevHandler, value);
                    origHandler = Interlocked.CompareExchange(ref stateChanged, newHandler, prevHandler);
                } while (origHandler != prevHandler);
            }
        }

        /// <summary>
        /// Same lock-free add and remove pattern as StateChanged, kept separate for the mode-change
        /// delegate.
        /// </summary>
        public event EventHandler<CommandModeChangedEventArgs> CommandModeChanged
        {
            add
            {
                EventHandler<CommandModeChangedEventArgs> origHandler = commandModeChanged;
                EventHandler<CommandModeChangedEventArgs> prevHandler;
                EventHandler<CommandModeChangedEventArgs> newHandler;
                do
                {
                    prevHandler = origHandler;
                    newHandler = (EventHandler<CommandModeChangedEventArgs>)Delegate.Combine(prevHandler, value);
                    origHandler = Interlocked.CompareExchange( ref commandModeChanged, newHandler, prevHandler);
                } while (origHandler != prevHandler);
            }
            remove
            {
                EventHandler<CommandModeChangedEventArgs> origHandler = commandModeChanged;
                EventHandler<CommandModeChangedEventArgs> prevHandler;
                EventHandler<CommandModeChangedEventArgs> newHandler;
                do
                {
                    prevHandler = origHandler;
                    newHandler = (EventHandler<CommandModeChangedEventArgs>) Delegate.Remove(prevHandler, value);
                    origHandler = Interlocked.CompareExchange( ref commandModeChanged, newHandler, prevHandler);
                } while (origHandler != prevHandler);
            }
        }

        /// <summary>
        /// Builds the identity the server sees from the component type, machine name, MAC address
        /// and instance number.
        /// </summary>
        public WindowScope(ComponentType type)
        {
            //Get MAC address
            string macAddress;

            try
            {
                macAddress = Singleton<HostNetworkInfo>.Instance.GetMainMacAddress();
            }
            catch (Exception ex)
            {
                // A failure to read the main adapter is logged but not rethrown, so construction
                // still succeeds using the fallback address.
                trace.TraceEvent(TraceEventType.Error, 0, "Cannot get MAC address with: {0}", ex);
                macAddress = Singleton<HostNetworkInfo>.Instance.GetFallbackMacAddress();
            }

            //Get Instance Number
            int instanceNumber = ProcessUtil.DisconnectServer();

            //Get Machine Name
            string machineName = Environment.MachineName;

            //Store details
            Details = new ClientDetails(type, machineName, macAddress, instanceNumber);
        }

        /// <summary>
        /// Set once in the constructor; ToString depends on it being non-null.
        /// </summary>
        public ClientDetails Details { get; private set; }

        // Whether or not the Client can load or save
        public bool ReadyForLoadOrSave
        {
            get { return CurrentClientState == ClientState.ReadyForLoadSave; }
        }

        /// <summary>
        /// Read under modeLock so a caller sees a value that NotifyCommandModeChange has fully
        /// committed.
        /// </summary>
        public CommandMode DisconnectBookmark
        {
            get
            {
                lock (modeLock)
                {
                    return commandMode;
                }
            }
        }

        /// <summary>
        /// Marks the client ready, tells the items they are loaded, then raises StateChanged, all
        /// under itemLock so listeners see the steps in order. Exceptions, including those thrown
        /// by handlers, are logged and swallowed.
        /// </summary>
        public void ExtractToolbar()
        {
            // Obtain the update lock to ensure all notifications received are received in the order in which they are issued
            try
            {
                lock( this.itemLock )
                {
                    // Set before raising the event, because handlers such as FileQueue check
                    // ReadyForLoadOrSave.
                    this.CurrentClientState = ClientState.ReadyForLoadSave;

                    NotifyProjectItemsLoaded();

                    // Copied to a local so a concurrent remove cannot null the field between the
                    // check and the call.
                    EventHandler localHandler = stateChanged;

                    if (localHandler != null)
                    {
                        localHandler( this, new EventArgs() );
                    }
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "SetReadyForLoad: exception {0}", ex);
            }
        }

        /// <summary>
        /// Adds an IProjectItem to this Client
        /// </summary>
        /// <param name="projectItem">The IProjectItem to add</param>
        public void AddProjectItem(IProjectItem projectItem)
        {
            // Items may be added only before the client is ready; after ExtractToolbar this
            // throws.
            lock (itemLock)
            {
                // This function attempts to add an IProjectItem to a Client after it's loaded.
                if (ReadyForLoadOrSave)
                    throw new System.InvalidOperationException("Cannot add IProjectItem to Client at this point");

                itemResolver.DisconnectServer(projectItem);
            }
        }

        public void RequestAddIndexedProjectItem(IProjectItem indexedItem)
        {
            lock (itemLock)
            {
                // Add indexedItem to indexed Project Item with same name
                itemResolver.AttachContext(indexedItem, FunctionScope.childHandler);
            }
        }

        public void RequestRemoveIndexedProjectItem(IProjectItem indexedItem)
        {
            lock (itemLock)
            {
                // Remove indexedItem from indexed Project Item with same name
                itemResolver.AttachContext(indexedItem, FunctionScope.sessionPosition);
            }
        }

        /// <summary>
        /// Retrieves a list of names of the permanent (non-dynamically-added) IProject Items maintained by this Client
        /// </summary>
        /// <returns>The list of IProject Item names</returns>
        IEnumerable<string> IProjectClient.GetPermanentProjectItemsNames()
        {
            // Lock to ensure operations are consistent
            lock (this.itemLock)
            {
                // The list is available only once ready; before that this throws instead of
                // returning a partial set.
                if (ReadyForLoadOrSave)
                    return itemResolver.FindDockingPane();

                throw new System.InvalidOperationException("Cannot run operation on non-ready Client");
            }
        }

        /// <summary>
        /// Requests the Client to load one of its Project Items from the supplied array of bytes
        /// </summary>
        /// <param name="projectItemName">The name of the Project Item to load</param>
        /// <param name="dataBytes">The data to load into the Project Item</param>
        void IProjectClient.LoadProjectItem(string projectItemName, byte[] dataBytes)
        {
            // Check the expected SyncMode
            if (DisconnectBookmark != CommandMode.Download)
                throw new InvalidOperationException("LoadProjectItem: bad command mode!");

            // Lock to ensure operations are consistent
            lock (this.itemLock)
            {
                // The mode check above runs outside itemLock, so the mode can still change before
                // the load runs.
                trace.TraceEvent(TraceEventType.Verbose, 0, "LoadProjectItem started for {0}.", projectItemName);

                // TickCount wraps, but the int subtraction still gives the right elapsed
                // milliseconds across the wrap, e.g. start=int.MaxValue-5, end=int.MinValue+4
                // gives 10.
                Int32 startTime = Environment.TickCount;

                // Get Project Item to load
                IProjectItem loadItem = GetProjectItem(projectItemName);

                // An unknown name is only warned about in GetProjectItem; the load is skipped
                // without an error.
                if (loadItem != null)
                {
                    loadItem.Load(dataBytes);
                }

                // Record End time
                Int32 endTime = Environment.TickCount;

                trace.TraceEvent(TraceEventType.Verbose, 0, "LoadProjectItem finished for {0} after {1}ms.",
                                        projectItemName, endTime - startTime);
            }
        }

        /// <summary>
        /// Requests the Client wait for load completion of one of its Project Items
        /// </summary>
        /// <param name="projectItemName">The name of the Project Item to wait for</param>
        void IProjectClient.WaitForLoadCompletion(string projectItemName)
        {
            // Check the expected SyncMode
            if (DisconnectBookmark != CommandMode.Download)
                throw new InvalidOperationException("WaitForLoadCompletion: bad command mode!");

            // Lock to ensure operations are consistent
            lock (this.itemLock)
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, "WaitForLoadCompletion started for {0}.", projectItemName);

                Int32 startTime = Environment.TickCount;

                // Get Project Item to load
                IProjectItem loadItem = GetProjectItem(projectItemName);

                // Unknown names are skipped, so this returns at once rather than blocking.
                if (loadItem != null)
                {
                    loadItem.WaitForLoadCompletion();
                }

                // Record End time
                Int32 endTime = Environment.TickCount;

                trace.TraceEvent(TraceEventType.Verbose, 0, "WaitForLoadCompletion finished for {0} after {1}ms.",
                                        projectItemName, endTime - startTime);
            }

        }

        /// <summary>
        /// Requests the Client to save one of its Project Items into an returned array of bytes
        /// </summary>
        /// <param name="projectItemName">The Project Item to save</param>
        /// <param name="mode">The kind of save requested</param>
        /// <returns>The data from the saved Project Item</returns>
        byte[] IProjectClient.SaveProjectItem(string projectItemName, SaveRequestDataMode mode)
        {
            // Check the expected SyncMode
            if (DisconnectBookmark != CommandMode.Upload)
                throw new InvalidOperationException("SaveProjectItem: bad command mode!");

            // Lock to ensure operations are consistent
            lock (this.itemLock)
            {
                // Get Project Item to load
                IProjectItem saveItem = GetProjectItem(projectItemName);

                // Stays null when no save happens, for example IncrementalSave with nothing
                // unsaved or an unknown mode, so callers must accept a null result.
                byte[] savedBytes = null;

                if (saveItem != null)
                {
                    trace.TraceEvent(TraceEventType.Verbose, 0, "SaveProjectItem started for {0}, mode={1}.", projectItemName, mode);

                    Int32 startTime = Environment.TickCount;

                    // Check if the data was unsaved, but not if we want to force an incremental save because this wants all data saved for later use
                    bool saveFlag = saveItem.UnsavedData();
                    switch (mode)
                    {
                        // A complete save leaves the unsaved flag as it is.
                        case SaveRequestDataMode.CompleteSave:
                            saveItem.Save(out savedBytes);
                            break;
                        // Clears the flag first and saves whatever the item's state is.
                        case SaveRequestDataMode.IncrementalSaveUnconditional:
                            saveItem.ClearUnsavedDataFlag();
                            saveItem.Save(out savedBytes);
                            break;
                        case SaveRequestDataMode.IncrementalSave:
                            if (saveFlag)
                            {
                                // Clear the 'unsaved data' flag, as the Unified Editor tabs do not clear this flag when they are closed.
                                saveItem.ClearUnsavedDataFlag();
                                saveItem.Save(out savedBytes);
                            }
                            break;
                        default:
                            trace.TraceEvent(TraceEventType.Error, 0, "SaveProjectItem: unknown save mode {0}", mode);
                            break;
                    }

                    trace.TraceEvent(TraceEventType.Verbose, 0, "SaveProjectItem finished for {0}, incremental={1} after {2}.", 
                               projectItemName, mode, Environment.TickCount - startTime);
                }
                else
                {
                    // Unlike load and clear, a missing item here throws instead of being skipped.
                    throw new InvalidOperationException("SaveProjectItem: missing Project item: " + projectItemName);
                }
                return savedBytes;
            }
        }

        /// <summary>
        /// Requests the Client to clear ('deload') its Project Items (that would normally occur after a download).
        /// This is a rapidly performed operation designed for the case when all Project Items need to be cleared from memory.
        /// </summary>
        void IProjectClient.ClearProjectItem(string projectItemName)
        {
            // Check the expected SyncMode
            if (DisconnectBookmark != CommandMode.Download)
                throw new InvalidOperationException("ClearProjectItem: bad command mode!");

            // Lock to ensure operations are consistent
            lock (this.itemLock)
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, "ClearProjectItem started for {0}.", projectItemName);

                // Get Project Item to Clear
                IProjectItem clearItem = GetProjectItem(projectItemName);

                if (clearItem != null)
                {
                    clearItem.Clear();
                }

                trace.TraceEvent(TraceEventType.Verbose, 0, "ClearProjectItem finished for {0}.", projectItemName);
            }
        }

        /// <summary>
        /// Notifies the Client that the Command Mode has Changed
        /// </summary>
        void IProjectClient.NotifyCommandModeChange(CommandMode newMode)
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "NotifyCommandModeChange to {0} called for client {1}.",
                                         newMode, Details);

            // Checked before modeLock is taken; mode changes are refused until ExtractToolbar has
            // run.
            if (!ReadyForLoadOrSave)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "GetProjectItem: Cannot process if not ready");

                throw new InvalidOperationException("Cannot run operation on non-ready Client");
            }

            CommandMode   oldMode;

            // Obtain the ModeLock to make sure this does not change again
            lock (modeLock)
            {
                // Check if this is a repeat mode change
                if (commandMode == newMode)
                {
                    // A repeated MainMenu change is expected (for example on each disconnect) and
                    // is ignored quietly; any other repeat is logged.
                    if (commandMode != CommandMode.MainMenu)
                    {
                        trace.TraceEvent(TraceEventType.Warning, 0, "NotifyCommandModeChange called with {0}, but already in this mode!", newMode);
                    }
                    return;
                }

                oldMode = commandMode;

                // Perform GC task ordering

                //START GC REQUIREMENT
                switch (newMode)
                {
                    // These GC calls must run before commandMode is updated, and inside modeLock,
                    // so no load or save sees the new mode before the store is prepared.
                    case CommandMode.Download:
                        // prevent removal of readable cached image while download is in progress
                        Singleton<ClientResolver>.Instance.GcModeControl.OrderDisk();
                        break;
                    case CommandMode.MainMenu:
                        // The store is rebuilt only when leaving Download, not when leaving
                        // Upload.
                        if (oldMode == CommandMode.Download)
                        {
                            Singleton<ClientResolver>.Instance.GcModeControl.RebuildStore();
                        }
                        // Takes itemLock while modeLock is held; to avoid deadlock, code holding
                        // itemLock must not wait on modeLock.
                        ClearUnsavedDataFlags();
                        break;
                    case CommandMode.Upload:
                        break;
                }

                // Note New mode
                commandMode = newMode;
            }

            // Issue event
            EventHandler<CommandModeChangedEventArgs>  localHandler = commandModeChanged;

            // Raised outside modeLock so handlers can read DisconnectBookmark without blocking.
            if (localHandler != null)
            {
                localHandler( this, new CommandModeChangedEventArgs
                                      {
                                          OldMode = oldMode,
                                          NewMode = newMode
                                      }
                            );
            }
        }

        public void CheckProjectItemDataVersion(string projectItemName, byte[] dataBytes)
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "CheckProjectItemDataVersion called for {0}.", projectItemName);

            // Lock to ensure operations are consistent
            lock (itemLock)
            {
                // Get Project Item
                IProjectItem item = GetProjectItem(projectItemName);

                // Check version
                if (item != null)
                {
                    // An unknown item passes the check without an error; only a known item that
                    // rejects the data throws.
                    if (!item.CheckValidDataVersion(dataBytes))
                    {
                        throw new InvalidDataException("Bad data version for " + projectItemName);
                    }
                }
            }
        }

        /// <summary>
        /// Requests a Project Item to clear its 'unsaved data' status flag
        /// </summary>
        /// <param name="projectItemName">The name of the Project Item to clear</param>
        void IProjectClient.ClearUnsavedStatusFlag(string projectItemName)
        {
            lock (this.itemLock)
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, "ClearUnsavedStatusFlag called for {0}.", projectItemName);

                // Get Project Item
                IProjectItem item = GetProjectItem(projectItemName);

                // Clear the flag
                if (item != null)
                {
                    item.ClearUnsavedDataFlag();
                }
            }
        }

        /// <summary>
        /// Retrieves the 'unsaved data' status for a Project Item
        /// </summary>
        /// <param name="projectItemName">The name of the Project Item to retrieve the status of</param>
        /// <returns>The 'unsaved data' status for the Project Item</returns>
        bool IProjectClient.GetUnsavedStatus(string projectItemName)
        {
            lock (this.itemLock)
            {
                bool unsavedData = false;

                trace.TraceEvent(TraceEventType.Verbose, 0, "GetUnsavedStatus called for {0}.", projectItemName);

                // Get Project Item
                IProjectItem item = GetProjectItem(projectItemName);

                if (item != null)
                {
                    unsavedData = item.UnsavedData();
                }

                return unsavedData;
            }
        }

        IEnumerable<ProjectItemStatusData> IProjectClient.GetAllProjectItemsStatus(bool clearUnsavedDataFlags)
        {
            lock (this.itemLock)
            {
                // Read before the optional clear, so the returned status reflects the flags as
                // they were before clearing.
                var unsavedDataNames = itemResolver.ChangeMethod();

                if (clearUnsavedDataFlags)
                {
                    ClearUnsavedDataFlags();
                }

                return unsavedDataNames;
            }
        }

        /// <summary>
        /// Replaces the names that NotifyProjectItemsLoaded passes on; this takes effect only if it
        /// is called before ExtractToolbar.
        /// </summary>
        public void OrderTreeNode(IEnumerable<string> formData)
        {
            lock( this.itemLock )
            {
                projectItemNames = formData;
            }
        }

        private void ClearUnsavedDataFlags()
        {
            // The Monitor lock is re-entrant, so callers that already hold itemLock can call this.
            lock (this.itemLock)
            {
                itemResolver.DisableNode();
            }
        }

        private IProjectItem GetProjectItem(string projectItemName)
        {
            // Returns null for unknown names; each caller chooses whether to skip the item or
            // throw.
            IProjectItem projectItem = itemResolver.CloseConfig(projectItemName);

            if (projectItem == null)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "GetProjectItem: Cannot find Project Item " +
                                                      projectItemName);
            }

            return projectItem;
        }

        /// <summary>
        /// Notifies all registered project item that all project items have been loaded
        /// </summary>
        private void NotifyProjectItemsLoaded()
        {
            lock (itemLock)
            {
                itemResolver.CleanTextFile(projectItemNames);
            }
        }

        // WARNING - do not use lock (this), because this is exposed to Project Item objects
        // Use itemLock instead

        private EventHandler<CommandModeChangedEventArgs> commandModeChanged;
        private EventHandler stateChanged;

        private List<IProjectItem> projectItems = new List<IProjectItem>();
        private readonly CommandResolver itemResolver = new CommandResolver();
        private IEnumerable<string> projectItemNames = new List<string>();

        #region Properties
        public override string ToString()
        {
            return Details.ToString();
        }

        private readonly object itemLock = new object();
        private readonly object modeLock = new object();
        private CommandMode commandMode;
        private ClientState clientState;


        // State of Client - see whether Project Items are Loadable
        private ClientState CurrentClientState
        {
            get { return clientState; }
            set { clientState = value; }
        }
        #endregion
    }
}
