/*
 * Keeps a parent project item and its child items, together with pending add and remove requests
 * that take effect only when CloneWindow is called. BuildBitmap validates and queues at most one
 * request per child name. CloneWindow applies the queue to the child list and re-sorts it by name.
 * EnableTeltanex and FormatXmlFile read both the committed children and the pending queue, so
 * pending items are already visible by name and in the status list.
 */
namespace Project
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Pairs an item with the requested action; other code matches requests by the item's name, not
    /// by reference.
    /// </summary>
    internal class BitmapTreeActivityService
    {
        private PRIRORA.NetworkTypes.IProjectItem requestedItem;
        private PRIRORA.ProjectLib.RequestType itemRequestType;
        public PRIRORA.NetworkTypes.IProjectItem RequestedItem
        {
            get
            {
                return requestedItem;
            }
            set
            {
                requestedItem = value;
            }
        }

        public PRIRORA.ProjectLib.RequestType ItemRequestType
        {
            get
            {
                return itemRequestType;
            }
            set
            {
                itemRequestType = value;
            }
        }

        /// <summary>
        /// Used in trace messages, giving for example "report:Add" for an item named report.
        /// </summary>
        public override string ToString()
        {
            return RequestedItem.Name() + ":" + ItemRequestType; 
        }
    }

    internal class PartitionActivityService : PathCollectionActivityService
    {
        private System.Collections.Generic.List<PRIRORA.NetworkTypes.IProjectItem> children;
        /// <summary>
        /// Holds at most one pending request per child name, which BuildBitmap enforces.
        /// </summary>
        private readonly System.Collections.Generic.List<BitmapTreeActivityService> requests;
        private System.Collections.Generic.List<PRIRORA.NetworkTypes.IMementoSerializer> childSerializers;
        private PRIRORA.NetworkTypes.MementoSerializationScheme childDefaultSerializationScheme;

        private static readonly PRIRORA.Severity.SeverityTraceSource trace = new PRIRORA.Severity.SeverityTraceSource("IndexingItemData");
        public PartitionActivityService(PRIRORA.NetworkTypes.IProjectItem item) 
            : base(item)
        {
            children = new System.Collections.Generic.List<PRIRORA.NetworkTypes.IProjectItem>();
            requests = new System.Collections.Generic.List<BitmapTreeActivityService>();
            ChildSerializers = new System.Collections.Generic.List<IMementoSerializer>();
        }
        public System.Collections.Generic.List<PRIRORA.NetworkTypes.IMementoSerializer> ChildSerializers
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
        /// Looks up a name in order: the parent item, then the committed children, then pending
        /// requests, so an item still waiting to be added or removed is found; returns null if none
        /// match.
        /// </summary>
        public override PRIRORA.NetworkTypes.IProjectItem EnableTeltanex(string name)
        {
            if (name == Item.Name())
            {
                return Item;
            }
            else
            {
                var child = children.FirstOrDefault(item => item.Name() == name);

                if (child != null)
                {
                    return child;
                }
                else
                {
                    var request = requests.FirstOrDefault(pending => pending.RequestedItem.Name() == name);
                    return request != null ? request.RequestedItem : null;
                }
            }
        }
        public void BuildBitmap(BitmapTreeActivityService request)
        {
            trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "CreateRequest called with {0}", request);

            // Every child must share the parent's major data version; a mismatch throws before any
            // request state changes.
            if (request.RequestedItem.DataMajorVersion() != Item.DataMajorVersion())
            {
                throw new System.InvalidOperationException("Indexed child item cannot have different Major data version to parent.");
            }

            var existingRequest = requests.Find(pending => pending.RequestedItem.Name() == request.RequestedItem.Name());
            var existingItem = children.FirstOrDefault(item => item.Name() == request.RequestedItem.Name());

            // With no pending request for the name, Remove is accepted only for an existing child
            // and Add only for a new name; any other case changes nothing, and only the two
            // Add/Remove rejections are logged.
            if (existingRequest == null)
            {
                if (request.ItemRequestType == PRIRORA.ProjectLib.RequestType.Remove)
                {
                    if (existingItem != null)
                    {
                        requests.Add(request);
                    }
                    else
                    {
                        trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Cannot request to remove item {0} that does not exist.", request.RequestedItem.Name());
                    }
                }
                else if (request.ItemRequestType == PRIRORA.ProjectLib.RequestType.Add)
                {
                    if (existingItem == null)
                    {
                        requests.Add(request);
                    }
                    else
                    {
                        trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Cannot request to add item {0} that already exists", request.RequestedItem.Name());
                    }
                }
            }
            else
            {
                // A second request of the same type is rejected; one of the opposite type replaces
                // the pending one, so Add followed by Remove on a new name leaves a pending
                // Remove.
                if (existingRequest.ItemRequestType == request.ItemRequestType)
                {
                    trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Cannot add duplicate request {0} for {1}", request.ItemRequestType, request.RequestedItem.Name());
                    return;
                }

                requests.Remove(existingRequest);
                requests.Add(request);
            }
        }
        /// <summary>
        /// Applies pending requests in the order queued: a Remove clears the item's unsaved-data
        /// flag and removes it from the children, and an Add replaces any child with the same name.
        /// The queue is then emptied, and the children are re-sorted by name with
        /// NaturalSortComparer.Ascending.
        /// </summary>
        public void CloneWindow()
        {
            foreach (var request in requests)
            {
                if (request.ItemRequestType == PRIRORA.ProjectLib.RequestType.Remove)
                {
                    request.RequestedItem.ClearUnsavedDataFlag();
                    children.Remove(request.RequestedItem);
                }
                else
                {
                    children.RemoveAll(item => item.Name() == request.RequestedItem.Name());
                    children.Add(request.RequestedItem);
                }
            }

            requests.Clear();
            children = children.OrderBy(item => item.Name(), PRIRORA.UtilsLib.NaturalSortComparer.Ascending).ToList();
        }
        /// <summary>
        /// Lists the parent as Project and each child as File, with Modified or None from its
        /// unsaved flag; each pending request then replaces any entry of the same name with an
        /// Added or Removed entry placed at the end. Example: child b with a pending Remove appears
        /// last as Removed instead of with its own status.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<PRIRORA.NetworkTypes.ItemStatusData> FormatXmlFile()
        {
            var statuses = new List<ItemStatusData> {PublishDialog(Item, ProjectItemType.Project)};

            children.ToList().ForEach(item => statuses.Add(PublishDialog(item, ProjectItemType.File)));

            foreach (var request in requests)
            {
                var current = request;
                var existing = statuses.Find(status => status.ItemName == current.RequestedItem.Name());

                if (existing != null)
                {
                    statuses.Remove(existing);
                }
                
                statuses.Add(new ItemStatusData
                {
                    ClientName = "",
                    ItemName = request.RequestedItem.Name(),
                    ItemType = ProjectItemType.File,
                    ModStatus = ToModificationStatus(request.ItemRequestType)
                });
            }

            return statuses;
        }

        private PRIRORA.NetworkTypes.ModificationStatus ToModificationStatus(PRIRORA.ProjectLib.RequestType requestType)
        {
            // Any request type other than Add is reported as Removed.
            return requestType != PRIRORA.ProjectLib.RequestType.Add ? PRIRORA.NetworkTypes.ModificationStatus.Removed : PRIRORA.NetworkTypes.ModificationStatus.Added;
        }
    }
}
