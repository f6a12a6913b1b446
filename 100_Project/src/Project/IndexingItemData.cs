/*
 * Tracks an indexing project item with its named child items and a queue of staged add and remove
 * requests for those children. CreateRequest checks each request against the current children and
 * the queue. ApplyRequests writes the queue into the child list and empties it. FindItem and
 * GetItemStatus look at both the committed children and the still-queued requests, so staged
 * changes show up before they are applied. Child names act as keys, and CreateRequest keeps at
 * most one pending request per name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{
    internal class IndexingItemData : ItemData
    {
        private static readonly PRIRORA.Severity.SeverityTraceSource traceSource = new PRIRORA.Severity.SeverityTraceSource("IndexingItemData");

        /// <summary>
        /// Starts with no children, no pending requests and an empty child serializer list;
        /// ChildDefaultSerializationScheme keeps its type's default value until it is set.
        /// </summary>
        public IndexingItemData(PRIRORA.NetworkTypes.IProjectItem item) : base(item)
        {
            childItems = new List<PRIRORA.NetworkTypes.IProjectItem>();
            pendingRequests = new List<CommandTreeOutlineAttribute>();
            ChildSerializers = new List<PRIRORA.NetworkTypes.IMementoSerializer>();
        }

        public List<PRIRORA.NetworkTypes.IMementoSerializer> ChildSerializers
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

        public PRIRORA.NetworkTypes.MementoSerializationScheme ChildDefaultSerializationScheme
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
        /// Searches in a fixed order: the indexing item itself, then the committed children, then
        /// the items in pending requests, and returns the first name match or null. A child with a
        /// pending Remove is still returned, because committed children are checked before the
        /// queue.
        /// </summary>
        public override PRIRORA.NetworkTypes.IProjectItem FindItem(string name)
        {
            // Is it the indexing structure itself?
            if (name == Item.Name())
            {
                return Item;
            }

            // Maybe this item exists already...
            PRIRORA.NetworkTypes.IProjectItem existingItem = childItems.FirstOrDefault(child => child.Name() == name);
            if (existingItem != null)
            {
                return existingItem;
            }

            // Maybe it has been staged for addition...
            var pendingRequest = pendingRequests.FirstOrDefault(request => request.RequestedItem.Name() == name);
            if (pendingRequest != null)
            {
                return pendingRequest.RequestedItem;
            }

            return null;
        }

        /// <summary>
        /// Queues an add or remove for a child, keyed by the requested item's name. If no request
        /// for that name is pending, a Remove is queued only when the child exists and an Add only
        /// when it does not; otherwise an error is traced and nothing changes. A second request of
        /// the same type for a name is traced and dropped, while one of the other type replaces the
        /// pending one: for example, Remove "a" followed by Add "a" leaves only the Add queued.
        /// </summary>
        public void CreateRequest(CommandTreeOutlineAttribute request)
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, "CreateRequest called with {0}", new object[]
            {
                request
            });
            // This check runs before any lookup, so a version mismatch throws and leaves the queue
            // untouched.
            if (request.RequestedItem.DataMajorVersion() != Item.DataMajorVersion())
            {
                throw new InvalidOperationException("Indexed child item cannot have different Major data version to parent.");
            }
            CommandTreeOutlineAttribute existingRequest = pendingRequests.Find((CommandTreeOutlineAttribute pending) => pending.RequestedItem.Name() == request.RequestedItem.Name());
            IProjectItem existingItem = childItems.FirstOrDefault((IProjectItem child) => child.Name() == request.RequestedItem.Name());
            if (existingRequest == null)
            {
                if (request.ItemRequestType == RequestType.Remove && existingItem != null)
                {
                    pendingRequests.Add(request);
                }
                else if (request.ItemRequestType == RequestType.Remove)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Cannot request to remove item {0} that does not exist.", new object[]
                    {
                        request.RequestedItem.Name()
                    });
                }
                if (request.ItemRequestType == RequestType.Add)
                {
                    if (existingItem == null)
                    {
                        pendingRequests.Add(request);
                    }
                    else
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, "Cannot request to add item {0} that already exists", new object[]
                        {
                            request.RequestedItem.Name()
                        });
                    }
                }
            }
            else if (existingRequest.ItemRequestType == request.ItemRequestType)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Cannot add duplicate request {0} for {1}", new object[]
                {
                    request.ItemRequestType,
                    request.RequestedItem.Name()
                });
            }
            else
            {
                // The replacement goes to the end of the queue, so ApplyRequests handles it after
                // requests queued earlier.
                pendingRequests.Remove(existingRequest);
                pendingRequests.Add(request);
            }
        }

        /// <summary>
        /// Applies queued requests in the order they were queued. It then empties the queue and
        /// re-sorts the children by name, so FindItem and GetItemStatus see only committed state
        /// afterwards.
        /// </summary>
        public void ApplyRequests()
        {
            foreach (var item in pendingRequests)
            {
                if (item.ItemRequestType == RequestType.Remove)
                {
                    // The unsaved-data flag is cleared before the child leaves the list.
                    // List.Remove matches by Equals on the item itself, not by name as the add
                    // branch does.
                    item.RequestedItem.ClearUnsavedDataFlag();
                    childItems.Remove(item.RequestedItem);
                }
                else
                {
                    // An add that replaced a pending removal of a child replaces that child.
                    childItems.RemoveAll(child => child.Name() == item.RequestedItem.Name());
                    childItems.Add(item.RequestedItem);
                }
            }
            pendingRequests.Clear();
            // Rebuilds the list in name order using the case-sensitive natural-sort comparer,
            // which replaces the order in which items were added.
            childItems = childItems.OrderBy((IProjectItem child) => child.Name(), NaturalSortComparer.AscendingCaseSensitive).ToList();
        }

        /// <summary>
        /// Builds one entry for the indexing item and one per committed child from its unsaved-data
        /// flag. Each pending request then replaces the entry with the same name with a new entry
        /// at the end of the list. For example, child "a" with unsaved data and a pending Remove
        /// for "a" gives the indexing entry followed by "a" as Removed rather than Modified.
        /// </summary>
        public override IEnumerable<ItemStatusData> GetItemStatus()
        {
            List<ItemStatusData> statusList = new List<ItemStatusData>();
            statusList.Add(CreateStatusData(Item, ProjectItemType.Indexing));
            childItems.ToList().ForEach(delegate (IProjectItem child)
            {
                statusList.Add(CreateStatusData(child, ProjectItemType.Child));
            });
            foreach (var item in pendingRequests)
            {
                ItemStatusData itemStatusData = statusList.Find((ItemStatusData status) => status.ItemName == item.RequestedItem.Name());
                if (itemStatusData != null)
                {
                    statusList.Remove(itemStatusData);
                }
                statusList.Add(new ItemStatusData
                {
                    ClientName = "",
                    ItemName = item.RequestedItem.Name(),
                    ItemType = ProjectItemType.Child,
                    ModStatus = ToModificationStatus(item.ItemRequestType)
                });
            }
            return statusList;
        }

        /// <summary>
        /// Every request type other than Add maps to Removed.
        /// </summary>
        private ModificationStatus ToModificationStatus(RequestType requestType)
        {
            if (requestType != RequestType.Add)
            {
                return ModificationStatus.Removed;
            }
            return ModificationStatus.Initialized;
        }

        private List<IProjectItem> childItems;

        private readonly List<CommandTreeOutlineAttribute> pendingRequests;

        private List<IMementoSerializer> childSerializers;

        private MementoSerializationScheme childDefaultSerializationScheme;
    }
}
