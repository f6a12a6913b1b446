/*
 * Tracks one project item together with queued add and remove requests for its child items, and
 * reports their save state. FileContextActivityQueue holds a single item with its serializer
 * settings, and FormContextActivityQueue extends it with a list of applied children and a queue of
 * pending requests, each a DialogServiceActivityQueue pairing an item with a RequestType.
 * CloneView validates and queues requests, keeping at most one per item name, and ClearView looks
 * a name up across the parent, the children and the queue. ClearStore reports status with pending
 * requests overriding applied entries, and AllocateImage applies the queue, empties it and
 * re-sorts the children.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// Pairs an item with the kind of change requested for it; both properties must be set before
    /// ToString, which CloneView's log call uses.
    /// </summary>
    internal class DialogServiceActivityQueue
    {
        private IProjectItem requestedItem;
        private RequestType itemRequestType;

        public DialogServiceActivityQueue() { }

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

        public override string ToString()
        {
            return RequestedItem.Name() + ":" + ItemRequestType.ToString();
        }
    }

    /// <summary>
    /// Hold <see cref="ProjectEntityData"/> and the serializers to use
    /// to save that data.
    /// </summary>
    internal class FormContextActivityQueue : FileContextActivityQueue
    {
        /// <summary>
        /// One trace source shared by every instance of this class.
        /// </summary>
        private static readonly SeverityTraceSource _logger = new SeverityTraceSource("IndexingItemData");

        /// <summary>
        /// Children already applied; AllocateImage replaces this list with a sorted copy, so it is
        /// not readonly.
        /// </summary>
        private List<IProjectItem> childItems;
        /// <summary>
        /// Pending requests, kept by CloneView to at most one entry per item name.
        /// </summary>
        private readonly List<DialogServiceActivityQueue> requests;
        private List<IMementoSerializer> childSerializers;
        private MementoSerializationScheme childDefaultSerializationScheme;

        public FormContextActivityQueue(IProjectItem item)
            : base(item)
        {
            childItems = new List<IProjectItem>();
            requests = new List<DialogServiceActivityQueue>();
            // Starts as an empty list rather than null.
            ChildSerializers = new List<IMementoSerializer>();
        }

        /// <summary>
        /// An optional list of seriailzers that are used to
        /// serialize child <see cref="ProjectEntityData"/> items.
        /// null if Data is not a <see cref="IContainerMementoSerializer"/>.
        /// </summary>
        public List<IMementoSerializer> ChildSerializers
        {
            get { return childSerializers; }
            set { childSerializers = value; }
        }

        /// <summary>
        /// Child item serialization mode.
        /// Ignored if Data is not a <see cref="IContainerMementoSerializer"/>.
        /// </summary>
        public MementoSerializationScheme ChildDefaultSerializationScheme
        {
            get { return childDefaultSerializationScheme; }
            set { childDefaultSerializationScheme = value; }
        }

        /// <summary>
        /// Finds an item by name among this item, its child items and the pending requests.
        /// </summary>
        /// <param name="name">The requested item name</param>
        /// <returns>The requested item, if it exists. Null if nothing is available.</returns>
        public override IProjectItem ClearView(string name)
        {
            // Lookup order is parent, then applied children, then pending requests, so a child
            // with a pending Remove is still found as the applied instance, and an item only
            // queued for Add is found through its request.
            if (name == Item.Name())
            {
                return Item;
            }

            var existingInstance = childItems.FirstOrDefault(a => a.Name() == name);
            if (existingInstance != null)
            {
                return existingInstance;
            }

            var changeAction = requests.FirstOrDefault(a => a.RequestedItem.Name() == name);
            return changeAction?.RequestedItem;
        }

        /// <summary>
        /// Request a modification of this context
        /// </summary>
        /// <param name="request">The requested modification</param>
        /// <remarks>Is only added to a list</remarks>
        public void CloneView(DialogServiceActivityQueue request)
        {
            _logger.TraceEvent(TraceEventType.Information, 0,
                               "CreateRequest called with {0}", request);
            // The version check runs before any duplicate checks, so a mismatched request throws
            // even if it would otherwise be rejected or ignored.
            if (request.RequestedItem.DataMajorVersion() != Item.DataMajorVersion())
                throw new InvalidOperationException("Indexed child item cannot have different Major data version to parent.");
            var existingRequest = requests.Find(a => a.RequestedItem.Name() == request.RequestedItem.Name());
            var existingInstance = childItems.FirstOrDefault(a => a.Name() == request.RequestedItem.Name());

            // With no pending request for the name, a Remove is queued only if the child exists
            // and an Add only if it does not; a request type other than Add or Remove is ignored
            // without logging.
            if (existingRequest == null)
            {
                if (request.ItemRequestType == RequestType.Remove)
                {
                    if (existingInstance != null)
                    {
                        requests.Add(request);
                    }
                    else
                    {
                        _logger.TraceEvent(TraceEventType.Error, 0,
                           "Cannot request to remove item {0} that does not exist.", request.RequestedItem.Name());
                    }
                }

                if (request.ItemRequestType == RequestType.Add)
                {
                    if (existingInstance == null)
                    {
                        requests.Add(request);
                    }
                    else
                    {
                        _logger.TraceEvent(TraceEventType.Error, 0,
                           "Cannot request to add item {0} that already exists", request.RequestedItem.Name());
                    }
                }
            }
            else
            {
                // With a pending request for the name, the same type is logged and dropped, while
                // the other type replaces it without consulting existingInstance; for example, a
                // queued Add of "B" followed by a Remove of "B" leaves only the Remove.
                if (existingRequest.ItemRequestType == request.ItemRequestType)
                {
                    _logger.TraceEvent(TraceEventType.Error, 0,
                        "Cannot add duplicate request {0} for {1}", request.ItemRequestType, request.RequestedItem.Name());
                    return;
                }
                else
                {
                    requests.Remove(existingRequest);
                    requests.Add(request);
                }
            }
        }

        /// <summary>
        /// Modify this item and apply the modifications to all requested <see cref="ChildItemData"/> 
        /// </summary>
        public void AllocateImage()
        {
            // modify this
            foreach (var request in requests)
            {
                // Remove clears the unsaved flag before dropping the child; List.Remove matches by
                // equality on the item, not by name, so a Remove of an item that was never applied
                // changes nothing in the list.
                if (request.ItemRequestType == RequestType.Remove)
                {
                    request.RequestedItem.ClearUnsavedDataFlag();
                    childItems.Remove(request.RequestedItem);
                    continue;
                }

                // Any request that is not Remove is treated as an Add here. An Add that replaced
                // a pending Remove of an applied child replaces that child.
                childItems.RemoveAll(a => a.Name() == request.RequestedItem.Name());
                childItems.Add(request.RequestedItem);
            }
            // Emptying the queue here means ClearStore afterwards reports only Saved or Unsaved
            // entries.
            requests.Clear();
            // Natural ordering places "Item2" before "Item10", and case is significant.
            childItems = childItems.OrderBy(a => a.Name(), NaturalSortComparer.AscendingCaseSensitive).ToList();
        }

        public override IEnumerable<ItemStatusData> ClearStore()
        {
            // Captures this for the lambda below; it is the same instance.
            var lastDelegate = this;
            var existingStatus = new List<ItemStatusData>();
            // Entries start with the parent, followed by each applied child in its current order.
            existingStatus.Add(DeleteNetwork(Item, ProjectItemType.Parent));
            childItems.ToList().ForEach(a =>
            {
                existingStatus.Add(lastDelegate.DeleteNetwork(a, ProjectItemType.Child));
            });
            // A pending request drops the first entry with the same name and appends a ToBeAdded
            // or ToBeRemoved entry. For example, children A and B with a pending Remove of A give
            // Parent, B, then A as ToBeRemoved.
            foreach (var request in requests)
            {
                var existingRequest = existingStatus.Find(a => { return a.ItemName == request.RequestedItem.Name(); });
                if (existingRequest != null)
                {
                    existingStatus.Remove(existingRequest);
                }
                existingStatus.Add(new ItemStatusData
                {
                    ClientName = "",
                    ItemName = request.RequestedItem.Name(),
                    ItemType = ProjectItemType.Child,
                    ModStatus = SelectQueue(request.ItemRequestType)
                });
            }
            return existingStatus;
        }

        private ModificationStatus SelectQueue(RequestType requestType)
        {
            // Any type other than Add maps to ToBeRemoved.
            return requestType == RequestType.Add ? ModificationStatus.ToBeAdded : ModificationStatus.ToBeRemoved;
        }
    }


    /// <summary>
    /// Base holder for an item without children: ClearView matches only the item's own name and
    /// ClearStore reports one Single entry.
    /// </summary>
    internal class FileContextActivityQueue
    {
        private IProjectItem item;
        private List<IMementoSerializer> serializers;
        private MementoSerializationScheme defaultSerializationScheme;
        private SerializationSchemeDelegate serializationSchemeCallback;
        private bool datalessItem;

        public FileContextActivityQueue(IProjectItem item)
        {
            // The Item setter is private, so the item is fixed at construction.
            Item = item;
            Serializers = new List<IMementoSerializer>();
            DatalessItem = false;
        }

        public IProjectItem Item
        {
            get { return item; }
            private set { item = value; }
        }

        public virtual IProjectItem ClearView(string name)
        {
            return Item.Name() == name ? Item : null;
        }

        public virtual IEnumerable<ItemStatusData> ClearStore()
        {
            return new List<ItemStatusData>() { DeleteNetwork(Item, ProjectItemType.Single) };
        }

        public List<IMementoSerializer> Serializers
        {
            get { return serializers; }
            set { serializers = value; }
        }

        /// <summary>
        /// Gets or sets the default serialization mode for this <see cref="ProjectEntityData"/>
        /// Some serialization implementation may override this value.
        /// </summary>
        /// <value>The default serialization mode.</value>
        public MementoSerializationScheme DefaultSerializationScheme
        {
            get { return defaultSerializationScheme; }
            set { defaultSerializationScheme = value; }
        }

        public SerializationSchemeDelegate SerializationSchemeCallback
        {
            get { return serializationSchemeCallback; }
            set { serializationSchemeCallback = value; }
        }

        public bool DatalessItem
        {
            get { return datalessItem; }
            set { datalessItem = value; }
        }

        /// <summary>
        /// Builds a status entry with an empty client name, marking Unsaved when the item reports
        /// unsaved data and Saved otherwise.
        /// </summary>
        protected ItemStatusData DeleteNetwork(IProjectItem statusItem, ProjectItemType itemType)
        {
            return new ItemStatusData
            {
                ClientName = "",
                ItemName = statusItem.Name(),
                ItemType = itemType,
                ModStatus = statusItem.UnsavedData() ? ModificationStatus.Unsaved : ModificationStatus.Saved
            };
        }
    }
}
