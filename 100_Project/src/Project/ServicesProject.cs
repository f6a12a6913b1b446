/*
 * Tracks which client holds which slot tag, reports progress for queued server commands, watches a
 * console-configuration indicator, and sends work requests to local or network proxy clients.
 * TagAssignments keeps a sorted map from a built tag string to its assignment, guards every access
 * with a lock on that map, and raises TagAdded or TagRemoved with a copy of the data after each
 * change. CommandProgressHandlers keeps one feedback entry per command ID and drops it once the
 * command reaches a terminal state. LocalProxyClient queues work onto its callback, while
 * NetworkProxyClient calls the WCF callback channel of its stored OperationContext directly.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.NetworkDatabaseLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using PRIRORA.UtilsLib.Ranges;

namespace Project
{
    class TagAssignments
    {
        /// <summary>
        /// Raised after a tag is stored, while the lock on tags is still held, so handlers run
        /// inside that lock; the event data carries a copy of the assignment, not the stored
        /// instance.
        /// </summary>
        public EventHandler<EditorConverterMethodTree> TagAdded;
        public EventHandler<EditorConverterMethodTree> TagRemoved;
        /// <summary>
        /// Machine address treated as this server's own; RemakeLocalMachineIpAddressTags matches
        /// entries against it and then replaces it.
        /// </summary>
        string currentServerIpAddress;
        static readonly SeverityTraceSource traceSource = new SeverityTraceSource("TagAssignments", SourceLevels.Warning);

    public TagAssignments(string serverIpAddress)
        {
            CurrentServerIpAddress = serverIpAddress;
        }
        /// <summary>
        /// Keyed by CreateTagString output and kept in key order, so the FirstOrDefault lookups
        /// return the first match in that order; the dictionary also serves as the lock object for
        /// every method here.
        /// </summary>
        readonly SortedDictionary<string, TagAssignmentData> tags = new SortedDictionary<string, TagAssignmentData>();

    public string CurrentServerIpAddress
        {
            get { return currentServerIpAddress; }
            private set { currentServerIpAddress = value; }
        }

    /// <summary>
    /// Returns true only when the assignment was stored; a rejected or out-of-range slot is traced
    /// and returns false.
    /// </summary>
    public bool AddTag(TagAssignmentData tagData,
            bool isRemote)
        {
            // Valid slots run from 1 to the maximum for the client kind, so slot 0 is always
            // rejected.
            int maxSlotIndex = isRemote ? Server.MaxRemoteClientIndex : Server.MaxLocalClientIndex;
            if (tagData.SlotIndex > maxSlotIndex || tagData.SlotIndex <= 0)
            {
                Trace(TraceEventType.Error, "AddTag: The slot index {0} is invalid", tagData.SlotIndex);
                return false;
            }

            // The key holds the group prefix, the AppType and the slot but not the machine address
            // or process ID, so two clients asking for the same slot in the same group collide
            // here.
            string key = CreateTagString(tagData);
            lock (tags)
            {
                if (tags.ContainsKey(key))
                {
                    TagAssignmentData assignmentData = tags[key];
                    // Replacement is allowed only for the same machine under a new process ID,
                    // which lets a restarted client reclaim its slot; any other holder, including
                    // the same process adding twice, causes a rejection.
                    if (assignmentData.MachineIpAddr == tagData.MachineIpAddr &&
                        assignmentData.AppProcessId != tagData.AppProcessId)
                    {
                        Trace(TraceEventType.Warning, string.Format("AddTag: Replacing tag data {0} " +
                                                                    "for client at {1} whose Process ID has changed from {2} to {3}",
                            tagData, tagData.MachineIpAddr, assignmentData.AppProcessId,
                            tagData.AppProcessId));
                    }
                    else
                    {
                        Trace(TraceEventType.Error, string.Format("AddTag: {0} client Tag {1} " +
                                                                  "is already assigned to {2}:{3}",
                            isRemote ? "remote" : "local",
                            key, assignmentData.MachineIpAddr, assignmentData.AppProcessId));
                        return false;
                    }
                }

                // Overwrites any earlier entry for the key, and TagAdded fires for both a new
                // entry and a replacement.
                tags[key] = tagData;
                RaiseTagEvent(TagAdded, key, tagData);
                return true;
            }
        }

    public bool RemoveTag(TagAssignmentData tagData)
        {
            string key = CreateTagString(tagData);
            lock (tags)
            {
                if (tags.ContainsKey(key))
                {
                    TagAssignmentData assignmentData = tags[key];
                    // Removal needs both the process ID and the machine address to match the
                    // stored entry, so a stale process cannot release a slot its successor now
                    // holds.
                    if (assignmentData.AppProcessId == tagData.AppProcessId &&
                        assignmentData.MachineIpAddr == tagData.MachineIpAddr)
                    {
                        return RemoveTagByKey(key);
                    }
                    Trace(TraceEventType.Error, string.Format("RemoveTag: failed to remove client Tag {0}: " +
                                                              "found tag data {1}:{2} ", key, assignmentData.MachineIpAddr,
                                                              assignmentData.AppProcessId) +
                                                string.Format("does not match incoming data {0}:{1}", 
                                                tagData.MachineIpAddr, tagData.AppProcessId));
                }
                return false;
            }
        }

    /// <summary>
    /// Removes every tag whose machine address equals the given one, raising TagRemoved for each,
    /// and returns true if at least one was removed; a null or whitespace address returns false at
    /// once.
    /// </summary>
    public bool RemoveTagsForMachine(string machineIpAddress)
        {
            if (string.IsNullOrWhiteSpace(machineIpAddress))
            {
                return false;
            }
            lock (tags)
            {
                // ToArray takes a snapshot first, because removing from a SortedDictionary while
                // enumerating it throws.
                var matches = tags.Where(_ => _.Value.MachineIpAddr.Equals(machineIpAddress)).ToArray();
                foreach (var match in matches)
                {
                    RemoveTagByKey(match.Key);
                }
                return matches.Length > 0;
            }
        }

    /// <summary>
    /// The default KeyValuePair has a null Key when nothing matches, so the ?? turns "no tag" into
    /// an empty string.
    /// </summary>
    public string GetTag(ProxyClientDetails clientDetails)
        {
            lock (tags)
            {
                return tags.FirstOrDefault(_ => _.Value.AppType == clientDetails.Type &&
                                                _.Value.MachineIpAddr == clientDetails.IpAddress).Key ?? string.Empty;
            }
        }

    /// <summary>
    /// Null when the client has no assignment, because FindTagData then returns null.
    /// </summary>
    public uint? GetSlotIndex(ProxyClientDetails clientDetails)
        {
            return FindTagData(clientDetails)?.SlotIndex;
        }

    public bool ContainsTag(string tag)
        {
            lock (tags)
            {
                return tags.ContainsKey(tag);
            }
        }

    /// <summary>
    /// Only the stored address values change. Keys need no rebuilding because they don't contain
    /// the address, and no TagAdded or TagRemoved events are raised.
    /// </summary>
    public void RemakeLocalMachineIpAddressTags(string newIpAddress)
        {
            lock (tags)
            {
                foreach (var item in tags)
                {
                    if (item.Value.MachineIpAddr == CurrentServerIpAddress)
                    {
                        // Changing a property of a value does not modify the dictionary itself, so
                        // the foreach over tags stays valid.
                        item.Value.MachineIpAddr = newIpAddress;
                        Trace(TraceEventType.Warning, "RemakeLocalMachineIpAddressTags: Slot'{0}' -> Client:{1} {2} {3} {4}",
                            item.Key, item.Value.MachineIpAddr, item.Value.AppType,
                            item.Value.SlotIndex, item.Value.NetworkGroupName);
                    }
                }
                CurrentServerIpAddress = newIpAddress;
            }
        }

    /// <summary>
    /// For example, an entry in the local group with slot 3 gives "Local" followed by the AppType
    /// text and then "3"; any other group gives the "Remote" prefix instead.
    /// </summary>
    string CreateTagString(TagAssignmentData tagData)
        {
            string result = string.Format("{0}{1}{2}", GetGroupPrefix(tagData.NetworkGroupName), 
                                          tagData.AppType, tagData.SlotIndex);
            Trace(TraceEventType.Information, "CreateTagString: made {0}", result);
            return result;
        }

    /// <summary>
    /// Lists the keys of other assignments in the client's network group that share its slot index,
    /// excluding the client's own entry; it returns an empty list when the client has none.
    /// </summary>
    public List<string> GetOtherTagsForSlot(ProxyClientDetails clientDetails)
        {
            lock (tags)
            {
                // Despite its name, this holds the client's whole assignment, whose SlotIndex is
                // compared below.
                var slotIndex = FindTagData(clientDetails);
                if (slotIndex != null)
                {
                    return tags.Where(_ => !_.Value.Equals(slotIndex) && 
                                           _.Value.NetworkGroupName.Equals(clientDetails.NetworkGroup) &&
                                           _.Value.SlotIndex.Equals(slotIndex.SlotIndex))
                               .Select(_ => _.Key).ToList();
                }
                return new List<string>();
            }
        }

    /// <summary>
    /// Matches on AppType and machine address only and returns null when nothing matches, since the
    /// default pair's Value is null; it re-enters the lock, which a Monitor allows on the same
    /// thread.
    /// </summary>
    TagAssignmentData FindTagData(ProxyClientDetails clientDetails)
        {
            lock (tags)
            {
                var match = tags.FirstOrDefault(_ => _.Value.AppType == clientDetails.Type &&
                                                     _.Value.MachineIpAddr == clientDetails.IpAddress);
                return match.Value;
            }
        }

    /// <summary>
    /// Shared by RemoveTag and RemoveTagsForMachine, which already hold the lock; the nested lock
    /// is reentrant, so TagRemoved fires while that lock is held.
    /// </summary>
    bool RemoveTagByKey(string key)
        {
            lock (tags)
            {
                if (tags.ContainsKey(key))
                {
                    TagAssignmentData item = tags[key];
                    tags.Remove(key);
                    RaiseTagEvent(TagRemoved, key, item);
                    return true;
                }
                return false;
            }
        }

    void RaiseTagEvent(EventHandler<EditorConverterMethodTree> handler,
            string tag,
            TagAssignmentData tagData)
        {
            // The copy carries process ID -1, so subscribers receive the slot, group, type and
            // address but not the owning process.
            handler?.Invoke(this, new EditorConverterMethodTree
            {
                Tag = tag,
                Data = new TagAssignmentData(tagData.AppType, 
                                             tagData.MachineIpAddr, 
                                             tagData.NetworkGroupName, 
                                             tagData.SlotIndex,
                    -1)
            });
        }

    public void DumpTags()
        {
            lock (tags)
            {
                foreach (var item in tags)
                {
                    Console.WriteLine("Slot:{0} -> Client:{1} {2} {3} {4} {5}", item.Key,
                        item.Value.MachineIpAddr, item.Value.AppType, item.Value.SlotIndex,
                        item.Value.NetworkGroupName, item.Value.AppProcessId);
                }
            }
        }

    /// <summary>
    /// Compares against the current network group on every call, so one entry can get a different
    /// key if that group changes between AddTag and RemoveTag; networkGroupName must be non-null.
    /// </summary>
    static string GetGroupPrefix(string networkGroupName)
        {
            return networkGroupName.Equals(NetworkGroupManager.Instance.GetNetworkGroup())
                ? "Local" : "Remote";
        }

        static void Trace(TraceEventType eventType, string message, params object[] parameters)
        {
            traceSource.TraceEvent(eventType, 0, message, parameters);
        }
    }

    /// <summary>
    /// Maps a command ID to its progress feedback until the command finishes; it has no locking of
    /// its own.
    /// </summary>
    class CommandProgressHandlers
    {
        readonly SeverityTraceSource traceSource;
        readonly Dictionary<int, ProgressFeedbackData> handlers = new Dictionary<int, ProgressFeedbackData>();

        public CommandProgressHandlers(SeverityTraceSource traceSource)
        {
            this.traceSource = traceSource;
        }

        public void RegisterHandler(int commandId, ProgressFeedbackData feedbackData)
        {
            // Only the first registration for an ID is kept, and later ones are traced and
            // ignored.
            if (!handlers.ContainsKey(commandId))
            {
                handlers[commandId] = feedbackData;
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "RegisterHandler: Cannot register more than one handler for command ID " + commandId);
            }
        }

        public void UpdateProgress(int commandId, ServerCommandData commandData)
        {
            // Both finishing and being removed from the queue count as terminal and end tracking
            // for the command.
            bool isQueued = commandData.State == CommandState.CommandFinished ||
                            commandData.State == CommandState.RemovedFromQueue;
            // Terminal states always report 100, so a finished command at 40 percent still reports
            // 100. Other states pass through RangeLimit(0, 99), which keeps 100 for terminal
            // states.
            int completionPercent = isQueued
                ? 100
                : commandData.CompletionPercent.RangeLimit(0, 99);
            try
            {
                // Updates for an ID with no registered handler are ignored.
                if (handlers.ContainsKey(commandId))
                {
                    var feedback = handlers[commandId];
                    try
                    {
                        feedback.Handler?.Invoke(this, new IntValueEventArgs(completionPercent));
                    }
                    finally
                    {
                        // Runs even when the handler throws, so a waiter on CompletionResetEvent
                        // is still released and the entry still removed; the exception then
                        // reaches the outer catch and is traced, not rethrown.
                        if (isQueued)
                        {
                            feedback.CompletionResetEvent.Set();
                            handlers.Remove(commandId);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "Exception when calling event handler for command ID {0}: {1}",
                    commandId, ex);
            }
        }
    }

    /// <summary>
    /// Sets a flag that other threads can read while a configuration-in-progress indicator shows
    /// yellow, and formats the solution when it does.
    /// </summary>
    class ConsoleConfigMonitor
    {
        AutoEventAssignerControl configInProgressControl;
        readonly Server server;
        bool configInProgress;
        readonly object syncRoot = new object();

    public ConsoleConfigMonitor(Server server)
        {
            this.server = server;
        }

    public bool IsConfigInProgress
        {
            get { lock (syncRoot) { return configInProgress; } }
            private set { lock (syncRoot) { configInProgress = value; } }
        }

    /// <summary>
    /// Must run before any change can be seen, because it creates the control, subscribes to its
    /// DisplayChanged event and assigns it to the "Console Config In Progress" function; calling it
    /// again creates and subscribes a second control.
    /// </summary>
    public void Initialize()
        {
            configInProgressControl = new AutoEventAssignerControl("Automatic",
                AssignerRegularity.Host);
            configInProgressControl.DisplayChanged += OnConfigDisplayChanged;
            Assigner.TheAssigner.AssignById(configInProgressControl,
                new FunctionId("Console Config In Progress", AssignerRegularity.User),
                AssignerFunctionLocation.Middle);
        }

        void OnConfigDisplayChanged(object sender, ValueEventArgs e)
        {
            // Only LED events are handled, and any other ValueEventArgs is ignored.
            if (e is LedValueEventArgs args)
            {
                // Yellow sets the flag to true and any other LED status clears it, so the flag
                // follows the latest LED event.
                IsConfigInProgress = args.LedStatus.Equals(LedStatus.Yellow);
                if (args.LedStatus.Equals(LedStatus.Yellow))
                {
                    server.FormatSolution();
                }
            }

        }
    }

    /// <summary>
    /// Delivers work requests in-process through a callback, using its own request queue thread at
    /// the given priority.
    /// </summary>
    class LocalProxyClient : ProxyClient
    {
        readonly IProjectServiceCallback callback;

    public LocalProxyClient(ProxyClientDetails details, Guid uniqueId,
            IProjectServiceCallback callback, ThreadPriority priority)
            : base(details, uniqueId)
        {
            this.callback = callback;
            TxRx = new RequestTxRx("Local ProxyClient requests", priority);
        }

        /// <summary>
        /// Used only by Clone, so the clone shares this client's callback and its RequestTxRx
        /// instead of starting a new queue.
        /// </summary>
        LocalProxyClient(ProxyClientDetails details, Guid uniqueId,
            IProjectServiceCallback callback, RequestTxRx txRx)
            : base(details, uniqueId)
        {
            this.callback = callback;
            TxRx = txRx;
        }

    public override bool CommsReady
        {
            get
            {
                // Only the presence of a callback is checked, so a null callback is the only case
                // that reports not ready.
                return callback != null;
            }
        }


        protected override void ExecuteWorkRequest(ClientWorkRequest request)
        {
            // Enqueued rather than called directly, so the callback runs on the TxRx send queue in
            // order and the caller does not wait for it.
            TxRx.SendRequestQueue.EnqueueTask(() => ExecuteOnCallback(request));
        }

        /// <summary>
        /// Unlike ExecuteWorkRequest, this calls the callback synchronously on the caller's thread.
        /// </summary>
        protected override ProcessingStatus GetClientProcessingStatus(ClientWorkRequest request)
        {
            return callback.GetProcessingStatus();
        }


    /// <summary>
    /// The details are copied into a new ProxyClientDetails, while the ID, callback and queue are
    /// shared with the original.
    /// </summary>
    public override ProxyClient Clone()
        {
            return new LocalProxyClient(
            new ProxyClientDetails(Details),
            UniqueId, callback, TxRx);
        }

        void ExecuteOnCallback(ClientWorkRequest request)
        {
            callback.ExecuteWorkRequest(request);
        }

    }

    /// <summary>
    /// Reaches a remote client through the WCF callback channel of the OperationContext stored in
    /// CurrentContext.
    /// </summary>
    class NetworkProxyClient : ProxyClient
    {
        OperationContext currentContext;

    public NetworkProxyClient(ProxyClientDetails details,
            Guid uniqueId) : base(details, uniqueId)
        {
            TxRx = new RequestTxRx(
                "NetworkProxyClient " + uniqueId + " requests", 
                ThreadPriority.BelowNormal);
        }

        NetworkProxyClient(ProxyClientDetails details, Guid uniqueId, 
            RequestTxRx txRx) : base(details, uniqueId)
        {
            TxRx = txRx;
        }

    public OperationContext CurrentContext
        {
            get { return currentContext; }
            set { currentContext = value; }
        }

    public IContextChannel Channel
        {
            // Null when no context has been stored, and CommsReady then reports false.
            get { return CurrentContext == null ? null : CurrentContext.Channel; }
        }

    public bool IsChannelOpen
        {
            get
            {
                return Channel != null && Channel.State == CommunicationState.Opened;
            }
        }

    public override bool CommsReady
        {
            get
            {
                return IsChannelOpen;
            }
        }


        /// <summary>
        /// Calls the callback channel directly on the caller's thread instead of using the TxRx
        /// queue, and traces any failure before rethrowing it.
        /// </summary>
        protected override void ExecuteWorkRequest(ClientWorkRequest request)
        {
            try
            {
                CurrentContext.GetCallbackChannel<IProjectServiceCallback>()
                    .ExecuteWorkRequest(request);
            }
            catch (Exception ex)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "ExecuteViaQueue: threw: {0}", ex);
                throw;
            }
        }

        protected override ProcessingStatus GetClientProcessingStatus(ClientWorkRequest request)
        {
            try
            {
                // Sets the timeout for this one status call. If no context has been stored,
                // Channel is null and the NullReferenceException is traced and rethrown.
                Channel.OperationTimeout = TimeSpan.FromSeconds(request.StatusTimeoutSeconds);
                Trace.TraceEvent(TraceEventType.Information, 0,
                    "GetClientProcessingStatus: calling remote client with timeout of {0} seconds for {1}",
                    request.StatusTimeoutSeconds, request.Description);
                return CurrentContext.GetCallbackChannel<IProjectServiceCallback>().
                    GetProcessingStatus();
            }
            catch (Exception ex)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "GetClientProcessingStatus: threw: {0}", ex);
                throw;
            }
            finally
            {
                if (Channel != null)
                {
                    // Restores a 60-second timeout after every status call, so a request with
                    // StatusTimeoutSeconds of 5 gets a 5-second limit for this call only.
                    Channel.OperationTimeout = TimeSpan.FromSeconds(60);
                }
            }
        }


    public override ProxyClient Clone()
        {
            // The clone shares the original's queue and OperationContext, so both talk over the
            // same channel.
            return new NetworkProxyClient(new ProxyClientDetails(Details), UniqueId, TxRx)
            {
                CurrentContext = CurrentContext
            };
        }
    }

    // This object encapsulates which item to perform the operations on
    // and what request the operation should be.
    class ProjectItemRequest
    {
        IProjectItem requestedItem;
        RequestType itemRequestType;

    public IProjectItem RequestedItem
        {
            get { return requestedItem; }
            set { requestedItem = value; }
        }

    public RequestType ItemRequestType
        {
            get { return itemRequestType; }
            set { itemRequestType = value; }
        }

    /// <summary>
    /// Formats as the item's Name() followed by ":" and the request type, and needs RequestedItem
    /// to be set.
    /// </summary>
    public override string ToString()
        {
            return RequestedItem.Name() + ":" + ItemRequestType;
        }
    }
}
