/*
 * Holds a parent project item, its committed child items, and a queue of add/remove requests that
 * take effect only when committed. ClosePage checks each request and queues it, keeping at most
 * one pending request per item name. ViewDialog applies the queue in order, empties it and
 * re-sorts the children by name. SearchProject and OrderActivity read both the children and the
 * queue, so queued additions can be found and are reported as pending before they are committed.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Project
{
    class ActivatorSerializerConditionSet : DiskOptionsConditionSet
    {
        private List<IProjectItem> childItems;
        /// <summary>
        /// Holds uncommitted requests in arrival order, with at most one per requested item name
        /// because of the checks in ClosePage.
        /// </summary>
        private readonly List<VectorManagerConditionSet> pendingRequests;
        private List<IMementoSerializer> childSerializers;
        private MementoSerializationScheme childDefaultSerializationScheme;
        public ActivatorSerializerConditionSet(IProjectItem item)
            : base(item)
        {
            childItems = new List<IProjectItem>();
            pendingRequests = new List<VectorManagerConditionSet>();
            ChildSerializers = new List<IMementoSerializer>();
        }
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("IndexingItemData");
        public List<IMementoSerializer> ChildSerializers
        {
            get { return childSerializers; }
            set { childSerializers = value; }
        }
        public MementoSerializationScheme ChildDefaultSerializationScheme
        {
            get { return childDefaultSerializationScheme; }
            set { childDefaultSerializationScheme = value; }
        }
        /// <summary>
        /// Checks the parent's name first, then the committed children, then items carried by
        /// pending requests, so an item queued for addition is found before ViewDialog commits it.
        /// It returns null when nothing matches.
        /// </summary>
        public override IProjectItem SearchProject(string name)
        {
            if (name == Item.Name()) return Item;
            IProjectItem child = childItems.FirstOrDefault(c => c.Name() == name);
            if (child != null) return child;
            VectorManagerConditionSet request = pendingRequests.FirstOrDefault(r => r.RequestedItem.Name() == name);
            return request == null ? null : request.RequestedItem;
        }
        /// <summary>
        /// A Remove needs an existing child and an Add needs the name to be absent. A second
        /// request for a name that is already queued replaces the first only if its type differs.
        /// Rejected requests are traced as errors rather than thrown.
        /// </summary>
        public void ClosePage(VectorManagerConditionSet request)
        {
            trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "CreateRequest called with {0}", request);
            // The check comes before any lookup, so a request with a different major version
            // throws and leaves the queue unchanged.
            if (request.RequestedItem.DataMajorVersion() != Item.DataMajorVersion())
                throw new InvalidOperationException("Indexed child item cannot have different Major data version to parent.");
            VectorManagerConditionSet existingRequest = pendingRequests.Find(r => r.RequestedItem.Name() == request.RequestedItem.Name());
            IProjectItem existingItem = childItems.FirstOrDefault(c => c.Name() == request.RequestedItem.Name());
            if (existingRequest == null)
            {
                if (request.ItemRequestType == RequestType.Remove)
                {
                    if (existingItem != null) pendingRequests.Add(request);
                    else trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Cannot request to remove item {0} that does not exist.", request.RequestedItem.Name());
                }
                if (request.ItemRequestType == RequestType.Add)
                {
                    if (existingItem == null)
                        pendingRequests.Add(request);
                    else
                        trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Cannot request to add item {0} that already exists", request.RequestedItem.Name());
                }
            }
            else
            {
                // For example, if child "b" exists and Remove("b") is queued, a later Add("b")
                // replaces the Remove, so ViewDialog swaps in the new "b" object instead of
                // deleting it. A queued Add followed by a Remove likewise leaves only the Remove
                // pending.
                if (existingRequest.ItemRequestType == request.ItemRequestType)
                    trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Cannot add duplicate request {0} for {1}", request.ItemRequestType, request.RequestedItem.Name());
                else
                {
                    pendingRequests.Remove(existingRequest);
                    pendingRequests.Add(request);
                }
            }
        }
        /// <summary>
        /// Commits the queue in arrival order and then clears it. With an empty queue, the call
        /// only re-sorts the children, using NaturalSortComparer.Ascending on their names.
        /// </summary>
        public void ViewDialog()
        {
            foreach (VectorManagerConditionSet request in pendingRequests)
            {
                if (request.ItemRequestType == RequestType.Remove)
                {
                    request.RequestedItem.ClearUnsavedDataFlag();
                    // This removes by the item's equality, unlike the Add branch, which matches by
                    // name.
                    childItems.Remove(request.RequestedItem);
                }
                else
                {
                    // Dropping any same-named child first keeps child names unique when an Add
                    // replaces an existing item.
                    childItems.RemoveAll(c => c.Name() == request.RequestedItem.Name());
                    childItems.Add(request.RequestedItem);
                }
            }
            pendingRequests.Clear();
            childItems = childItems.OrderBy(c => c.Name(), NaturalSortComparer.Ascending).ToList();
        }
        /// <summary>
        /// Lists the parent as Indexing and each child as IndexedData with its saved or unsaved
        /// state. Each pending request then replaces the entry with the same name, or adds one,
        /// marked PendingAddition or PendingRemoval.
        /// </summary>
        public override IEnumerable<ItemStatusData> OrderActivity()
        {
            List<ItemStatusData> statuses = new List<ItemStatusData>();
            statuses.Add(IncreaseConnection(Item, ProjectItemType.Indexing));
            childItems.ToList().ForEach(child => statuses.Add(IncreaseConnection(child, ProjectItemType.IndexedData)));
            using (List<VectorManagerConditionSet>.Enumerator enumerator = pendingRequests.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    VectorManagerConditionSet request = enumerator.Current;
                    ItemStatusData existingStatus = statuses.Find(status => status.ItemName == request.RequestedItem.Name());
                    if (existingStatus != null) statuses.Remove(existingStatus);
                    statuses.Add(new ItemStatusData() { ClientName = "", ItemName = request.RequestedItem.Name(), ItemType = ProjectItemType.IndexedData, ModStatus = GetPendingStatus(request.ItemRequestType) });
                }
            }
            return statuses;
        }
        /// <summary>
        /// Any request type other than Add maps to PendingRemoval.
        /// </summary>
        private ModificationStatus GetPendingStatus(RequestType requestType)
        {
            if (requestType == RequestType.Add) return ModificationStatus.PendingAddition;
            else return ModificationStatus.PendingRemoval;
        }
    }
}
