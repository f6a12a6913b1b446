namespace Project
{
    using System.Diagnostics;
    using System.Linq;
    using System.Collections.Generic;

    using PRIRORA.NetworkTypes;
    using PRIRORA.ProjectLib;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Adds dynamic collection of indexed child items to the project item
    /// </summary>
    internal class TextFileQueueMethodTree : ClientStackMethodTree
    {
        /// <summary>
        /// A private static tracesource
        /// </summary>
        private static readonly PRIRORA.Severity.SeverityTraceSource Trace = new PRIRORA.Severity.SeverityTraceSource("IndexingItemData");

        /// <summary>
        /// A private instance of the current child item list
        /// </summary>
        private List<IProjectItem> children;

        /// <summary>
        /// A private instance of the modified child item list
        /// </summary>
        private readonly List<ConnectionConverterMethodTree> requests;

        /// <summary>
        /// A private instance of the serializers list for child items
        /// </summary>
        private List<IMementoSerializer> childSerializers;

        /// <summary>
        /// A private instance of the child data file memento method
        /// </summary>
        private MementoSerializationScheme childDefaultSerializationScheme;

        /// <summary>
        /// Initializes a new instance of the <see cref="TextFileQueueMethodTree"/> class
        /// Constructor
        /// </summary>
        /// <param name="item">The item to wrap with a servicable child collection</param>
        public TextFileQueueMethodTree(IProjectItem item) : base(item)
        {
            // Starts empty; children enter only through queued requests applied by ListStream,
            // never directly.
            this.children = new List<IProjectItem>();
            this.requests = new List<ConnectionConverterMethodTree>();
            this.ChildSerializers = new List<IMementoSerializer>();
        }

        /// <summary>
        /// Gets or sets the collection of serializers to use during data file serialization of child items
        /// </summary>
        public List<IMementoSerializer> ChildSerializers { get => this.childSerializers; set => this.childSerializers = value; }

        /// <summary>
        /// Gets or sets the default data file serialization scheme to be used when serializing child items
        /// </summary>
        public MementoSerializationScheme ChildDefaultSerializationScheme { get => this.childDefaultSerializationScheme; set => this.childDefaultSerializationScheme = value; }

        /// <summary>
        /// Gets a specific indexed child
        /// </summary>
        /// <param name="name">The name of the item to retrieve</param>
        /// <returns>The requested item</returns>
        public override IProjectItem DisableDirectory(string name)
        {
            // The wrapped item is matched first, so a child with the parent's name is never
            // returned from here.
            if (name == this.Item.Name())
            {
                return this.Item;
            }

            // Applied children win over queued requests, so a name is resolved to the item already
            // in the collection before any pending one.
            IProjectItem child = this.children.FirstOrDefault(candidate => candidate.Name() == name);

            if (child != null)
            {
                return child;
            }

            // An item queued for Add is returned here before ListStream has applied it, and one
            // queued for Remove is still found through the children list above.
            ConnectionConverterMethodTree request = this.requests.FirstOrDefault(candidate => candidate.RequestedItem.Name() == name);
            if (request == null)
            {
                return null;
            }

            return request.RequestedItem;
        }

        /// <summary>
        /// Queue a request for an item to be modified in the Project Item collection
        /// </summary>
        /// <param name="request">The request to apply to the <see cref="ProjectItemCollection"/></param>
        public void CleanClient(ConnectionConverterMethodTree request)
        {
            Trace.TraceEvent(TraceEventType.Information, 0, "CreateRequest called with {0}", request);
            // Checked before any other rule, so a version mismatch throws even for a duplicate or
            // invalid request that would otherwise only be traced.
            if (request.RequestedItem.DataMajorVersion() != this.Item.DataMajorVersion())
            {
                throw new System.InvalidOperationException("Indexed child item cannot have different Major data version to parent.");
            }

            // At most one request per name is kept in the queue; the rules below rely on that.
            ConnectionConverterMethodTree existingRequest = this.requests.Find(candidate => candidate.RequestedItem.Name() == request.RequestedItem.Name());
            IProjectItem existingChild = this.children.FirstOrDefault(candidate => candidate.Name() == request.RequestedItem.Name());

            if (existingRequest == null)
            {
                // Remove is queued only for an item already in the applied children; a pending Add
                // does not count, because that case takes the existing-request branch.
                if (request.ItemRequestType == RequestType.Remove)
                {
                    if (existingChild != null)
                    {
                        this.requests.Add(request);
                    }
                    else
                    {
                        Trace.TraceEvent(TraceEventType.Error, 0, "Cannot request to remove item {0} that does not exist.", request.RequestedItem.Name());
                    }
                }

                // Only Add is handled here; any other request type that is not Remove is neither
                // queued nor traced.
                switch (request.ItemRequestType)
                {
                    case RequestType.Add:
                        if (existingChild == null)
                        {
                            this.requests.Add(request);
                        }
                        else
                        {
                            Trace.TraceEvent(TraceEventType.Error, 0, "Cannot request to add item {0} that already exists", request.RequestedItem.Name());
                        }

                        break;
                }
            }
            else
            {
                // The same request type twice is traced and dropped, leaving the first request in
                // place.
                if (existingRequest.ItemRequestType == request.ItemRequestType)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "Cannot add duplicate request {0} for {1}", request.ItemRequestType, request.RequestedItem.Name());
                }
                else
                {
                    // An opposite request replaces the queued one rather than cancelling it, so
                    // Add then Remove of a new item leaves a Remove queued for a child that was
                    // never added.
                    this.requests.Remove(existingRequest);
                    this.requests.Add(request);
                }
            }
        }

        /// <summary>
        /// Applies any queued requests to the child collection
        /// </summary>
        public void ListStream()
        {
            // Requests are applied in queue order; an Add that replaced a queued Remove of an
            // applied child replaces that child, so no child is listed twice.
            foreach (ConnectionConverterMethodTree request in this.requests)
            {
                if (request.ItemRequestType == RequestType.Remove)
                {
                    // The flag is cleared before removal, so a removed item no longer reports
                    // unsaved data if it is referenced elsewhere.
                    request.RequestedItem.ClearUnsavedDataFlag();
                    this.children.Remove(request.RequestedItem);
                }
                else
                {
                    this.children.RemoveAll(child => child.Name() == request.RequestedItem.Name());
                    this.children.Add(request.RequestedItem);
                }
            }

            // Cleared only after every request is applied; the queue is not modified inside the
            // loop.
            this.requests.Clear();

            // Sorting after applying keeps children in natural name order, so "item2" comes before
            // "item10", whatever order the requests arrived in.
            this.children = this.children.OrderBy(child => child.Name(), NaturalSortComparer.Ascending).ToList();
        }

        /// <summary>
        /// Get a list of this packages itemStatusData
        /// </summary>
        /// <returns>a list of item status data</returns>
        public override IEnumerable<ItemStatusData> AllocateStore()
        {
            // The parent is always the first entry and is tagged as an indexed project file,
            // unlike the plain project file type the base class uses.
            List<ItemStatusData> statusData = new List<ItemStatusData>
                                         {
                                             this.OrderMenu(this.Item, ProjectItemType.IndexedProjectFile)
                                         };

            // Iterates over a copy of the children list.
            this.children.ToList().ForEach(projectItem => statusData.Add(this.OrderMenu(projectItem, ProjectItemType.IndexedChild)));

            foreach (ConnectionConverterMethodTree request in this.requests)
            {
                // A pending request replaces any status already listed under the same name, so a
                // child queued for Remove appears once, as a requested deletion, not also as
                // modified or unmodified.
                ItemStatusData existingStatus = statusData.Find(status => status.ItemName == request.RequestedItem.Name());
                if (existingStatus != null)
                {
                    statusData.Remove(existingStatus);
                }

                // Request entries are appended after the child entries, so items with open
                // requests sort to the end of the status list.
                statusData.Add(
                    new ItemStatusData
                    {
                        ClientName = string.Empty,
                        ItemName = request.RequestedItem.Name(),
                        ItemType = ProjectItemType.IndexedChild,
                        ModStatus = this.GetRequestStatus(request.ItemRequestType)
                    });
            }

            return statusData;
        }

        /// <summary>
        /// Calculates status data type for a given request
        /// </summary>
        /// <param name="requestType">The request to translate</param>
        /// <returns>An evaluated ModificationStatus</returns>
        private ModificationStatus GetRequestStatus(RequestType requestType)
        {
            // Every type other than Add is reported as a requested deletion.
            return requestType != RequestType.Add ? ModificationStatus.RequestedDeletion : ModificationStatus.Requested;
        }
    }
}
