/*
 * Keeps a lock-guarded, ordered registry of project items, each wrapped with its serializers,
 * default serialization scheme and optional scheme callback. Names ending in '#' register indexing
 * parents that also carry child serializers and a child default scheme, and names like "Foo#3" are
 * indexed children resolved against the parent "Foo#". Items are registered first and then given
 * serializers, defaults and callbacks by reference identity. Name lookups ask each wrapper's
 * DisableRegistry in registry order and take the first hit, and that order can be replaced by an
 * explicit name list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.ProjectLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace Project
{
    internal class TemplateHelperMemoryResolver
    {
        private const Char IndexSeparator = '#';

        /// <summary>
        /// Guards registeredItems; every public member that reads or changes the list takes it, and
        /// FindCondition swaps the list object itself under the same lock.
        /// </summary>
        private readonly Object syncRoot = new Object();

        /// <summary>
        /// Order is meaningful: name lookups take the first wrapper that resolves a name, and
        /// status data is gathered in this order.
        /// </summary>
        private List<MenuInvokerMemoryResolver> registeredItems = new List<MenuInvokerMemoryResolver>();

        // trace source for this controller
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ProjectItemManager", SourceLevels.Warning);

        public void CheckPath(IProjectItem item, MementoSerializationScheme scheme, Boolean dataless = false)
        {
            lock (syncRoot)
            {
                // Names shorter than two characters are refused, so a lone "#" can never register
                // as an indexing parent.
                if (item.Name().Count() < 2)
                {
                    throw new InvalidOperationException(item.Name() + " is invalid name for IProjectItem");
                }

                // Duplicates are detected by name, not by object, so two distinct items with the
                // same name are rejected.
                if (registeredItems.Exists(e => e.Item.Name() == item.Name()))
                {
                    throw new InvalidOperationException(item.Name() + " already exists");
                }

                trace.TraceEvent(TraceEventType.Information, 0, "AddProjectItem: Added {0}", item.Name());
                // The choice rests only on the name: "Foo#" gets an indexing parent wrapper, while
                // "Foo" or "Foo#3" gets a plain one.
                MenuInvokerMemoryResolver NewItem = IsIndexingItemName(item.Name()) ? new EditorHelperMemoryResolver(item) : new MenuInvokerMemoryResolver(item);

                NewItem.DefaultSerializationScheme = scheme;
                if (dataless)
                {
                    NewItem.DatalessItem = true;
                }

                registeredItems.Add(NewItem);
            }
        }

        public void ExtractComponent(IProjectItem item, IMementoSerializer serializer, Boolean forIndexedItems)
        {
            lock (syncRoot)
            {
                // Lookup is by reference, so the exact instance passed to CheckPath must be
                // supplied.
                MenuInvokerMemoryResolver Item = registeredItems.Find(e => e.Item == item);

                if (Item == null)
                {
                    throw new InvalidOperationException(item.Name() + ": is not registered.");
                }

                // Child serializers are chosen only for an indexing parent with forIndexedItems
                // set; for a plain item the flag is ignored and the item's own list is used. Each
                // list may hold at most one serializer per scheme.
                List<IMementoSerializer> Serializers = (Item is EditorHelperMemoryResolver && forIndexedItems) ? (Item as EditorHelperMemoryResolver).ChildSerializers : Item.Serializers;
                if (Serializers.Any(j => j.Scheme == serializer.Scheme))
                {
                    throw new InvalidOperationException(item.Name() + ": Attempt to add duplicate serializer.");
                }

                Serializers.Add(serializer);
            }
        }

        public IMementoSerializer ListProcess(String itemName)
        {
            lock (syncRoot)
            {
                MenuInvokerMemoryResolver Item = registeredItems.Find(i => i.DisableRegistry(itemName) != null);
                if (Item != null)
                {
                    // For a parent wrapper and an indexed name such as "Foo#3", the child list is
                    // searched for the child default scheme; otherwise the item's own list is
                    // searched for its own default. If no serializer matches, control falls
                    // through to the exception.
                    IMementoSerializer Serializer = ((Item is EditorHelperMemoryResolver) && IsIndexedItemName(itemName)) ? ((Item as EditorHelperMemoryResolver).ChildSerializers.FirstOrDefault(j => j.Scheme == ((EditorHelperMemoryResolver)Item).ChildDefaultSerializationScheme)) : Item.Serializers.FirstOrDefault(j => j.Scheme == Item.DefaultSerializationScheme);
                    if (Serializer != null)
                    {
                        return Serializer;
                    }
                }

                throw new InvalidOperationException("There is no default serialization object registered for item '" + itemName + "'");
            }
        }

        public IEnumerable<IMementoSerializer> JoinVector(String itemName)
        {
            lock (syncRoot)
            {
                MenuInvokerMemoryResolver Item = registeredItems.Find(i => i.DisableRegistry(itemName) != null);

                if (Item != null)
                {
                    // Same parent-or-child choice as ListProcess; ToList below returns a new list,
                    // so callers cannot alter the registry's serializers through it.
                    IEnumerable<IMementoSerializer> Serializers = (Item is EditorHelperMemoryResolver && IsIndexedItemName(itemName)) ? (Item as EditorHelperMemoryResolver).ChildSerializers : Item.Serializers;

                    if (Serializers.Any())
                    {
                        return Serializers.ToList();
                    }
                }

                throw new InvalidOperationException("No serializers registered for item: " + itemName);
            }
        }

        public void ListConnection(IProjectItem item, MementoSerializationScheme scheme)
        {
            lock (syncRoot)
            {
                // Only a name whose first '#' is its last character, such as "Foo#", qualifies; a
                // non-indexing name and an unregistered parent are both errors.
                if (IsIndexingItemName(item.Name()))
                {
                    EditorHelperMemoryResolver Item = registeredItems.Find(e => e.Item == item) as EditorHelperMemoryResolver;

                    if (Item == null)
                    {
                        throw new InvalidOperationException(item.Name() + ": is not registered or is not indexed parent");
                    }

                    Item.ChildDefaultSerializationScheme = scheme;
                }
                else
                {
                    throw new InvalidOperationException("Cannot set indexed item default serialization on non-indexing item " + item.Name());
                }
            }
        }

        public void RebuildControl(IProjectItem item, RequestType requestType)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "CreateIndexedProjectItemRequest: {0} => {1}", item.Name(), requestType);

            lock (syncRoot)
            {
                String ItemBaseName = "";
                Int32 Index;
                // For "Foo#3" this yields base "Foo#" and index 3; the base keeps the '#', so it
                // matches the parent's registered name exactly.
                if (GetIndexedItemNameAndIndex(item, out ItemBaseName, out Index) == false)
                {
                    throw new InvalidOperationException("Bad indexed project item name " + item.Name());
                }

                // Only indexing parents are searched, and the request is handed to that parent's
                // FindCommand while the lock is held.
                EditorHelperMemoryResolver Parent = registeredItems.OfType<EditorHelperMemoryResolver>().ToList().Find(e => e.Item.Name() == ItemBaseName);

                if (Parent == null)
                {
                    throw new InvalidOperationException("Non-existent indexed project item parent name " + ItemBaseName);
                }

                Parent.FindCommand(new ActivityTreeMemoryResolver { RequestedItem = item, ItemRequestType = requestType });
            }
        }

        public IProjectItem DisableRegistry(String itemName, out MenuInvokerMemoryResolver registeredItem)
        {
            lock (syncRoot)
            {
                // First match in registry order wins, so the order set by FindCondition decides
                // which wrapper answers a name that several could resolve.
                foreach (MenuInvokerMemoryResolver Item in registeredItems)
                {
                    IProjectItem Result = Item.DisableRegistry(itemName);
                    if (Result != null)
                    {
                        registeredItem = Item;
                        return Result;
                    }
                }

                registeredItem = null;
                return null;
            }
        }

        public IProjectItem DisableRegistry(String itemName)
        {
            MenuInvokerMemoryResolver IgnoredItem;
            return DisableRegistry(itemName, out IgnoredItem);
        }

        public void ViewPartition()
        {
            lock (syncRoot)
            {
                // Runs CheckAddin on indexing parents only; plain items are skipped.
                registeredItems.OfType<EditorHelperMemoryResolver>().ToList().ForEach(e => e.CheckAddin());
            }
        }

        public List<ItemStatusData> FindCommand()
        {
            List<ItemStatusData> Result = new List<ItemStatusData>();

            lock (syncRoot)
            {
                // Each wrapper contributes its own status entries, concatenated in registry order;
                // the lock is released before the list is returned.
                registeredItems.ForEach(e => Result.AddRange(e.ViewPartition()));
            }

            return Result;
        }

        public void CheckAddin(IProjectItem item, SerializationSchemeDelegate callback)
        {
            lock (syncRoot)
            {
                MenuInvokerMemoryResolver Item = registeredItems.Find(i => i.Item == item);
                if (Item != null)
                {
                    // Replaces any earlier callback; the item is matched by reference.
                    Item.SerializationSchemeCallback = callback;
                }
                else
                {
                    throw new InvalidOperationException("Cannot find a registered project item to add serialization callback to.");
                }
            }
        }

        public SerializationSchemeDelegate JoinMemory(IProjectItem item)
        {
            lock (syncRoot)
            {
                // Unlike CheckAddin, this resolves by name through DisableRegistry; null means
                // that no wrapper resolved the name or that it has no callback.
                MenuInvokerMemoryResolver Item = registeredItems.Find(e => e.DisableRegistry(item.Name()) != null);
                if (Item != null && Item.SerializationSchemeCallback != null)
                {
                    return Item.SerializationSchemeCallback;
                }

                return null;
            }
        }

        public IEnumerable<String> SaveView()
        {
            // Takes the lock through FindCommand and yields names in registry order, the form
            // FindCondition accepts back.
            return FindCommand().ConvertAll<String>(i => i.ItemName);
        }

        public void FindCondition(IEnumerable<String> orderList)
        {
            lock (syncRoot)
            {
                List<MenuInvokerMemoryResolver> NewList = new List<MenuInvokerMemoryResolver>();
                // Names that are not registered are logged and skipped, and any registered item
                // whose name is absent from orderList is left out of the new list.
                foreach (String Name in orderList)
                {
                    MenuInvokerMemoryResolver Registered = registeredItems.Find(i => i.Item.Name() == Name);
                    if (Registered != null)
                    {
                        NewList.Add(Registered);
                    }
                    else
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "ApplyProjectItemOrderList: could not find a registered ProjectItem for name \"{0}\"", Name);
                    }
                }

                List<String> ListOrderForLog = NewList.ConvertAll<String>(i => i.Item.Name());
                trace.TraceEvent(TraceEventType.Information, 0, "ApplyProjectItemOrderList: order list is now: [{0}]", String.Join(",", ListOrderForLog));
                registeredItems = NewList;
            }
        }

        private Boolean IsIndexingItemName(String itemName)
        {
            // True when the first '#' is the final character: "Foo#" gives IndexOf 3, equal to
            // length 4 minus 1, while "A#B#" gives 1 against 3 and is false.
            return itemName.Any() && itemName.Count() - 1 == itemName.IndexOf(IndexSeparator);
        }

        private Boolean IsIndexedItemName(String itemName)
        {
            // For "Foo#3", the '#' at 3 precedes the last position 4, so the result is true; for
            // "Foo#", 3 is not below 3, so it is false.
            return itemName.Any() && itemName.IndexOf(IndexSeparator) < itemName.Count() - 1;
        }

        private Boolean GetIndexedItemNameAndIndex(IProjectItem item, out String baseName, out Int32 index)
        {
            Boolean Result = false;

            baseName = "";
            index = 0;

            // Index > 0 rejects names that start with '#' or lack it; the upper bound always holds
            // once the separator is found.
            Int32 Index = item.Name().IndexOf(IndexSeparator);
            if (Index > 0 && Index < item.Name().Count())
            {
                baseName = item.Name().Substring(0, Index + 1);
                // Everything after the separator must parse as an integer, so "Foo#" (empty
                // suffix) and "Foo#x" fail.
                Result = Int32.TryParse(item.Name().Substring(Index + 1), out index);
                // A failed parse leaves index at 0, so unparsable suffixes are logged here too;
                // "Foo#0" and negative suffixes parse but are rejected.
                if (index < 1)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "GetIndexedItemNameAndIndex: item name must contain a valid number string after '#' character, or resulting parsed index must be greater that zero.");
                    Result = false;
                }
            }

            return Result;
        }
    }
}
