/*
 * Holds what CommandResolver stores per root project item: a plain stub that answers only for its
 * own item, and DatabaseStack, an indexed parent that also owns committed children and a queue of
 * pending add/remove requests. Requests are checked as they arrive and kept in the queue until
 * CloseConfig applies them in arrival order and re-sorts the children by name. Name lookups and
 * status lists also read the queue, so a queued child is reported with a pending status before it
 * is committed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.UtilsLib;

namespace Project
{
    internal class StubEventArgs
    {
        private IProjectItem item;

        /* Constructor */
        public StubEventArgs(IProjectItem item)
        {
            Item = item;
        }

        /* Declarations & Properties */
        public IProjectItem Item
        {
            get
            {
                return item;
            }

            private set
            {
                item = value;
            }
        }

        /// <summary>
        /// Exact, case-sensitive string comparison with the item's name; returns null when it
        /// differs.
        /// </summary>
        public virtual IProjectItem RebuildStore(string name)
        {
            return Item.Name() == name ? Item : null;
        }

        public virtual IEnumerable<ProjectItemStatusData> AttachAssistant()
        {
            var statusItems = new List<ProjectItemStatusData>();
            // A plain root item reports a single entry, typed as an indexed child.
            statusItems.Add(CreateStatusData(Item, ProjectItemType.IndexedProjectItemChild));
            return statusItems;
        }

        protected ProjectItemStatusData CreateStatusData(IProjectItem item, ProjectItemType itemType)
        {
            // The first constructor argument is always empty here; the modification status comes
            // only from the item's unsaved-data flag.
            return new ProjectItemStatusData("", item.Name(), itemType, item.UnsavedData() ? ModificationStatus.UnsavedData : ModificationStatus.NoUnsavedData);
        }
    }

    internal class DatabaseStack : StubEventArgs
    {
        /// <summary>
        /// Committed children; reassigned to a sorted copy at the end of each CloseConfig.
        /// </summary>
        private List<IProjectItem> children;
        /// <summary>
        /// Queued requests in arrival order, at most one per child name, because AttachContext
        /// replaces or rejects a second one.
        /// </summary>
        private readonly List<ActivityTree> pendingRequests;

        /* Constructor */
        public DatabaseStack(IProjectItem item)
            : base(item)
        {
            children = new List<IProjectItem>();
            pendingRequests = new List<ActivityTree>();
        }

        private static readonly SeverityTraceSource Log = new SeverityTraceSource("IndexingItemData", true);

        /* Methods/Functions */
        public override IProjectItem RebuildStore(string name)
        {
            // The parent itself is checked first, then committed children, then pending requests,
            // so a committed child with a pending removal is returned from children.
            if (name == Item.Name())
            {
                return Item;
            }

            var child = children.FirstOrDefault(d => d.Name() == name);

            if (child != null)
            {
                return child;
            }

            var request = pendingRequests.FirstOrDefault(r => r.RequestedItem.Name() == name);

            return request != null ? request.RequestedItem : null;
        }

        public void AttachContext(ActivityTree request)
        {
            Log.TraceEvent(TraceEventType.Information, 0, "CreateRequest called with {0}", request);
            // A version mismatch is the only rejection here that throws; the other rejected cases
            // below are logged and dropped.
            if (request.RequestedItem.DataMajorVersion() != Item.DataMajorVersion())
            {
                throw new InvalidOperationException("Indexed child item cannot have different Major data version to parent.");
            }

            var requestedChild = pendingRequests.Find(r => r.RequestedItem.Name() == request.RequestedItem.Name());
            var currentChild = children.FirstOrDefault(r => r.Name() == request.RequestedItem.Name());

            // With no queued request for this name, a removal needs the child to be committed
            // already and an add needs it absent; e.g. Add "Log#2" while "Log#2" is a child is
            // logged and ignored.
            if (requestedChild == null)
            {
                if (request.ItemRequestType == FunctionScope.RemoveItem)
                {
                    if (currentChild != null)
                    {
                        pendingRequests.Add(request);
                    }
                    else
                    {
                        Log.TraceEvent(TraceEventType.Error, 0, "Cannot request to remove item {0} that does not exist.", request.RequestedItem.Name());
                    }
                }
                
                if (request.ItemRequestType == FunctionScope.AddItem)
                {
                    if (currentChild == null) { pendingRequests.Add(request); }
                    else
                    {
                        Log.TraceEvent(TraceEventType.Error, 0, "Cannot request to add item {0} that already exists", request.RequestedItem.Name());
                    }
                }
            }
            else
            {
                // both exist, add if the existing request is different from this one
                if (requestedChild.ItemRequestType != request.ItemRequestType)
                {
                    // The old request is dropped and the new one goes to the end of the queue, so
                    // an Add followed by a Remove for the same name leaves only the Remove.
                    pendingRequests.Remove(requestedChild);
                    pendingRequests.Add(request);
                }
                else
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "Cannot add duplicate request {0} for {1}", request.ItemRequestType, request.RequestedItem.Name());
                }
            }
        }

        /// <summary>
        /// Commit all pending indexed child requests and keep the children sorted by name
        /// </summary>
        public void CloseConfig()
        {
            // Requests apply in queue order; a removal clears the item's unsaved flag and removes
            // that requested object from children via List.Remove, while any other request drops
            // any child with the same name and appends the requested item.
            foreach (var req in pendingRequests)
            {
                if (req.ItemRequestType == FunctionScope.RemoveItem)
                {
                    req.RequestedItem.ClearUnsavedDataFlag();
                    children.Remove(req.RequestedItem);
                }
                else
                {
                    children.RemoveAll(child => child.Name() == req.RequestedItem.Name());
                    children.Add(req.RequestedItem);
                }
            }

            pendingRequests.Clear();

            // OrderBy returns a new sequence sorted with the comparer from
            // ComponentPaneSite.childHandler, so items appended above end up in name order.
            children = children.OrderBy(child => child.Name(), ComponentPaneSite.childHandler).ToList();
        }

        public override IEnumerable<ProjectItemStatusData> AttachAssistant()
        {
            var statusItems = new List<ProjectItemStatusData>
                                  {
                                      CreateStatusData(Item, ProjectItemType.IndexedProjectItemParent)
                                  };

            // The parent entry comes first, then committed children in their sorted order.
            children.ToList().ForEach(childItem => statusItems.Add(CreateStatusData(childItem, ProjectItemType.IndexedProjectItemChild)));

            foreach (var indexChild in pendingRequests)
            {
                // A pending request replaces the entry of a committed child with the same name;
                // e.g. children [Log#1, Log#2] with pending Remove Log#1 and Add Log#3 give Log#,
                // Log#2, Log#1 (deleted), Log#3 (added).
                var dupStatus = statusItems.Find(s => s.ItemName == indexChild.RequestedItem.Name());

                if (dupStatus != null)
                {
                    statusItems.Remove(dupStatus);
                }

                statusItems.Add(new ProjectItemStatusData("", indexChild.RequestedItem.Name(), ProjectItemType.IndexedProjectItemChildPendingStatus, GetPendingStatus(indexChild.ItemRequestType)));
            }

            return statusItems;
        }

        private ModificationStatus GetPendingStatus(FunctionScope requestType)
        {
            // Any request type other than AddItem is shown as deleted.
            return requestType != FunctionScope.AddItem ? ModificationStatus.UnsavedDataDeleted : ModificationStatus.UnsavedDataAdded;
        }
    }
}
