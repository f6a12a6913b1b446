/*
 * Keeps a lock-guarded registry of project items, each wrapped in an entry that holds its
 * serializers, default scheme and an optional scheme callback. Items whose name ends at its first
 * '#' are registered as indexed parents, which also hold a child serializer list and child default
 * scheme for numbered names such as "Test#3". Callers register an item first, then add serializers
 * per scheme, then look serializers up by item name, resolved through whichever entry reports that
 * name. Registry order matters: searches return the first matching entry, status collection
 * follows that order, and DetachWindow rebuilds it.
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
    internal class TreeNodeQueueConditionSet
    {
        /// <summary>
        /// Splits a parent name such as "Test#" from a child index, as in "Test#3".
        /// </summary>
        const char IndexSeparator = '#';
        /// <summary>
        /// Guards registeredItems; every read and write of the list happens inside this lock.
        /// </summary>
        private readonly object syncLock = new object();
        /// <summary>
        /// Not readonly because DetachWindow swaps in a reordered list; until then the order is
        /// registration order.
        /// </summary>
        private List<DiskOptionsConditionSet> registeredItems = new List<DiskOptionsConditionSet>();

        public TreeNodeQueueConditionSet()
        {

        }
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("ProjectItemManager", SourceLevels.Warning);

        /// <summary>
        /// Registers an item under a unique name of at least two characters and throws
        /// InvalidOperationException otherwise; the dataless flag only marks the new entry.
        /// </summary>
        public void OpenIcon(IProjectItem item, MementoSerializationScheme defaultScheme, bool dataless = false)
        {
            lock (syncLock)
            {

                // Count() here counts characters, so an empty or one-character name is rejected.
                if (item.Name().Count() < 2)
                {
                    throw new InvalidOperationException(item.Name() + " is invalid name for IProjectItem");
                }

                // Uniqueness is checked by name string, while GenerateToolbar and ViewDialog later
                // find the entry by instance.
                if (registeredItems.Exists(delegate(DiskOptionsConditionSet registered) { return registered.Item.Name() == item.Name(); }))
                {
                    throw new InvalidOperationException(item.Name() + " already exists");
                }

                traceSource.TraceEvent(TraceEventType.Information, 0, "AddProjectItem: Added {0}", item.Name());

                // "Test#" gets the parent entry subtype with child lists; "Test#3" or "Notes" gets
                // a plain entry.
                var entry = IsIndexedParentName(item.Name()) ? new ActivatorSerializerConditionSet(item) : new DiskOptionsConditionSet(item);

                entry.DefaultSerializationScheme = defaultScheme;
                if (dataless)
                {
                    entry.DatalessItem = true;
                }
                registeredItems.Add(entry);
            }
        }

        /// <summary>
        /// Adds a serializer to the entry of the same registered instance; forIndexedChildren
        /// selects the child list only when the entry is an indexed parent, otherwise the entry's
        /// own list is used.
        /// </summary>
        public void GenerateToolbar(IProjectItem item, IMementoSerializer serializer, bool forIndexedChildren)
        {
            lock (syncLock)
            {
                var entry = registeredItems.Find(delegate(DiskOptionsConditionSet registered) { return registered.Item == item; });

                if (entry == null)
                {
                    throw new InvalidOperationException(item.Name() + ": is not registered.");
                }

                List<IMementoSerializer> serializers;
                if (entry is ActivatorSerializerConditionSet & forIndexedChildren)
                {
                    serializers = (entry as ActivatorSerializerConditionSet).ChildSerializers;
                }
                else
                {
                    serializers = entry.Serializers;
                }
                
                // Each list allows one serializer per scheme; the same scheme may still appear
                // once in a parent's own list and once in its child list.
                if (serializers.Any(delegate(IMementoSerializer existing) { return existing.Scheme == serializer.Scheme; }))
                {
                    throw new InvalidOperationException(item.Name() + ": Attempt to add duplicate serializer.");
                }

                serializers.Add(serializer);
            }
        }

        /// <summary>
        /// Returns the serializer whose scheme equals the applicable default, or throws when no
        /// entry reports the name or none of its serializers matches that default.
        /// </summary>
        public IMementoSerializer InsertBuilder(string itemName)
        {
            lock (syncLock)
            {
                var entry = registeredItems.Find(delegate(DiskOptionsConditionSet registered) { return registered.SearchProject(itemName) != null; });
                if (entry != null)
                {
                    IMementoSerializer serializer;
                    // Child names use ChildDefaultSerializationScheme, which only ResolveSymbol
                    // sets.
                    if (entry is ActivatorSerializerConditionSet && IsIndexedChildName(itemName))
                    {
                        serializer = (entry as ActivatorSerializerConditionSet).ChildSerializers.FirstOrDefault(delegate(IMementoSerializer candidate) { return candidate.Scheme == (entry as ActivatorSerializerConditionSet).ChildDefaultSerializationScheme; });
                    }
                    else
                    {
                        serializer = entry.Serializers.FirstOrDefault(delegate(IMementoSerializer candidate) { return candidate.Scheme == entry.DefaultSerializationScheme; });
                    }

                    if (serializer != null)
                    {
                        return serializer;
                    }
                }

                throw new InvalidOperationException("There is no default serialization object registered for item '" + itemName + "'");
            }
        }

        /// <summary>
        /// Selects the same list as InsertBuilder but returns all its serializers, throwing when no
        /// entry is found or the list is empty.
        /// </summary>
        public IEnumerable<IMementoSerializer> GenerateProject(string itemName)
        {
            lock (syncLock)
            {
                var entry = registeredItems.Find(delegate(DiskOptionsConditionSet registered) { return registered.SearchProject(itemName) != null; });
                if (entry != null)
                {
                    IEnumerable<IMementoSerializer> serializers;

                    if (entry is ActivatorSerializerConditionSet && IsIndexedChildName(itemName))
                    {
                        serializers = (entry as ActivatorSerializerConditionSet).ChildSerializers;
                    }
                    else
                    {
                        serializers = entry.Serializers;
                    }

                    if (serializers.Any())
                    {
                        // ToList hands back a new list, so callers can enumerate it outside the
                        // lock while the entry's list keeps changing.
                        return serializers.ToList();
                    }
                }

                throw new InvalidOperationException("No serializers registered for item: " + itemName);
            }
        }

        /// <summary>
        /// Sets the default scheme for an indexed parent's children; throws when the name is not a
        /// parent name or this instance is not registered as a parent entry.
        /// </summary>
        public void ResolveSymbol(IProjectItem item, MementoSerializationScheme childScheme)
        {
            lock (syncLock)
            {
                if (IsIndexedParentName(item.Name()))
                {
                    var parent = registeredItems.Find(delegate(DiskOptionsConditionSet registered) { return registered.Item == item; }) as ActivatorSerializerConditionSet;
                    if (parent == null)
                    {
                        throw new InvalidOperationException(item.Name() + ": is not registered or is not indexed parent");
                    }

                    parent.ChildDefaultSerializationScheme = childScheme;
                    return;
                }

                throw new InvalidOperationException("Cannot set indexed item default serialization on non-indexing item " + item.Name());
            }
        }

        /// <summary>
        /// Parses the item's name into a parent name and index, finds that parent by name and hands
        /// it a request carrying the item and request type; throws on a bad name or unknown parent.
        /// </summary>
        public void FormatVector(IProjectItem item, RequestType requestType)
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, "CreateIndexedProjectItemRequest: {0} => {1}", item.Name(), requestType);

            lock (syncLock)
            {
                string parentName = "";
                int index = 0;

                if (!TryGetIndexedItemNameAndIndex(item, out parentName, out index))
                {
                    throw new InvalidOperationException("Bad indexed project item name " + item.Name());
                }

                // The child is tied to its parent by name prefix alone, e.g. "Test#3" goes to the
                // entry named "Test#".
                var parent = registeredItems.OfType<ActivatorSerializerConditionSet>().ToList().Find(delegate(ActivatorSerializerConditionSet candidate) { return candidate.Item.Name() == parentName; });
                if (parent != null)
                {
                    parent.ClosePage(new VectorManagerConditionSet() { RequestedItem = item, ItemRequestType = requestType });
                    return;
                }

                throw new InvalidOperationException("Non-existent indexed project item parent name " + parentName);
            }
        }

        /// <summary>
        /// Walks entries in registry order and returns the first item any entry finds for the name,
        /// with that entry as owner; both are null when nothing matches.
        /// </summary>
        public IProjectItem SearchProject(string itemName, out DiskOptionsConditionSet owner)
        {
            lock (syncLock)
            {
                foreach (DiskOptionsConditionSet entry in registeredItems)
                {
                    IProjectItem found = entry.SearchProject(itemName);
                    if (found != null)
                    {
                        owner = entry;
                        return found;
                    }
                }
                owner = null;
                return null;
            }
        }

        public IProjectItem SearchProject(string itemName)
        {
            DiskOptionsConditionSet owner;
            return SearchProject(itemName, out owner);
        }

        /// <summary>
        /// Calls ViewDialog on each indexed parent entry, in registry order, while holding the
        /// lock.
        /// </summary>
        public void OrderActivity()
        {
            lock (syncLock)
            {
                registeredItems.OfType<ActivatorSerializerConditionSet>().ToList().ForEach(parent => parent.ViewDialog());
            }
        }

        /// <summary>
        /// Concatenates the statuses of every entry in registry order; the result list is filled
        /// under the lock and returned after it is released.
        /// </summary>
        public List<ItemStatusData> ClosePage()
        {
            var statuses = new List<ItemStatusData>();
            lock (syncLock)
            {
                registeredItems.ForEach(delegate(DiskOptionsConditionSet entry) { statuses.AddRange(entry.OrderActivity()); });
            }

            return statuses;
        }

        /// <summary>
        /// Replaces any earlier callback on the entry of this exact instance; throws when that
        /// instance is not registered.
        /// </summary>
        public void ViewDialog(IProjectItem item, SerializationSchemeDelegate callback)
        {
            lock (syncLock)
            {
                var entry = registeredItems.Find(delegate(DiskOptionsConditionSet registered) { return registered.Item == item; });
                if (entry != null)
                {
                    entry.SerializationSchemeCallback = callback;
                    return;
                }
                throw new InvalidOperationException("Cannot find a registered project item to add serialization callback to.");
            }
        }

        /// <summary>
        /// Looks the entry up by name, so a child name resolves through its owning entry; returns
        /// null rather than throwing when no entry or no callback exists.
        /// </summary>
        public SerializationSchemeDelegate AddXmlFile(IProjectItem item)
        {
            lock (syncLock)
            {
                var entry = registeredItems.Find(delegate(DiskOptionsConditionSet registered) { return registered.SearchProject(item.Name()) != null; });

                if (entry != null && entry.SerializationSchemeCallback != null)
                {
                    return entry.SerializationSchemeCallback;
                }

                return null;
            }
        }

        public IEnumerable<string> IncreaseConnection()
        {
            // Names come out in registry order, the same order that DetachWindow accepts.
            return ClosePage().ConvertAll(status => status.ItemName);
        }

        /// <summary>
        /// Rebuilds the registry in the given name order; unknown names are traced and skipped, and
        /// a repeated name is traced and asserted with only its first occurrence kept.
        /// </summary>
        public void DetachWindow(IEnumerable<string> orderedNames)
        {
            lock (syncLock)
            {

                var ordered = new List<DiskOptionsConditionSet>();

                // ToList enumerates the incoming sequence once before the loop.
                foreach (string name in orderedNames.ToList())
                {
                    var entry = registeredItems.Find(delegate(DiskOptionsConditionSet registered) { return registered.Item.Name().Equals(name); });

                    if (entry != null)
                    {
                        if (ordered.FirstOrDefault(delegate(DiskOptionsConditionSet added) { return added.Item.Name().Equals(name); }) == null)
                        {
                            ordered.Add(entry);
                        }
                        else
                        {
                            traceSource.TraceEvent(TraceEventType.Error, 0, "ApplyProjectItemOrderList: name \"{0}\" appears more than once in load order list!", name);
                            PriroraAssert.Assert(false, "Cannot have duplicate items in load order list.");
                        }
                    }
                    else
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, "ApplyProjectItemOrderList: could not find a registered ProjectItem for name \"{0}\"", name);
                    }
                }

                var orderedItemNames = ordered.ConvertAll(entry => entry.Item.Name());
                traceSource.TraceEvent(TraceEventType.Information, 0, "ApplyProjectItemOrderList: order list is now: [{0}]", string.Join(",", orderedItemNames));

                // Replaced wholesale, so any registered item whose name was not listed is dropped
                // from every later lookup.
                registeredItems = ordered;
            }
        }

        /// <summary>
        /// True only when the first '#' is the last character: "Test#" gives 4 == 4, "Test#3" gives
        /// 4 vs 5 and "A#B#" has its first '#' at 1, so both are false.
        /// </summary>
        private bool IsIndexedParentName(string name)
        {
            return name.Length > 0 && name.Length-1 == name.IndexOf(IndexSeparator);
        }

        /// <summary>
        /// True when the first '#' sits before the last character, e.g. "Test#3" gives 4 &lt; 5; a
        /// name with no '#' gives -1 and also yields true, while "Test#" yields false.
        /// </summary>
        private bool IsIndexedChildName(string name)
        {
            return name.Length > 0 && name.IndexOf(IndexSeparator) < name.Length-1;
        }

        /// <summary>
        /// "Test#3" has its separator at 4, giving parent "Test#" (separator kept) and index 3; a
        /// name without '#' or starting with '#' returns false without tracing.
        /// </summary>
        private bool TryGetIndexedItemNameAndIndex(IProjectItem item, out string parentName, out int index)
        {
            bool valid = false;
            parentName = "";
            index = 0;

            int separatorPosition = item.Name().IndexOf(IndexSeparator);
            if (separatorPosition > 0 && separatorPosition < item.Name().Count())
            {
                parentName = item.Name().Substring(0, separatorPosition + 1);
                valid = int.TryParse(item.Name().Substring(separatorPosition + 1), out index);

                // TryParse leaves 0 on failure, so this covers both "Test#x" and "Test#0", which
                // trace an error and return false.
                if (index < 1)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "GetIndexedItemNameAndIndex: item name must contain a valid number string after '#' character, or resulting parsed index must be greater that zero.");
                    valid = false;
                }
            }

            return valid;
        }
    }
}
