using System;
using System.Collections.Generic;
using System.Linq;


using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace Project
{
    class EditorInvokerRegistryTree
    {

        const char IndexSeparator = '#';
        static readonly SeverityTraceSource ProcessStackTrace = new SeverityTraceSource("ProjectItemManager", true);

        readonly object _lock = new object();

        List<ConnectionFactoryRegistryTree> _items = new List<ConnectionFactoryRegistryTree>();



        /// <summary>
        /// Registers a project item with the manager.
        /// </summary>
        /// <param name="item">project item that plugin defines</param>
        /// <param name="serSplit">preffered serialization scheme that plugin defines</param>
        public void QuoteOptions(IProjectItem item, MementoSerializationScheme serSplit)
        {

            lock (_lock)
            {
                // Names shorter than two characters are refused, so the one-character name "#" can
                // never be registered as a parent.
                if (item.Name().Count() < 2)
                {
                    throw new InvalidOperationException(item.Name() + " is invalid name for IProjectItem");
                }

                //make sure we don't already have him.
                if (_items.Exists(q => q.Item.Name() == item.Name()))
                {
                    throw new InvalidOperationException(item.Name() + " already exists");
                }

                ProcessStackTrace.TraceEvent(TraceEventType.Information, 0, "AddProjectItem: Added {0}", item.Name());
                // Names ending in '#' get a parent entry that also holds child serializers and a
                // child default scheme; every other name gets a plain entry.
                var invoker = IsIndexedParentName(item.Name()) ? new ConnectionServiceRegistryTree(item) : new ConnectionFactoryRegistryTree(item);

                invoker.DefaultSerializationScheme = serSplit;
                _items.Add(invoker);
            }
        }


        /// <summary>
        /// Adds a serializer to the serialization list of a registered item. For an indexed parent item
        /// the serializer may be added to the list used for its child items instead.
        /// </summary>
        /// <param name="item">project item to be serialized</param>
        /// <param name="ser">serializer that will handle serialization</param>
        /// <param name="addToCustomList">if true and item is an indexed parent, adds serializer to the child serializer list</param>
        public void NavigateSolution(IProjectItem item, IMementoSerializer ser, bool addToCustomList)
        {
            lock (_lock)
            {
                var invoker = _items.Find(p => p.Item == item);

                if (invoker == null)
                    throw new InvalidOperationException(item.Name() + ": is not registered.");

                //get all serializers
                var serList = (invoker is ConnectionServiceRegistryTree) && addToCustomList ? ((invoker as ConnectionServiceRegistryTree).ChildSerializers) : invoker.Serializers;

                // Each list holds at most one serializer per scheme, and a second one for the same
                // scheme throws.
                if (serList.Any(p => p.Scheme == ser.Scheme))
                    throw new InvalidOperationException(item.Name() + ": Attempt to add duplicate serializer.");

                serList.Add(ser);
            }
        }

        /// <summary>
        /// Gets the default serialization object by name.
        /// </summary>
        /// <param name="itemName">name of object to find serializer for</param>
        /// <returns>serializer for item</returns>
        public IMementoSerializer SplitStore(string itemName)
        {
            lock (_lock)
            {
                // Lookup goes through the entries in their current order and takes the first one
                // that resolves the name, so the order set by DisposeDirectory decides which entry
                // answers.
                var invoker = _items.Find(p => p.DisconnectDialog(itemName) != null);

                if (invoker != null)
                {
                    IMementoSerializer natExpect;

                    //if we have a network service
                    var service = invoker as ConnectionServiceRegistryTree;
                    // Child serializers are used only when the entry is an indexed parent and the
                    // requested name has a character after '#'. Otherwise the entry's own list and
                    // default scheme are used.
                    if (service != null && IsIndexedInstanceName(itemName))
                    {
                        natExpect = service.ChildSerializers.FirstOrDefault(s => s.Scheme == service.ChildDefaultSerializationScheme);
                    }
                    else
                    {
                        natExpect = invoker.Serializers.FirstOrDefault(s => s.Scheme == invoker.DefaultSerializationScheme);
                    }

                    // if we found expected one
                    if (natExpect != null)
                    {
                        return natExpect;
                    }
                }

                throw new InvalidOperationException("There is no default serialization object registered for item '" + itemName + "'");
            }

        }

        public IEnumerable<IMementoSerializer> DisconnectDialog(string itemName)
        {
            lock (_lock)
            {
                var invoker = _items.Find(p => p.DisconnectDialog(itemName) != null);

                if (invoker != null)
                {
                    IEnumerable<IMementoSerializer> serList;

                    //if we have a network service
                    if ((invoker as ConnectionServiceRegistryTree) != null && IsIndexedInstanceName(itemName))
                    {
                        serList = (invoker as ConnectionServiceRegistryTree).ChildSerializers;
                    }
                    else
                    {
                        serList = invoker.Serializers;
                    }

                    // An entry with an empty list throws rather than returning an empty sequence.
                    if (serList.Any())
                        return serList.ToList();
                }

                throw new InvalidOperationException("No serializers registered for item: " + itemName);

            }
        }

        /// <summary>
        /// Allows setting of the default serialization scheme for the children of an indexed project item.
        /// </summary>
        /// <param name="item">item to find and set default serializer for</param>
        /// <param name="serSplit">preffered serializer.Scheme</param>
        /// <exception cref="InvalidOperationException">item is not registered, or if attempt is made to a
        /// non-indexed project item</exception>
        public void SortForm(IProjectItem item, MementoSerializationScheme serSplit)
        {
            lock (_lock)
            {

                // The name is checked first, so a non-indexed item gets a different message from
                // an indexed item that is not registered.
                if (IsIndexedParentName(item.Name()) == true)
                {
                    ConnectionServiceRegistryTree parent = _items.Find(q => q.Item == item) as ConnectionServiceRegistryTree;
                    if (parent == null)
                        throw new InvalidOperationException(item.Name() + ": is not registered or is not indexed parent");

                    parent.ChildDefaultSerializationScheme = serSplit;

                    return;
                }

                throw new InvalidOperationException("Cannot set indexed item default serialization on non-indexing item " + item.Name());
            }

        }


        /// <summary>
        /// Issues an indexed project item request to the registered indexed parent of the item.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="parentVersion"></param>
        public void LoadWindow(IProjectItem item, OptionsRegistryTree parentVersion)
        {

            // The trace is written before the lock is taken, so it is logged even when the request
            // later throws.
            ProcessStackTrace.TraceEvent(TraceEventType.Information, 0, "CreateIndexedProjectItemRequest: {0} => {1}", item.Name(), parentVersion);

            lock (_lock)
            {
                string parentName = "";
                int index = 0;

                //"calculated-item-group#3" => "calculated-item-group#", and 3
                if (TryGetIndexedItemNameAndIndex(item, out parentName, out index) == false)
                {
                    throw new InvalidOperationException("Bad indexed project item name " + item.Name());
                }

                //try to find the parent
                var parent = _items.OfType<ConnectionServiceRegistryTree>().ToList().Find(p => p.Item.Name() == parentName);

                if (parent != null)
                {
                    // The request is passed to the parent entry with the item and the requested
                    // version.
                    parent.QuoteSymbol(new ConfigCollectionRegistryTree() { RequestedItem = item, ItemRequestType = parentVersion });

                    return;
                }

                //if we get here, we don't know the parent of the requested item
                throw new InvalidOperationException("Non-existent indexed project item parent name " + parentName);
            }
        }


        public IProjectItem QuoteSymbol(string itemName)
        {
            lock (_lock)
            {
                // Returns the first entry in list order that resolves the name, or null instead of
                // throwing.
                foreach (var invoker in _items)
                {
                    var item = invoker.DisconnectDialog(itemName);
                    if (item != null)
                    {
                        return item;
                    }
                }

                return null;
            }
        }

        public void RebuildImage()
        {
            lock (_lock)
            {
                _items.OfType<ConnectionServiceRegistryTree>().ToList().ForEach(s => s.RebuildImage());
            }
        }

        public List<ItemStatusData> ResolveDockingPane()
        {
            // A new list is filled under the lock and returned after it is released, so callers
            // can enumerate it without holding the lock.
            var statusList = new List<ItemStatusData>();

            lock (_lock)
            {
                _items.ForEach(p => statusList.AddRange(p.SortForm()));
            }

            return statusList;
        }

        /// <summary>
        /// returns all the project item names.
        /// </summary>
        /// <returns>All Items</returns>
        public IEnumerable<string> ExtractBuilder()
        {
            // Names come back in the current item order.
            List<ItemStatusData> statusList = ResolveDockingPane();
            return statusList.ConvertAll<string>(q => q.ItemName);
        }

        /// <summary>
        /// Reorders the project items to match the supplied order. Items are processed in the order requested
        /// and if there are still items left, they are appended to the end of the list.
        /// </summary>
        /// <param name="itemName">list of all project item names in new order</param>
        public void DisposeDirectory(IEnumerable<string> itemName)
        {
            lock (_lock)
            {
                // match all project items in the list to a project item in our list we know about.
                List<ConnectionFactoryRegistryTree> ordered = new List<ConnectionFactoryRegistryTree>();
                // Requested names that are not registered are logged and skipped, not added.
                foreach (string s in itemName)
                {
                    var found = _items.Find(p => p.Item.Name() == s);
                    if (found != null)
                    {
                        if (!ordered.Contains(found))
                            ordered.Add(found);
                    }
                    else
                    {
                        ProcessStackTrace.TraceEvent(TraceEventType.Warning, 0, "ReOrderProjectItemList: could not find ProjectItem {0}", s);
                        continue;
                    }
                }

                //if we are missing something, then we will just add the remaining to the end of the list.
                var remaining = _items.Except(ordered);
                if (remaining.Any())
                {
                    ProcessStackTrace.TraceEvent(TraceEventType.Warning, 0, "ReOrderProjectItemList: Adding following project items to end of list as supplied order did not include them: ");
                    foreach (var q in remaining)
                    {
                        ProcessStackTrace.TraceEvent(TraceEventType.Warning, 0, "ReOrderProjectItemList: item: {0}", q.Item.Name());
                        ordered.Add(q);
                    }
                }
                var names = ordered.ConvertAll<string>(s => s.Item.Name());
                ProcessStackTrace.TraceEvent(TraceEventType.Information, 0, "ReOrderProjectItemList: order list is now: {0}", string.Join(",", names));

                //ok we are done, so rearrange our items.
                _items = ordered;

            }
        }

        /// <summary>
        /// returns true if the project item is indexed parent, else returns false. Doesn't check rest of name
        /// for invalid characters if returns false.
        /// </summary>
        /// <param name="itemName">name of project item</param>
        /// <returns>true iff name is of an indexed parent item name</returns>
        bool IsIndexedParentName(string itemName)
        {
            // An indexed parent name has its first '#' as its last character, e.g. "group#"
            // (separator at 5, length 6). A name such as "a#b#" is not a parent, because its first
            // '#' is not at the end.
            return itemName.Any() && (itemName.Count() - 1) == (itemName.IndexOf(IndexSeparator));
        }

        /// <summary>
        /// returns true if the project item is an project item instance, else returns false
        /// by itself this isn't enough, though, as you could have a non-indexed item with a '#'
        /// in it
        /// </summary>
        /// <param name="itemName">name of project item</param>
        /// <returns>true iff name is of an indexed instance with a number after a # sign</returns>
        bool IsIndexedInstanceName(string itemName)
        {
            // True when the first '#' comes before the last character, e.g. "group#3" has '#' at 5
            // and length 7. A parent name such as "group#" fails because its separator is the last
            // character.
            return itemName.Any() && ((itemName.IndexOf(IndexSeparator) < itemName.Count() - 1));
        }

        bool TryGetIndexedItemNameAndIndex(IProjectItem element, out string parentName, out int index)
        {
            bool result = false;
            parentName = "";
            index = 0;
            int separatorPos = element.Name().IndexOf(IndexSeparator);
            // Requiring separatorPos > 0 rejects names with no '#' (-1) and names that begin with
            // '#', so the parent part is never empty.
            if (separatorPos > 0 && separatorPos < element.Name().Count())
            {
                // The parent name keeps the trailing '#' so that it matches a registered parent,
                // e.g. "calculated-item-group#3" gives "calculated-item-group#" and index 3.
                parentName = element.Name().Substring(0, separatorPos + 1);
                string indexText = element.Name().Substring(separatorPos + 1);
                result = int.TryParse(indexText, out index);
                // A failed parse leaves index at 0, so this one check rejects non-numeric text, an
                // empty suffix, zero and negative numbers.
                if (index < 1)
                {
                    ProcessStackTrace.TraceEvent(TraceEventType.Error, 0, "GetIndexedItemNameAndIndex: item name must contain a valid number string after '#' character, or resulting parsed index must be greater that zero.");
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the default serialization callback for item.
        /// </summary>
        /// <param name="item"></param>
        /// <returns>non-null SerializationSchemeDelegate callback if has set one, else returns null</returns>
        public SerializationSchemeDelegate HideMethod(IProjectItem item)
        {
            lock (_lock)
            {

                // The entry is found by name here, while CheckMenuItem finds it by reference. A
                // callback is therefore returned for any item that resolves to a registered entry.
                var invoker = _items.Find(q => q.DisconnectDialog(item.Name()) != null);
                if (invoker != null)
                {
                    if (invoker.SerializationSchemeCallback != null)
                    {
                        return invoker.SerializationSchemeCallback;
                    }
                }
                return null;

            }

        }

        /// <summary>
        /// add callback for requesting serialization scheme.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="callback"></param>
        /// <exception cref="InvalidOperationException">if item doesn't exist</exception>
        public void CheckMenuItem(IProjectItem item, SerializationSchemeDelegate callback)
        {
            lock (_lock)
            {

                // Setting a callback replaces any earlier one, and passing null clears it.
                var invoker = _items.Find(q => q.Item == item);
                if (invoker != null)
                {
                    invoker.SerializationSchemeCallback = callback;
                }
                else
                {
                    throw new InvalidOperationException("Cannot find a registered project item to add serialization callback to.");
                }

            }

        }

    }
}
