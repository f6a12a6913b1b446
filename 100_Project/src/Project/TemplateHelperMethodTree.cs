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
    /// A Factory and manager for IProjectItems
    /// </summary>
    class TemplateHelperMethodTree
    {
        /// <summary>
        /// A name ending in this character marks an indexed parent, such as "Test#"; a name with
        /// text after it marks a child, such as "Test#3", whose index follows the character.
        /// </summary>
        private const char IndexSeparator = '#';
        /// <summary>
        /// Every access to the item list goes through this lock, because ReduceAddin replaces the
        /// whole list rather than editing it.
        /// </summary>
        private readonly object syncRoot = new object();
        /// <summary>
        /// The list order is the load order, and ReduceAddin is what sets it.
        /// </summary>
        private List<ClientStackMethodTree> items = new List<ClientStackMethodTree>();

        public TemplateHelperMethodTree()
        {
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ProjectItemManager", SourceLevels.Warning);

        /// <summary>
        /// Add the project item if it is not already added.
        /// </summary>
        /// <param name="item">Project item to be added.</param>
        /// <param name="defaultSerializationScheme">The project item default serialization scheme.</param>
        /// <param name="isDatalessItem">Nominates the item as a dataless item</param>
        /// <exception cref="InvalidOperationException">The project item already exists.</exception>
        public void SelectDockingPane(IProjectItem item, MementoSerializationScheme defaultSerializationScheme, bool isDatalessItem = false)
        {
            lock (syncRoot)
            {
                // Names shorter than two characters are rejected, so a bare separator "#" can
                // never be registered as a parent.
                if (item.Name().Count() < 2)
                    throw new InvalidOperationException(item.Name() + " is invalid name for IProjectItem");

                // Duplicates are found by name rather than by reference, so two distinct items
                // sharing a name still count as one.
                if (items.Exists(q => q.Item.Name() == item.Name()))
                    throw new InvalidOperationException(item.Name() + " already exists");

                // add project item
                trace.TraceEvent(TraceEventType.Information, 0, "AddProjectItem: Added {0}", item.Name());
                // Only parent names get the indexed entry type, which holds the separate child
                // serializers and child default scheme.
                ClientStackMethodTree entry = IsIndexedParentName(item.Name()) ? new TextFileQueueMethodTree(item) : new ClientStackMethodTree(item);
                entry.DefaultSerializationScheme = defaultSerializationScheme;
                if (isDatalessItem)
                    entry.DatalessItem = true;

                items.Add(entry);
            }
        }

        /// <summary>
        /// Add a serializer to be associated with the project item.
        /// </summary>
        /// <param name="item">Project Iterm to which to add the serializer.</param>
        /// <param name="serializer">Serializer that is to be associated with the projec titem.</param>
        /// <param name="isDatafulData">If <c>true</c>, the serializer is added to the child serializers of an indexed item.</param>
        /// <exception cref="InvalidOperationException">Project item not registered, or a serializer with the same scheme is already associated with the project item.</exception>
        public void AllocateBookmark(IProjectItem item, IMementoSerializer serializer, bool isDatafulData)
        {
            lock (syncRoot)
            {
                // Lookup here is by reference, so an item that is only equal in name does not
                // match.
                ClientStackMethodTree entry = items.Find(q => q.Item == item);
                if (entry == null)
                    throw new InvalidOperationException(item.Name() + ": is not registered.");

                List<IMementoSerializer> serializers;
                // When the flag is set on a non-indexed entry it is ignored, and the serializer
                // goes into the ordinary list.
                if (entry is TextFileQueueMethodTree && isDatafulData)
                    serializers = (entry as TextFileQueueMethodTree).ChildSerializers;
                else
                    serializers = entry.Serializers;

                // Only one serializer is allowed per scheme in each list, which keeps the
                // default-scheme lookup unambiguous.
                if (serializers.Any(q => q.Scheme == serializer.Scheme))
                    throw new InvalidOperationException(item.Name() + ": Attempt to add duplicate serializer.");
                serializers.Add(serializer);
            }
        }

        /// <summary>
        /// Gets the serializer for the specified serialization scheme, for the given item.
        /// </summary>
        /// <param name="itemName">Name of the item.</param>
        /// <returns>IMementoSerializer</returns>
        /// <exception cref="InvalidOperationException">No serializer found meeting default serialization scheme condition.</exception>
        public IMementoSerializer DisconnectBitmap(string itemName)
        {
            lock (syncRoot)
            {
                // The entry's own lookup also resolves child names, so a name like "Test#2" finds
                // its parent entry.
                ClientStackMethodTree entry = items.Find(q => q.DisableDirectory(itemName) != null);

                if (entry != null)
                {
                    IMementoSerializer serializer;
                    // A child name uses the child default scheme, while the parent name itself
                    // uses the entry's default scheme.
                    if (entry is TextFileQueueMethodTree && IsIndexedChildName(itemName))
                    {
                        TextFileQueueMethodTree tmp = entry as TextFileQueueMethodTree;
                        serializer = tmp.ChildSerializers.FirstOrDefault(q => q.Scheme == tmp.ChildDefaultSerializationScheme);
                    }
                    else
                        serializer = entry.Serializers.FirstOrDefault(q => q.Scheme == entry.DefaultSerializationScheme);

                    if (serializer != null)
                        return serializer;
                }
                // This is reached both when no entry is found and when no serializer matches the
                // default scheme.
                throw new InvalidOperationException("There is no default serialization object registered for item '" + itemName + "'");
            }
        }

        /// <summary>
        /// Gets the serializers for the specified item
        /// </summary>
        /// <param name="itemName">Name of the item.</param>
        /// <returns>IEnumerable{IMementoSerializer}.</returns>
        /// <exception cref="InvalidOperationException">No serializers registered for the item.</exception>
        public IEnumerable<IMementoSerializer> OrderToolbar(string itemName)
        {
            lock (syncRoot)
            {
                ClientStackMethodTree item = items.Find(q => q.DisableDirectory(itemName) != null);

                if (item != null)
                {
                    IEnumerable<IMementoSerializer> result;
                    // A child name returns the child serializers, so an empty child list throws
                    // even when the parent has serializers.
                    if (item is TextFileQueueMethodTree && IsIndexedChildName(itemName))
                        result = (item as TextFileQueueMethodTree).ChildSerializers;
                    else
                        result = item.Serializers;
                    if (result.Any())
                        return result.ToList();
                }
                throw new InvalidOperationException("No serializers registered for item: " + itemName);
            }
        }

        /// <summary>
        /// Sets the serialization scheme for the given project item name.
        /// </summary>
        /// <param name="item">Project item to which to set the serialization scheme.</param>
        /// <param name="scheme">New value for the serialization scheme.</param>
        /// <exception cref="InvalidOperationException">You can only set the child serialization scheme on an item with child data.</exception>
        /// <exception cref="InvalidOperationException">Item is not registered or is not an indexed parent.</exception>
        public void CopyConnection(IProjectItem item, MementoSerializationScheme scheme)
        {
            lock (syncRoot)
            {
                // The name check runs first, so a name without a trailing separator fails before
                // any lookup is done.
                if (IsIndexedParentName(item.Name()) == false)
                    throw new InvalidOperationException("Cannot set indexed item default serialization on non-indexing item " +
                                                        item.Name());

                TextFileQueueMethodTree entry = items.Find(q => q.Item == item) as TextFileQueueMethodTree;

                if (entry == null)
                    throw new InvalidOperationException(item.Name() + ": is not registered or is not indexed parent");

                entry.ChildDefaultSerializationScheme = scheme;
            }
        }

        /// <summary>
        /// Requests the item.
        /// </summary>
        /// <param name="item">The item, by name, also includes the full index in the item name too.</param>
        /// <param name="itemRequestType">The request parameters.</param>
        public void JoinView(IProjectItem item, RequestType itemRequestType)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "CreateIndexedProjectItemRequest: {0} => {1}", item.Name(), itemRequestType);

            lock (syncRoot)
            {
                int index = 0;
                string parentName = "";
                // A name such as "Test#3" splits into parent "Test#" and index 3; an index of
                // zero, a negative one, or one that is not a number is rejected.
                if (TryGetIndexedItemNameAndIndex(item, out parentName, out index) == false)
                    throw new InvalidOperationException("Bad indexed project item name " + item.Name());

                TextFileQueueMethodTree parent =
                    items.OfType<TextFileQueueMethodTree>().ToList().Find(q => q.Item.Name() == parentName);
                if (parent == null)
                    throw new InvalidOperationException("Non-existent indexed project item parent name " + parentName);

                // The request is handed to the parent entry, which carries the requested child
                // item and the request type.
                parent.CleanClient(new ConnectionConverterMethodTree { RequestedItem = item, ItemRequestType = itemRequestType });
            }
        }
        /// <summary>
        /// Finds the specified project item.
        /// </summary>
        /// <param name="itemName">The item, by name, also includes the full index in the item name too.</param>
        /// <param name="container">The record container that contains the project item.</param>
        /// <returns>The first such item found, otherwise <c>null</c>.</returns>
        public IProjectItem DisableDirectory(string itemName, out ClientStackMethodTree container)
        {
            lock (syncRoot)
            {
                foreach (ClientStackMethodTree item in items)
                {
                    IProjectItem result = item.DisableDirectory(itemName);
                    if (result != null)
                    {
                        container = item;
                        return result;
                    }
                }
            }
            // The out value is set only after the lock is released, and only when no entry
            // matched.
            container = null;
            return null;
        }

        /// <summary>
        /// Finds the specified project item.
        /// </summary>
        /// <param name="itemName">The project item name.</param>
        /// <returns>The first such item found, otherwise <c>null</c>.</returns>
        public IProjectItem DisableDirectory(string itemName)
        {
            ClientStackMethodTree containter;
            return DisableDirectory(itemName, out containter);
        }

        /// <summary>
        /// Save all project items.
        /// </summary>
        public void AllocateStore()
        {
            lock (syncRoot)
            {
                // Only indexed parent entries are asked to save here; plain entries are not
                // touched by this call.
                items.OfType<TextFileQueueMethodTree>().ToList().ForEach(q => q.ListStream());
            }
        }

        /// <summary>
        /// Get unsaved project items data.
        /// </summary>
        public List<ItemStatusData> CleanClient()
        {
            List<ItemStatusData> result = new List<ItemStatusData>();
            lock (syncRoot)
            {
                // Results keep the registry order, so callers see items in load order.
                items.ForEach(item => result.AddRange(item.AllocateStore()));
            }
            return result;
        }

        /// <summary>
        /// Sets the serialization callback.
        /// </summary>
        /// <param name="item">The project item name.</param>
        /// <param name="callback">The callback.</param>
        /// <exception cref="System.InvalidOperationException">Cannot find a registered project item to add serialization callback to.</exception>
        public void ListStream(IProjectItem item, SerializationSchemeDelegate callback)
        {
            lock (syncRoot)
            {
                ClientStackMethodTree entry = items.Find(q => q.Item == item);
                if (entry != null)
                    entry.SerializationSchemeCallback = callback;
                else
                    throw new InvalidOperationException("Cannot find a registered project item to add serialization callback to.");
            }
        }

        /// <summary>
        /// Gets the serialization callback.
        /// </summary>
        /// <param name="item">The project item name.</param>
        /// <returns>SerializationSchemeDelegate.</returns>
        public SerializationSchemeDelegate CloneOutline(IProjectItem item)
        {
            lock (syncRoot)
            {
                // Unlike the setter, this resolves by name through each entry, so a child item
                // returns its parent's callback.
                ClientStackMethodTree entry = items.Find(q => q.DisableDirectory(item.Name()) != null);
                return entry != null ? entry.SerializationSchemeCallback : null;
            }
        }

        /// <summary>
        /// Get a list of registered project item names.
        /// </summary>
        public IEnumerable<string> OrderMenu()
        {
            // The names come from the status data, so any extra names that data reports are
            // included.
            return CleanClient().ConvertAll(q => q.ItemName);
        }

        /// <summary>
        /// Sets the order of the project items.
        /// </summary>
        /// <param name="itemNames">The enumerable list of item names.</param>
        public void ReduceAddin(IEnumerable<string> itemNames)
        {
            lock (syncRoot)
            {
                // Items missing from the given list are dropped from the registry, not kept at the
                // end.
                List<ClientStackMethodTree> newItems = new List<ClientStackMethodTree>();

                foreach (string itemName in itemNames.ToList())
                {
                    ClientStackMethodTree item = items.Find(q => q.Item.Name().Equals(itemName));
                    if (item != null)
                    {
                        // Only the first occurrence of a duplicate name counts; later ones are
                        // logged and asserted.
                        if (newItems.FirstOrDefault(q => q.Item.Name().Equals(itemName)) == null)
                        {
                            newItems.Add(item);
                        }
                        else
                        {
                            trace.TraceEvent(TraceEventType.Error, 0, "ApplyProjectItemOrderList: name \"{0}\" appears more than once in load order list!", itemName);
                            PriroraAssert.Assert(false, "Cannot have duplicate items in load order list.");
                        }
                    }
                    else
                    {
                        // Unknown names are only logged, so a stale order list still applies to
                        // the names it does match.
                        trace.TraceEvent(TraceEventType.Error, 0, "ApplyProjectItemOrderList: could not find a registered ProjectItem for name \"{0}\"", itemName);
                    }
                }

                IEnumerable<string> sameItems = newItems.ConvertAll(q => q.Item.Name());

                trace.TraceEvent(TraceEventType.Information, 0, "ApplyProjectItemOrderList: order list is now: [{0}]", string.Join(",", sameItems));

                items = newItems;
            }
        }

        private bool IsIndexedParentName(string itemName)
        {
            // This is true only when the single separator is the last character, as in "Test#", or
            // the first one found is last.
            return itemName.Length > 0 && (itemName.Length - 1) == itemName.IndexOf(IndexSeparator);
        }

        private bool IsIndexedChildName(string itemName)
        {
            // This is also true when there is no separator at all, because IndexOf returns -1,
            // which is below any last position.
            return itemName.Length > 0 && itemName.IndexOf(IndexSeparator) < (itemName.Length - 1);
        }

        private bool TryGetIndexedItemNameAndIndex(IProjectItem item, out string parentName, out int index)
        {
            bool handle = false;
            parentName = "";
            index = 0;
            int indexPos = item.Name().IndexOf(IndexSeparator);
            // A separator in the first position gives an empty prefix and is rejected; the upper
            // bound is always met once a separator is found.
            if (indexPos > 0 && indexPos < item.Name().Count())
            {
                // The parent name keeps the separator, so it matches names registered like
                // "Test#".
                parentName = item.Name().Substring(0, indexPos + 1);
                handle = int.TryParse(item.Name().Substring(indexPos + 1), out index);
                // A failed parse leaves the index at 0, so this check also catches text that is
                // not a number.
                if (index < 1)
                {
                    trace.TraceEvent(TraceEventType.Error, 0,
                        "GetIndexedItemNameAndIndex: item name must contain a valid number string after '#' character, or resulting parsed index must be greater that zero.");
                    handle = false;
                }
            }
            return handle;
        }
    }
}
