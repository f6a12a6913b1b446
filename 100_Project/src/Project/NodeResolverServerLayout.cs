/*
 * Exposes a project item by name and reports its status; the subclass also keeps a list of
 * committed child items and a queue of pending add or remove requests for children. Name lookups
 * check the parent first, then committed children, then queued requests. SortReference checks each
 * request and queues it, letting a request of a different type for a name already queued replace
 * the earlier one. CleanAddin then applies the queue to the child list, empties the queue and
 * sorts the children by name. DisableWindow lists status entries, where a queued request replaces
 * the committed entry for the same name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
    class ReferenceEditorServerLayout
    {
        public IProjectItem RequestedItem { get; set; }
        public RegistryTypeServerLayout ItemRequestType { get; set; }

        public override string ToString()
        {
            // Gives "name:type"; the trace message in SortReference prints a request through this.
            return RequestedItem.Name() + ":" + ItemRequestType;
        }
    }

    class NodeResolverServerLayout
    {
        public NodeResolverServerLayout(IProjectItem item)
        {
            Item = item;
            Serializers = new List<IMementoSerializer>();
        }

        public IProjectItem Item { get; private set; }

        /// <summary>
        /// Matches only the exact name of Item; any other request, including a child's name, yields
        /// null.
        /// </summary>
        public virtual IProjectItem GenerateDockingPane(string request)
        {
            return Item.Name() == request ? Item : null;
        }

        public virtual IEnumerable<ItemStatusData> DisableWindow()
        {
            List<ItemStatusData> res = new List<ItemStatusData>();
            // The base layout always reports exactly one entry, for Item itself, typed syncObject.
            res.Add(ExitActivator(Item, ProjectItemType.syncObject));
            return res;
        }

        public List<IMementoSerializer> Serializers { get; set; }
        public MementoSerializationScheme DefaultSerializationScheme { get; set; }
        public SerializationSchemeDelegate SerializationSchemeCallback { get; set; }

        protected ItemStatusData ExitActivator(IProjectItem item, ProjectItemType binary)
        {
            ItemStatusData state = new ItemStatusData();
            state.ClientName = "";
            state.ItemName = item.Name();
            state.ItemType = binary;
            // Edited if the item has unsaved data, otherwise Unmodified; queued requests are not
            // taken into account here.
            state.ModStatus = item.UnsavedData() ? ModificationStatus.Edited : ModificationStatus.Unmodified;
            return state;
        }
	}

    class SelectionLayoutServerLayout: NodeResolverServerLayout
    {
		private static readonly SeverityTraceSource Log = new SeverityTraceSource("IndexingItemData", true);  

        public SelectionLayoutServerLayout(IProjectItem item): base(item)
        {
            cachedItems = new List<IProjectItem>();
            m_requests = new List<ReferenceEditorServerLayout>();
            ChildSerializers = new List<IMementoSerializer>();
        }

        public List<IMementoSerializer> ChildSerializers { get; set; }
        public MementoSerializationScheme ChildDefaultSerializationScheme { get; set; }

        /// <summary>
        /// The order matters: a child with a queued removal is still committed, so it resolves
        /// through cachedItems until CleanAddin runs, and a queued add resolves through m_requests
        /// before it is committed.
        /// </summary>
        public override IProjectItem GenerateDockingPane(string request)
        {
            if (request == Item.Name())
                return Item;

            IProjectItem item = cachedItems.FirstOrDefault(i => i.Name() == request);
            if (item != null)
                return item;

            ReferenceEditorServerLayout r = m_requests.FirstOrDefault(i => i.RequestedItem.Name() == request);
            if (r == null)
                return null;

            return r.RequestedItem;
        }

        public void SortReference(ReferenceEditorServerLayout request)
        {
			Log.TraceEvent(TraceEventType.Information, 0, "CreateRequest called with {0}", request);
            // This check runs before any lookup, so a mismatched request throws and leaves both
            // lists unchanged.
            if (request.RequestedItem.DataMajorVersion() != Item.DataMajorVersion())
                throw new InvalidOperationException("Indexed child item cannot have different Major data version to parent.");
            // Find a request matching these criteria            
            ReferenceEditorServerLayout r = m_requests.Find(i => i.RequestedItem.Name() == request.RequestedItem.Name());
            // Find an existing item that matches
            IProjectItem item = cachedItems.FirstOrDefault(i => i.Name() == request.RequestedItem.Name());

            // With no queued request for this name, a request of any type other than
            // syncObjectCache or stateItemData is dropped without a log entry.
            if (r == null)
            {
                // syncObjectCache is queued only if the child is already committed; for example, a
                // removal of "B" when only "A" is cached is logged as an error and dropped.
                if (request.ItemRequestType == RegistryTypeServerLayout.syncObjectCache)
                {
                    if (item != null)
                    {
                        m_requests.Add(request);
                    }
                    else
                    {
                        Log.TraceEvent(TraceEventType.Error, 0, "Cannot request to remove item {0} that does not exist.", request.RequestedItem.Name());
                        return;
                    }
                }
                else if (request.ItemRequestType == RegistryTypeServerLayout.stateItemData)
                {
                    // stateItemData is queued only if no child with that name is committed yet.
                    if (item == null)
                    {
                        m_requests.Add(request);
                    }
                    else
                    {
                        Log.TraceEvent(TraceEventType.Error, 0, "Cannot request to add item {0} that already exists", request.RequestedItem.Name());
                        return;
                    }
                }
            }
            else
            {
                // A second request of the same type for the same name is logged and ignored, so
                // the queue keeps the first one.
                if (r.ItemRequestType == request.ItemRequestType)
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "Cannot add duplicate request {0} for {1}", request.ItemRequestType, request.RequestedItem.Name());
                    return; // Ignore
                }
                else
                {
                    // An opposite request for the same name cancels the earlier one and takes its
                    // place, so at most one request per name is ever queued.
                    m_requests.Remove(r);
                    m_requests.Add(request);
                }
            }
        }

        public void CleanAddin()
        {
            // Requests are applied in queue order, and the queue holds at most one request per
            // name.
            foreach (ReferenceEditorServerLayout t in m_requests)
            {
                if (t.ItemRequestType == RegistryTypeServerLayout.syncObjectCache)
                {
                    // The flag is cleared before the item leaves the list, so the removed item no
                    // longer reports unsaved data.
                    t.RequestedItem.ClearUnsavedDataFlag();
                    cachedItems.Remove(t.RequestedItem);
                }
                else
                {
                    // An add that replaced a pending removal of a cached item replaces that item.
                    cachedItems.RemoveAll(i => i.Name() == t.RequestedItem.Name());
                    cachedItems.Add(t.RequestedItem);
                }
            }
            // Emptying the queue commits the changes; after this, lookups and status depend on
            // cachedItems alone.
            m_requests.Clear();
            // Builds a new list sorted by name with the OptionsScopeServerLayout.Instance
            // comparer, so the field is reassigned rather than sorted in place.
            cachedItems = cachedItems.OrderBy(InsertSymbol, OptionsScopeServerLayout.Instance).ToList();
        }

        public override IEnumerable<ItemStatusData> DisableWindow()
        {
            List<ItemStatusData> items = new List<ItemStatusData>();
            items.Add(ExitActivator(Item, ProjectItemType.aggregateItem));

            // Each committed child gets an entry typed childItem, after the parent's aggregateItem
            // entry.
            cachedItems.ToList().ForEach(delegate(IProjectItem i)
            {
                items.Add(ExitActivator(i, ProjectItemType.childItem));
            });

            foreach (ReferenceEditorServerLayout rq in m_requests)
            {
                // A queued request replaces the committed entry with the same name; for example,
                // child "A" with a queued removal ends up with one entry for "A" marked Removed,
                // moved to the end of the list.
                ItemStatusData d = items.Find(i => i.ItemName == rq.RequestedItem.Name());
                if (d != null)
                    items.Remove(d);
                items.Add(
                new ItemStatusData()
                {
                    ClientName = "",
                    ItemName = rq.RequestedItem.Name(),
                    ItemType = ProjectItemType.childItem,
                    ModStatus = AttachNode(rq.ItemRequestType)
                });
            }

            return items;
        }

        /// <summary>
        /// Converts a request type to a status: stateItemData is Added, and every other value is
        /// Removed.
        /// </summary>
        private ModificationStatus AttachNode(RegistryTypeServerLayout request)
        {
            switch (request)
            {
                case RegistryTypeServerLayout.stateItemData:
                    return ModificationStatus.Added;
                default:
                    return ModificationStatus.Removed;
            }
        }

        private static string InsertSymbol(IProjectItem item)
        {
            return item.Name();
        }

        /// <summary>
        /// This field is not readonly because CleanAddin assigns it a newly sorted list.
        /// </summary>
        List<IProjectItem> cachedItems;
        private readonly List<ReferenceEditorServerLayout> m_requests;
    }
}
