/*
 * Extends the single-item resolver to a folder that holds child items. Children already merged are
 * kept in childItems, and add or remove requests wait in requestChildChangeList. CreateRequest
 * checks each request against both lists and queues it. MergeRequests applies the queue to the
 * children and then empties it. FindItem and GetItemStatusSummary consult both lists, so pending
 * changes are visible before a merge.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.NetworkConnectedClientManager;
using PRIRORA.NetworkDatabase;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;


namespace Project {

    /// <summary>
    /// Helper to maintain information about child items that have been asked to be added to directory.
    /// </summary>
    internal class EditorHelperMemoryResolver : MenuInvokerMemoryResolver {

        /// <summary>
        /// Merged children, re-sorted by name after every merge.
        /// </summary>
        List<IProjectItem> childItems;
        /// <summary>
        /// Pending requests, with at most one per item name, because CreateRequest either rejects
        /// or replaces a request for the same name.
        /// </summary>
        readonly List<ActivityTreeMemoryResolver> requestChildChangeList;
        List<IMementoSerializer> childSerializers;
        MementoSerializationScheme childSession;

        /// <summary>
        /// A static trace source shared by every instance.
        /// </summary>
        private static readonly SeverityTraceSource severity = new SeverityTraceSource("IndexingItemData");

        public EditorHelperMemoryResolver(IProjectItem item) : base(item) {
            childItems = new List<IProjectItem>();
            requestChildChangeList = new List<ActivityTreeMemoryResolver>();
            // ChildDefaultSerializationScheme stays null until it is assigned.
            ChildSerializers = new List<IMementoSerializer>();
        }

        public List<IMementoSerializer> ChildSerializers {
            get { return childSerializers; }
            set { childSerializers = value; }
        }

        public MementoSerializationScheme ChildDefaultSerializationScheme {
            get { return childSession; }
            set { childSession = value; }
        }

        /// <summary>
        /// Lookup order is the folder item, then merged children, then pending requests. An item
        /// with a pending Remove request is therefore still returned.
        /// </summary>
        public override IProjectItem FindItem(string name) {
            if (Item.Name() == name) {
                return Item;
            }

            // search for items not yet saved to index file
            IProjectItem searchItem = childItems.FirstOrDefault(item => item.Name() == name);
            if (searchItem != null) {
                return searchItem;
            }

            // search for items that have been added since last index file write
            ActivityTreeMemoryResolver itemChildRequest = requestChildChangeList.FirstOrDefault(item => item.RequestedItem.Name() == name);
            if (itemChildRequest == null) {
                return null;
            }

            return itemChildRequest.RequestedItem;
        }


        public void CreateRequest(ActivityTreeMemoryResolver itemChildRequest) {

            severity.TraceEvent(TraceEventType.Information, 0, "CreateRequest called with {0}", itemChildRequest);

            // A mismatched major data version throws before either list is touched.
            if (itemChildRequest.RequestedItem.DataMajorVersion() != Item.DataMajorVersion()) {
                throw new System.InvalidOperationException("Indexed child item cannot have different Major data version to parent.");
            }

            var changeListItem = requestChildChangeList.Find(item => item.RequestedItem.Name() == itemChildRequest.RequestedItem.Name());
            IProjectItem existingItem = childItems.FirstOrDefault(item => item.Name() == itemChildRequest.RequestedItem.Name());
        
            // Nothing in the waiting to be written list
            if (changeListItem == null) {
                // A Remove request is queued only if a merged child of that name exists. An Add
                // request is queued only if none exists. Other cases are logged and dropped.
                if (itemChildRequest.ItemRequestType == RequestType.Remove) {

                    if (existingItem != null) {
                        // Only want to remove the item if it exists
                        requestChildChangeList.Add(itemChildRequest);
                    } else {
                        severity.TraceEvent(TraceEventType.Error, 0, "Cannot request to remove item {0} that does not exist.", itemChildRequest.RequestedItem.Name());
                    }
                } else if (itemChildRequest.ItemRequestType == RequestType.Add) {

                    // Only add if it does not already exist
                    if (existingItem == null) {
                        requestChildChangeList.Add(itemChildRequest);
                    } else {
                        severity.TraceEvent(TraceEventType.Error, 0, "Cannot request to add item {0} that already exists", itemChildRequest.RequestedItem.Name());
                    }
                }
            } else {
                // we want to add and it's already in requestChangeList for removal
                if (changeListItem.ItemRequestType == itemChildRequest.ItemRequestType) {
                    severity.TraceEvent(TraceEventType.Error, 0, "Cannot add duplicate request {0} for {1}", itemChildRequest.ItemRequestType, itemChildRequest.RequestedItem.Name());
                } else {
                    requestChildChangeList.Remove(changeListItem);
                    requestChildChangeList.Add(itemChildRequest);
                }
            }
        }

        public void MergeRequests() {
            // Requests are applied in queue order.
            foreach (var itemRequest in requestChildChangeList) {
                if (itemRequest.ItemRequestType == RequestType.Remove) {
                    itemRequest.RequestedItem.ClearUnsavedDataFlag();
                    // A removal matches the requested item object through List.Remove, while an
                    // add first drops any child with the same name and then appends the new item.
                    childItems.Remove(itemRequest.RequestedItem);
                } else {
                    childItems.RemoveAll(x => x.Name() == itemRequest.RequestedItem.Name());
                    childItems.Add(itemRequest.RequestedItem);
                }
            }

            requestChildChangeList.Clear();

            // reorder the childItems
            childItems = childItems.OrderBy(x => x.Name(), NaturalSortComparer.Ascending).ToList();
        }

        /// <summary>
        /// The first row is the folder itself, typed as IndexedFolderItem. Then comes one row per
        /// merged child. Each pending request then replaces any row with the same name, so every
        /// name appears once.
        /// </summary>
        public override IEnumerable<ItemStatusData> GetItemStatusSummary() {
            var result = new List<ItemStatusData>();
            result.Add(GetItemStatusData(Item, ProjectItemType.IndexedFolderItem));
            // ToList iterates over a copy of the children.
            childItems.ToList().ForEach(childItem => result.Add(GetItemStatusData(childItem, ProjectItemType.DataItem)));

            foreach (var childRequest in requestChildChangeList) {

                // remove any item already added above
                var alreadyAdded = result.Find(item => item.ItemName == childRequest.RequestedItem.Name());
                if (alreadyAdded != null) {
                    result.Remove(alreadyAdded);
                }

                result.Add(new ItemStatusData {
                                                   ClientName = "",
                                                   ItemName = childRequest.RequestedItem.Name(),
                                                   ItemType = ProjectItemType.DataItem,
                                                   ModStatus = WaitingStatus(childRequest.ItemRequestType)
                                               });
            }

            return result;
        }

        /// <summary>
        /// Any type other than Add maps to WaitingForRemove.
        /// </summary>
        private ModificationStatus WaitingStatus(RequestType type) {
            switch (type) {
                case RequestType.Add:
                    return ModificationStatus.WaitingForSave;
                default:
                    return ModificationStatus.WaitingForRemove;
            }
        }
    }
}
