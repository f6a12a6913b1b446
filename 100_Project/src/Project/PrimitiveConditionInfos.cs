/*
 * Tracks progress callbacks for each command, sends client work either to an in-process callback
 * or over a WCF callback channel, and holds project items with their pending child add and remove
 * requests. ProgressFeedbackHandler maps a command ID to one ProgressFeedbackData and forwards a
 * limited percentage. When a command finishes or leaves the queue, it signals that command's reset
 * event and drops the entry. LocalProxyClient and NetworkProxyClient override the same ProxyClient
 * hooks, and their clones share the original's RequestTxRx. IndexingItemData extends ItemData:
 * CreateRequest queues changes, ApplyRequests commits them to a sorted child list, and
 * GetItemStatus lays pending requests over the committed state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Ranges;

namespace Project
{
    internal class ProgressFeedbackHandler
    {
        readonly SeverityTraceSource trace;

        /// <summary>
        /// An entry lives from RegisterHandler until UpdateProgress sees a finished or removed
        /// state for that command ID.
        /// </summary>
        readonly Dictionary<int, ProgressFeedbackData> handlers = new Dictionary<int, ProgressFeedbackData>();

        public ProgressFeedbackHandler(SeverityTraceSource trace)
        {

            this.trace = trace;

        }

        /// <summary>
        /// A second registration for an ID that is already present is refused and only traced, so
        /// the first handler stays until that command finishes.
        /// </summary>
        public void RegisterHandler(int commandId, ProgressFeedbackData handler)
        {
            if (!this.handlers.ContainsKey(commandId))
            {
                this.handlers[commandId] = handler;
            }
            else
            {
                this.trace.TraceEvent(TraceEventType.Error, 0, "RegisterHandler: Cannot register more than one handler for command ID " + commandId);
            }
        }

        public void UpdateProgress(int commandId, ServerCommandData commandData)
        {

            // A command removed from the queue is treated like a completed one, so its waiters are
            // released and its entry is dropped as well.
            bool finished = commandData.State == CommandState.CommandFinished || commandData.State == CommandState.RemovedFromQueue;

            // A running command is limited to the 0 to 99 range, so 100 is sent only when the
            // command is finished; a running command reporting 100 is sent as 99.
            int percent = finished ? 100 : commandData.CompletionPercent.RangeLimit(0, 99);

            try
            {

                if (this.handlers.ContainsKey(commandId))
                {
                    ProgressFeedbackData feedback = this.handlers[commandId];

                    // The finally makes a finished command set its completion event and leave the
                    // dictionary even when the handler throws; that exception then reaches the
                    // outer catch and is traced, not rethrown.
                    try
                    {
                        // With a null Handler, the entry only serves as a completion signal for
                        // whoever waits on the reset event.
                        if (feedback.Handler != null)
                        {
                            feedback.Handler(this, new IntValueEventArgs(percent));
                        }
                    }
                    finally
                    {
                        if (finished)
                        {
                            feedback.CompletionResetEvent.Set();
                            this.handlers.Remove(commandId);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.trace.TraceEvent(TraceEventType.Error, 0, "Exception when calling event handler for command ID {0}: {1}", commandId, ex);
            }

        }
    }

    /// <summary>
    /// Runs work in-process by calling the IProjectServiceCallback directly, but on the RequestTxRx
    /// send queue instead of the caller's thread.
    /// </summary>
    internal class LocalProxyClient: ProxyClient
    {

        readonly IProjectServiceCallback callback;

        public LocalProxyClient(ProxyClientDetails details, Guid uniqueId, IProjectServiceCallback callback, ThreadPriority priority)
            : base(details, uniqueId)
        {

            this.callback = callback; 

            // Each public construction creates its own request queue at the given thread priority;
            // clones reuse it through the private constructor.
            TxRx = new RequestTxRx("Local ProxyClient requests", priority);

        }

        private LocalProxyClient(ProxyClientDetails details, Guid uniqueId, IProjectServiceCallback callback, RequestTxRx txRx)
            : base(details, uniqueId)
        {
            

            this.callback = callback;

            TxRx = txRx;

        }

        /// <summary>
        /// Ready whenever a callback was supplied, since there is no connection whose state could
        /// change.
        /// </summary>
        public override bool CommsReady => this.callback != null;


        protected override void ExecuteWorkRequest(ClientWorkRequest request)
        {

            // The request is queued rather than run inline, so this override returns before the
            // callback does the work.
            TxRx.SendRequestQueue.EnqueueTask(() => ExecuteLocally(request));

        }

        protected override ProcessingStatus GetClientProcessingStatus(ClientWorkRequest request)
        {

            // Status is read straight from the callback on the caller's thread, without going
            // through the queue.
            return this.callback.GetProcessingStatus();

        }

        public override ProxyClient Clone()
        {

            // The clone gets a copied ProxyClientDetails but shares the callback and the same
            // RequestTxRx, so work from the original and the clone goes through one queue.
            return new LocalProxyClient(new ProxyClientDetails(Details), UniqueId, callback, TxRx);

        }


        // This is the local case code - it just executes the work directly
        private void ExecuteLocally(ClientWorkRequest request)
        {
            this.callback.ExecuteWorkRequest(request);
        }

    }

    /// <summary>
    /// Reaches a remote client through the callback channel of the OperationContext it is given, so
    /// CurrentContext has to be set before work or status requests are made.
    /// </summary>
    internal class NetworkProxyClient : ProxyClient
    {

        OperationContext currentContext;

        public NetworkProxyClient(ProxyClientDetails details, Guid uniqueId)
            : base(details, uniqueId)
        {
            // The queue name includes the unique ID, and it runs at BelowNormal priority.
            TxRx = new RequestTxRx("NetworkProxyClient " + uniqueId + " requests", ThreadPriority.BelowNormal);
        }

        private NetworkProxyClient(ProxyClientDetails details, Guid uniqueId, RequestTxRx txRx)
            : base(details, uniqueId)
        {
            TxRx = txRx;
        }


        public OperationContext CurrentContext
        {
            get
            {
                return this.currentContext;
            }

            set
            {
                this.currentContext = value;
            }
        }

        public IContextChannel Channel => CurrentContext?.Channel;

        /// <summary>
        /// Comms count as ready only while the context's channel exists and is Opened; a null
        /// context gives a null Channel and so false.
        /// </summary>
        public bool IsChannelOpen => this.Channel != null && this.Channel.State == CommunicationState.Opened;

        public override bool CommsReady => IsChannelOpen;


        
        protected override void ExecuteWorkRequest(ClientWorkRequest request)
        {
            try
            {
                // Unlike the local client, this calls the remote callback directly instead of
                // through TxRx; failures are traced as warnings and rethrown to the caller.
                CurrentContext.GetCallbackChannel<IProjectServiceCallback>().ExecuteWorkRequest(request);
            }
            catch (Exception e)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "ExecuteViaQueue: threw: {0}", e);
                throw;
            }
        }

        protected override ProcessingStatus GetClientProcessingStatus(ClientWorkRequest request)
        {
            try
            {
                // The status call waits for the request's own timeout, and the finally sets the
                // channel back to 60 seconds so later calls don't inherit it; with
                // StatusTimeoutSeconds 5, this call waits up to 5 seconds and the channel then
                // returns to 60.
                Channel.OperationTimeout = TimeSpan.FromSeconds(request.StatusTimeoutSeconds);
                Trace.TraceEvent(TraceEventType.Information, 0, "GetClientProcessingStatus: calling remote client with timeout of {0} seconds for {1}", request.StatusTimeoutSeconds, request.Description);
                return CurrentContext.GetCallbackChannel<IProjectServiceCallback>().GetProcessingStatus();
            }
            catch (Exception e)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "GetClientProcessingStatus: threw: {0}", e);
                throw;
            }
            finally
            {
                // Channel is checked again here because a missing context makes it null, and the
                // exception that led into the finally should not be replaced.
                if (Channel != null)
                {
                    Channel.OperationTimeout = TimeSpan.FromSeconds(60);
                }
            }
        }

        public override ProxyClient Clone()
        {
            // The clone copies the details but shares TxRx and the OperationContext, so both
            // objects talk over the same channel.
            return new NetworkProxyClient(new ProxyClientDetails(Details), UniqueId, TxRx) { CurrentContext = CurrentContext };
        }

    }


    internal class ItemRequest
    {
        IProjectItem requestedItem;
        RequestType itemRequestType;

        public ItemRequest() {}

        public IProjectItem RequestedItem
        {
            get
            {
                return this.requestedItem;
            }
            set
            {
                this.requestedItem = value;
            }
        }
        public RequestType ItemRequestType
        {
            get
            {
                return this.itemRequestType;
            }
            set
            {
                this.itemRequestType = value;
            }
        }
        public override string ToString()
        {
            // Needs RequestedItem to be set; gives the item name, a colon and the request type,
            // for example "data1:Add".
            return RequestedItem.Name() + ":" + ItemRequestType;
        }
    }

    /// <summary>
    /// A directory-like item whose child list changes only when requests queued by CreateRequest
    /// are committed by ApplyRequests.
    /// </summary>
    internal class IndexingItemData : ItemData
    {

        List<IProjectItem> childItems;
        /// <summary>
        /// Holds at most one request per child name, because CreateRequest either rejects or
        /// replaces a request that uses a name already present.
        /// </summary>
        readonly List<ItemRequest> pendingRequests;

        List<IMementoSerializer> childSerializers;
        MementoSerializationScheme childDefaultSerializationScheme;

        public IndexingItemData(IProjectItem item)
            : base(item)
        {

            childItems = new List<IProjectItem>();
            pendingRequests = new List<ItemRequest>();
            ChildSerializers = new List<IMementoSerializer>();
        }

        static readonly SeverityTraceSource trace = new SeverityTraceSource("IndexingItemData");

        public List<IMementoSerializer> ChildSerializers { get { return childSerializers; } set { childSerializers = value; } }
        public MementoSerializationScheme ChildDefaultSerializationScheme { get { return childDefaultSerializationScheme; } set { childDefaultSerializationScheme = value; } }

        /// <summary>
        /// Looks first at the item itself, then at committed children, then at pending requests, so
        /// an item queued for adding is found before ApplyRequests runs.
        /// </summary>
        public override IProjectItem FindItem(string name)
        {

            // Return directory or any files directly in this directory (dont check the subdirectory files)
            if (name == Item.Name())
            {
                return Item;
            }

            IProjectItem childItem = this.childItems.FirstOrDefault(file => file.Name() == name);
            if (childItem != null)
            {
                return childItem;
            }

            ItemRequest request = pendingRequests.FirstOrDefault(g => g.RequestedItem.Name() == name);

            return request?.RequestedItem;

        }

        public void CreateRequest(ItemRequest request)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "CreateRequest called with {0}", (object) request);

            // A child must share the parent's major data version; this case throws, while the
            // other rejections below are only traced.
            if (request.RequestedItem.DataMajorVersion() != Item.DataMajorVersion())
            {
                throw new InvalidOperationException("Indexed child item cannot have different Major data version to parent.");
            }

            ItemRequest existingRequest = pendingRequests.Find(f => f.RequestedItem.Name() == request.RequestedItem.Name());

            IProjectItem existingItem = childItems.FirstOrDefault(d => d.Name() == request.RequestedItem.Name());

            // With no pending request for the name, a Remove is queued only for an existing child
            // and an Add only for a new name; any other case is traced and dropped.
            if (existingRequest == null)
            {
                if (request.ItemRequestType == RequestType.Remove)
                {
                    if (existingItem != null)
                    {
                        pendingRequests.Add(request);
                    }
                    else
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "Cannot request to remove item {0} that does not exist.", request.RequestedItem.Name());
                    }
                }

                if (request.ItemRequestType == RequestType.Add)
                {
                    if (existingItem == null)
                    {
                        pendingRequests.Add(request);
                    }
                    else
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "Cannot request to add item {0} that already exists", request.RequestedItem.Name());
                    }
                }

            }
            else
            {
                // A second request of the same type is refused, while the opposite type replaces
                // the pending one. Removing committed child "a" and then adding a new "a" leaves
                // only the Add, which ApplyRequests turns into a replacement.
                if (existingRequest.ItemRequestType == request.ItemRequestType)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "Cannot add duplicate request {0} for {1}", request.ItemRequestType, request.RequestedItem.Name());
                }
                else
                {
                    pendingRequests.Remove(existingRequest);
                    pendingRequests.Add(request);
                }
            }
        }

        /// <summary>
        /// Commits every pending request in order, then empties the queue and re-sorts the children
        /// in natural name order, so "item2" comes before "item10".
        /// </summary>
        public void ApplyRequests()
        {

            // Perform all the updates
            foreach (ItemRequest modification in pendingRequests)
            {
                if (modification.ItemRequestType == RequestType.Remove)
                {
                    modification.RequestedItem.ClearUnsavedDataFlag();
                    // The removal matches by reference, so a Remove whose item is not in the
                    // committed list takes nothing out.
                    childItems.Remove(modification.RequestedItem);
                }
                else
                {
                    // An add that replaced a pending removal of a child replaces that child.
                    childItems.RemoveAll(c => c.Name() == modification.RequestedItem.Name());
                    childItems.Add(modification.RequestedItem);
                }
            }
            pendingRequests.Clear();

            this.childItems = this.childItems.OrderBy(c => c.Name(), NaturalSortComparer.Ascending).ToList();
        }

        /// <summary>
        /// Lists the directory first and then each child as Modified or None from its unsaved flag.
        /// Each pending request then replaces any status with the same name by an Added or Deleted
        /// entry.
        /// </summary>
        public override IEnumerable<ItemStatusData> GetItemStatus()
        {

            List<ItemStatusData> statuses = new List<ItemStatusData>();

            statuses.Add(CreateStatus(Item, ProjectItemType.Directory));

            this.childItems.ToList().ForEach(file => statuses.Add(CreateStatus(file, ProjectItemType.File)));

            foreach (ItemRequest modification in this.pendingRequests)
            {
                ItemStatusData existing = statuses.Find(status => status.ItemName == modification.RequestedItem.Name());

                if (existing != null)
                {
                    statuses.Remove(existing);
                }

                statuses.Add(
                    new ItemStatusData
                    {
                        ClientName = "",
                        ItemName = modification.RequestedItem.Name(),
                        ItemType = ProjectItemType.File,
                        ModStatus = ToModificationStatus(modification.ItemRequestType)
                    }
                );
            }

            return statuses;
        }

        private ModificationStatus ToModificationStatus(RequestType requestType)
        {
            // Every type other than Add maps to Deleted.
            return requestType == RequestType.Add ? ModificationStatus.Added : ModificationStatus.Deleted;
        }
    }

    /// <summary>
    /// Holds one project item and its serialization settings. FindItem and GetItemStatus here only
    /// know the item itself, and IndexingItemData overrides both to cover children.
    /// </summary>
    internal class ItemData
    {
        IProjectItem item;
        List<IMementoSerializer> serializers;
        MementoSerializationScheme defaultSerializationScheme;
        SerializationSchemeDelegate serializationSchemeCallback;
        bool datalessItem;

        public ItemData(IProjectItem item)
        {
            this.Item = item;
            // Serializers starts as an empty list, not null, and DatalessItem starts false.
            Serializers = new List<IMementoSerializer>();
            DatalessItem = false;
        }

        public IProjectItem Item
        {
            get
            {
                return item;
            }

            private set
            {
                this.item = value;
            }
        }

        public virtual IProjectItem FindItem(string name)
        {
            return Item.Name() == name ? Item : null;
        }

        public virtual IEnumerable<ItemStatusData> GetItemStatus()
        {

            List<ItemStatusData> statuses = new List<ItemStatusData>();

            statuses.Add(CreateStatus(Item, ProjectItemType.Item));

            return statuses;

        }

        public List<IMementoSerializer> Serializers
        {
            get
            {
                return this.serializers;
            }
            set
            {
                this.serializers = value;
            }
        }
        public MementoSerializationScheme DefaultSerializationScheme
        {
            get
            {
                return this.defaultSerializationScheme;
            }
            set
            {
                this.defaultSerializationScheme = value;
            }
        }
        public SerializationSchemeDelegate SerializationSchemeCallback
        {
            get
            {
                return serializationSchemeCallback;
            }
            set
            {
                serializationSchemeCallback = value;
            }
        }
        public bool DatalessItem
        {
            get
            {
                return datalessItem;
            }
            set
            {
                datalessItem = value;
            }
        }
        /// <summary>
        /// ClientName is left empty, and the status is Modified when the item reports unsaved data,
        /// otherwise None.
        /// </summary>
        protected ItemStatusData CreateStatus(IProjectItem projectItem, ProjectItemType itemType)
        {
            return
                new ItemStatusData
                {
                    ClientName = "",
                    ItemName = projectItem.Name(),
                    ItemType = itemType,
                    ModStatus = projectItem.UnsavedData() ? ModificationStatus.Modified : ModificationStatus.None
                };
        }
    }
}
