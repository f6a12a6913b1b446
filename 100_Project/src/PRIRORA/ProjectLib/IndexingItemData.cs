/*
 * Keeps a parent project item's indexed children in two stages. CreateRequest validates add or
 * remove requests and queues them, and ApplyRequests commits the queue to the child list and
 * re-sorts it by natural name order. FindItem and GetItemStatus look through the parent, the
 * applied children and then the queue. A pending request for a name overrides that child's status
 * row, so callers see the effect of a commit before it happens.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// Parent item that owns indexed child items, with changes held back in a pending queue until
    /// ApplyRequests applies them.
    /// </summary>
    class IndexingItemData : ItemData
    {
        /// <summary>
        /// Applied children; ApplyRequests assigns a new sorted list here, so a reference taken
        /// earlier goes stale.
        /// </summary>
        private List<IProjectItem> items;
        /// <summary>
        /// Holds at most one request per child name, as CreateRequest enforces.
        /// </summary>
        private readonly List<ItemRequestedArgs> pendingRequests;
        private List<IMementoSerializer> childSerializers;
        private MementoSerializationScheme childDefaultSerializationScheme;
        private static readonly SeverityTraceSource IndexingTrace = new SeverityTraceSource("IndexingItemData");

        public IndexingItemData(IProjectItem item) : base(item)
        {
            items = new List<IProjectItem>();
            pendingRequests = new List<ItemRequestedArgs>();
            ChildSerializers = new List<IMementoSerializer>();
        }

        public List<IMementoSerializer> ChildSerializers
        {
            get
            {
                return childSerializers;
            }
            set
            {
                childSerializers = value;
            }
        }

        public MementoSerializationScheme ChildDefaultSerializationScheme
        {
            get
            {
                return childDefaultSerializationScheme;
            }
            set
            {
                childDefaultSerializationScheme = value;
            }
        }

        /// <summary>
        /// Checks the parent name first, then applied children, then pending requests, so a child
        /// queued for add is found before it is applied, and a child queued for remove is still
        /// returned from the applied list.
        /// </summary>
        public override IProjectItem FindItem(string name)
        {
            if (name == Item.Name())
            {
                return Item;
            }
            IProjectItem value = items.FirstOrDefault(item => item.Name() == name);
            if (value != null)
            {
                return value;
            }
            ItemRequestedArgs dataItemRequest = pendingRequests.FirstOrDefault(pending => pending.RequestedItem.Name() == name);
            if (dataItemRequest == null)
                return null;
            return dataItemRequest.RequestedItem;
        }

        public void CreateRequest(ItemRequestedArgs request)
        {
            IndexingTrace.TraceEvent(TraceEventType.Information, 0, "CreateRequest called with {0}", request);
            // A major version mismatch throws, unlike the other invalid cases, which only trace an
            // error and return.
            if (request.RequestedItem.DataMajorVersion() != Item.DataMajorVersion())
                throw new InvalidOperationException("Indexed child item cannot have different Major data version to parent.");
            var otherDataRequest = pendingRequests.Find(pending => pending.RequestedItem.Name() == request.RequestedItem.Name());
            IProjectItem baseItem = items.FirstOrDefault(item => item.Name() == request.RequestedItem.Name());
            // With no pending request for the name, a Remove is queued only if the child is
            // applied and an Add only if it is not; any other request type is dropped without a
            // trace.
            if (otherDataRequest == null)
            {
                if (request.ItemRequestType == RequestType.Remove)
                {
                    if (baseItem!=null)
                    {
                        pendingRequests.Add(request);
                    }
                    else
                    {
                        IndexingTrace.TraceEvent(TraceEventType.Error, 0, "Cannot request to remove item {0} that does not exist.", request.RequestedItem.Name());
                    }
                    return;
                }
                if (request.ItemRequestType == RequestType.Add)
                {
                    if (baseItem!=null)
                    {
                        IndexingTrace.TraceEvent(TraceEventType.Error, 0, "Cannot request to add item {0} that already exists", request.RequestedItem.Name());
                        return;
                    }
                    pendingRequests.Add(request);
                }
                return;
            }
            // A second request of the same type for a name is rejected, and an opposite one
            // replaces the pending request: a pending Remove of child A followed by an Add of A
            // leaves only the Add queued.
            if (otherDataRequest.ItemRequestType == request.ItemRequestType)
            {
                IndexingTrace.TraceEvent(TraceEventType.Error, 0, "Cannot add duplicate request {0} for {1}", request.ItemRequestType,
                    request.RequestedItem.Name());
                return;
            }
            pendingRequests.Remove(otherDataRequest);
            pendingRequests.Add(request);
        }

        public void ApplyRequests()
        {
            foreach (ItemRequestedArgs syncData in pendingRequests)
            {
                if (syncData.ItemRequestType == RequestType.Remove)
                {
                    // Clears the unsaved flag before dropping the child, since GetItemStatus
                    // reports only applied children and pending requests.
                    syncData.RequestedItem.ClearUnsavedDataFlag();
                    items.Remove(syncData.RequestedItem);
                    continue;
                }
                // An Add that replaced a pending Remove of an applied child replaces that child.
                items.RemoveAll(item => item.Name() == syncData.RequestedItem.Name());
                items.Add(syncData.RequestedItem);
            }
            pendingRequests.Clear();
            // Natural ascending case-sensitive order, so for example Item2 sorts before Item10.
            items = items.OrderBy(item => item.Name(), NaturalSortComparer.AscendingCaseSensitive).ToList();
        }

        public override IEnumerable<ItemStatusData> GetItemStatus()
        {
            List<ItemStatusData> statusList = new List<ItemStatusData>();
            statusList.Add(CreateStatusData(Item, ProjectItemType.PermanentIndexing));
            // Parent row first, then one row per applied child; pending rows then replace any row
            // with the same name.
            items.ToList().ForEach(AddChildStatus);
            foreach (ItemRequestedArgs request in pendingRequests)
            {
                // The lookup can also match the parent row if a request shares the parent's name.
                ItemStatusData data = statusList.Find(status => status.ItemName == request.RequestedItem.Name());
                if (data != null)
                    statusList.Remove(data);
                // Pending rows are always TemporaryIndexed, with status Added or Deleted from
                // IncreaseProject.
                statusList.Add(new ItemStatusData(request.RequestedItem.Name(), request.RequestedItem.FileName(), ProjectItemType.TemporaryIndexed, IncreaseProject(request.ItemRequestType), request.RequestedItem.DataMajorVersion()));
            }
            return statusList;

            void AddChildStatus(IProjectItem localItem)
            {
                statusList.Add(CreateStatusData(localItem, ProjectItemType.TemporaryIndexed));
            }
        }

        /// <summary>
        /// Anything other than Add, including Remove, is reported as Deleted.
        /// </summary>
        private ModificationStatus IncreaseProject(RequestType requestType)
        {
            if (requestType != RequestType.Add)
                return ModificationStatus.Deleted;
            return ModificationStatus.Added;
        }
    }
}
