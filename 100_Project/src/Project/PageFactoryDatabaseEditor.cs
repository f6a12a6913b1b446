/*
 * Keeps a parent item together with its committed child items and a queue of pending add or remove
 * requests for children. DisconnectToolbox checks each request and queues it: a request whose
 * major data version differs throws, inconsistent or duplicate requests are only traced, and an
 * opposite request for the same name replaces the pending one. UncheckConnection applies the queue
 * to the children, empties it and re-sorts the children by name. ExtractBuilder and CloneQueue
 * both look at children and pending requests, so they reflect queued changes before they are
 * applied.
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
    /// <summary>
    /// Project item data for an index item that holds child project items.
    /// </summary>
    internal class PageFactoryDatabaseEditor : TextFileTypeDatabaseEditor
    {
        /// <summary>
        /// List of child project items found for the item.
        /// </summary>
        private List<IProjectItem> childItems;
        /// <summary>
        /// List of child project item requests for the item.
        /// </summary>
        private readonly List<SelectionTypeDatabaseEditor> itemRequests;

        /// <summary>
        /// Constructs the project item data.
        /// </summary>
        /// <param name="item">Project item that can contain other project items.</param>
        public PageFactoryDatabaseEditor(IProjectItem item)
            : base(item)
        {
            // childItems is not readonly because UncheckConnection replaces it with a sorted copy.
            childItems = new List<IProjectItem>();
            itemRequests = new List<SelectionTypeDatabaseEditor>();
            ChildSerializers = new List<IMementoSerializer>();
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("IndexingItemData");

        public List<IMementoSerializer> ChildSerializers { get; set; }

        public MementoSerializationScheme ChildDefaultSerializationScheme { get; set; }

        public override IProjectItem ExtractBuilder(string itemName)
        {
            // Names are searched in order: parent, committed children, then pending requests, so
            // the first match wins when a name appears in more than one place.
            if (itemName == Item.Name())
            {
                return Item;
            }

            IProjectItem requestedItem;

            if ((requestedItem = childItems.FirstOrDefault(child => child.Name() == itemName)) != null)
            {
                return requestedItem;
            }

            // An item from a pending Add can be found by name before UncheckConnection applies it.
            var request = itemRequests.FirstOrDefault(pending => pending.RequestedItem.Name() == itemName);

            return request == null ? null : request.RequestedItem;
        }

        public void DisconnectToolbox(SelectionTypeDatabaseEditor request)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "CreateRequest called with {0}", request);
            // This check runs before any lookup, so a mismatched request throws even when it would
            // otherwise be traced as a duplicate.
            if (request.RequestedItem.DataMajorVersion() != Item.DataMajorVersion())
            {
                throw new InvalidOperationException("Indexed child item cannot have different Major data version to parent.");
            }

            // Requests and children are matched by name only, not by object identity.
            var currentRequest = itemRequests.Find(pending => pending.RequestedItem.Name() == request.RequestedItem.Name());
            var existingItem = childItems.FirstOrDefault(child => child.Name() == request.RequestedItem.Name());

            // A new request is checked against committed children: Remove needs an existing child
            // and Add needs an absent one. A request of any other type with nothing pending is
            // dropped without a trace.
            if (currentRequest == null)
            {
                if (request.ItemRequestType == RequestType.Remove)
                {
                    if (existingItem != null)
                    {
                        itemRequests.Add(request);
                    }
                    else
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "Cannot request to remove item {0} that does not exist.", request.RequestedItem.Name());
                    }
                }
                else if (request.ItemRequestType == RequestType.Add)
                {
                    if (existingItem == null)
                    {
                        itemRequests.Add(request);
                    }
                    else
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "Cannot request to add item {0} that already exists", request.RequestedItem.Name());
                    }
                }
            }
            else
            {
                // For example, with Add "A" pending, a Remove "A" takes its place. The replacing
                // request is not checked against childItems.
                if (currentRequest.ItemRequestType == request.ItemRequestType)
                {
                    // Add duplicate requests should not be made.
                    trace.TraceEvent(TraceEventType.Error, 0, "Cannot add duplicate request {0} for {1}", request.ItemRequestType, request.RequestedItem.Name());
                }
                else
                {
                    // An opposite request replaces the pending one.
                    itemRequests.Remove(currentRequest);
                    itemRequests.Add(request);
                }
            }
        }

        public void UncheckConnection()
        {
            foreach (var request in itemRequests)
            {
                if (request.ItemRequestType == RequestType.Remove)
                {
                    // List.Remove takes out the first equal element and leaves the list unchanged
                    // if there is none.
                    request.RequestedItem.ClearUnsavedDataFlag();
                    childItems.Remove(request.RequestedItem);
                }
                else
                {
                    // Any request type other than Remove is applied as an add. An Add that
                    // replaced a pending Remove of an existing child replaces that child.
                    childItems.RemoveAll(child => child.Name() == request.RequestedItem.Name());
                    childItems.Add(request.RequestedItem);
                }
            }

            // The queue is cleared only after the loop because changing a list during foreach
            // throws.
            itemRequests.Clear();

            // Children are re-sorted after each commit, so CloneQueue and ExtractBuilder see them
            // in this order.
            childItems = childItems.OrderBy(child => child.Name(), NaturalSortComparer.Ascending).ToList();
        }

        public override IEnumerable<ItemStatusData> CloneQueue()
        {
            var statusData = new List<ItemStatusData>();
            // The parent is reported first. PublishEditor marks an item Updated if it has unsaved
            // data and Normal otherwise.
            statusData.Add(PublishEditor(Item, ProjectItemType.Index));
            childItems.ToList().ForEach(child => statusData.Add(PublishEditor(child, ProjectItemType.Project)));

            foreach (var request in itemRequests)
            {
                // A pending request replaces any entry with the same name, the parent's included,
                // and its entry goes at the end. With children A and B and Remove "A" pending, the
                // order is parent, B, A (ToRemove).
                var existingReport = statusData.Find(status => status.ItemName == request.RequestedItem.Name());

                if (existingReport != null)
                {
                    statusData.Remove(existingReport);
                }

                statusData.Add(new ItemStatusData()
                {
                    ClientName = "",
                    ItemName = request.RequestedItem.Name(),
                    ItemType = ProjectItemType.Project,
                    ModStatus = ToModificationStatus(request.ItemRequestType)
                });
            }

            return statusData;
        }

        private ModificationStatus ToModificationStatus(RequestType requestType)
        {
            // Every request type other than Add is reported as ToRemove.
            return requestType != RequestType.Add ? ModificationStatus.ToRemove : ModificationStatus.ToAdd;
        }
    }
}
