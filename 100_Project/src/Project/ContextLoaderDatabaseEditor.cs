using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

// The functions implemented here relate to ProjectItem handling: adding/managing/discovering
namespace Project
{
    /// <summary>
    /// Registry of project item containers keyed by item name. Every read and write of the list
    /// happens under listLock, and list order is the load order set by SaveTreeNode.
    /// </summary>
    internal class ContextLoaderDatabaseEditor
    {

        // Contains a list of ProjectItem objects that this ProjectItemManager knows about
        private List<TextFileTypeDatabaseEditor> items = new List<TextFileTypeDatabaseEditor>();

        // If an item is number indexed, it will have a '#' symbol in it - for example: MyFile#1. A '#' symbol
        // at the end of an item name (e.g. MyFile#) is never valid - it implies an indexed item parent (a ProjectItem
        // that can create other 'child' project items derived from itself) has been requested.
        private const char IndexChar = '#';

        // A dummy object for locking to prevent corruption of list
        private readonly object listLock = new object();

        // save a ref to our trace object for convenience
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ProjectItemManager", SourceLevels.Warning);

        // Add a project item.
        public void BatchBuildMemory(IProjectItem item, MementoSerializationScheme defaultScheme, bool dataless = false)
        {
            // Names shorter than 2 characters are rejected before the duplicate check, so an empty
            // name never reaches the list.
            lock (listLock)
            {
                // put in some checking for sensible item names
                if (item.Name().Count() < 2)
                {
                    // too painful to have file names with less than 2 chars
                    throw new InvalidOperationException(item.Name() + " is invalid name for IProjectItem");
                }
                // Names must be unique across all containers. A duplicate throws and leaves the
                // list unchanged.
                if (items.Exists(existing => existing.Item.Name() == item.Name()))
                {
                    // already got one with this name!
                    throw new InvalidOperationException(item.Name() + " already exists");
                }
                // we're happy about the item name

                trace.TraceEvent(TraceEventType.Information, 0, "AddProjectItem: Added {0}", item.Name());

                // create a container item for it - an index container item if it's an indexed project item
                TextFileTypeDatabaseEditor container = IsIndexableName(item.Name()) ? new PageFactoryDatabaseEditor(item) : new TextFileTypeDatabaseEditor(item);

                // The default scheme is recorded but not checked against the registered
                // serializers; SortStream only fails later if no serializer matches it.
                container.DefaultSerializationScheme = defaultScheme;
                if (dataless)
                {
                    container.DatalessItem = true;
                }

                // cool - we can add it to our list of project items
                items.Add(container);
            }
        }

        // Register an IMementoSerializer for an already added IProjectItem
        // if forChildItems is true, then item must be an indexed project item, and the object will be
        // registered for all child items of the indexed index project item, rather then for the project item
        // itself
        public void JoinCondition(IProjectItem item, IMementoSerializer serializer, bool forChildItems)
        {
            // Lookup is by reference identity, so an equal-named but different IProjectItem
            // instance counts as unregistered.
            lock (listLock)
            {
                // find it
                TextFileTypeDatabaseEditor container = items.Find(existing => existing.Item == item);
                if (container == null || container.Item != item)
                {
                    // oops!
                    throw new InvalidOperationException(item.Name() + ": is not registered.");
                }

                List<IMementoSerializer> serializers;
                // forChildItems is ignored for non-parent containers, and the serializer then goes
                // to the item's own list instead.
                if (container is PageFactoryDatabaseEditor && forChildItems)
                {
                    // add to child item list
                    serializers = ((PageFactoryDatabaseEditor)container).ChildSerializers;
                }
                else
                {
                    // add to item list
                    serializers = container.Serializers;
                }

                // check to see if it's already registered
                if (serializers.Any(existing => existing.Scheme == serializer.Scheme))
                {
                    // Uniqueness is per scheme within one list, so the same scheme may appear once
                    // in Serializers and once in ChildSerializers.
                    throw new InvalidOperationException(item.Name() + ": Attempt to add duplicate serializer.");
                }
                serializers.Add(serializer);
            }
        }


        // Get a serializer instance for a project item with the specified name
        public IMementoSerializer SortStream(string itemName)
        {
            // The first container whose ExtractBuilder resolves the name wins, so the list order
            // decides which container answers.
            lock (listLock)
            {
                // find it
                TextFileTypeDatabaseEditor container = items.Find(candidate => candidate.ExtractBuilder(itemName) != null);

                if (container != null)
                {
                    // got one - check to see if it was an index project item
                    IMementoSerializer serializer;
                    // A child name such as "Test#3" resolves through its parent and uses the child
                    // scheme. The parent name "Test#" itself is not indexed and uses the parent's
                    // own scheme.
                    if (container is PageFactoryDatabaseEditor && IsIndexedName(itemName))
                    {
                        // it is - get the serializer for the project item
                        serializer = ((PageFactoryDatabaseEditor)container).ChildSerializers.FirstOrDefault(s => s.Scheme == ((PageFactoryDatabaseEditor)container).ChildDefaultSerializationScheme);
                    }
                    else
                    {
                        // it's not
                        serializer = container.Serializers.FirstOrDefault(s => s.Scheme == container.DefaultSerializationScheme);
                    }
                    if (serializer != null)
                    {
                        // and here it is
                        return serializer;
                    }
                    // we don't have a serializer to match the default memento scheme, so throw
                }
                // This covers both an unknown name and a known item with no serializer for its
                // default scheme.
                throw new InvalidOperationException("There is no default serialization object registered for item '" + itemName + "'");
            }
        }

        // Get all the serializers for an item
        public IEnumerable<IMementoSerializer> DisconnectStub(string itemName)
        {
            lock (listLock)
            {
                // find it
                TextFileTypeDatabaseEditor container = items.Find(candidate => candidate.ExtractBuilder(itemName) != null);

                if (container != null)
                {
                    // got one - check to see if it was an index project item
                    IEnumerable<IMementoSerializer> serializers;
                    // This follows the same parent/child split as SortStream.
                    if (container is PageFactoryDatabaseEditor && IsIndexedName(itemName))
                    {
                        // it is - get the child serializers
                        serializers = ((PageFactoryDatabaseEditor)container).ChildSerializers;
                    }
                    else
                    {
                        // it's not
                        serializers = container.Serializers;
                    }
                    // An empty serializer list is treated the same as an unknown item and throws.
                    if (serializers.Any())
                    {
                        // and here they are
                        return serializers.ToList();
                    }
                }
                throw new InvalidOperationException("No serializers registered for item: " + itemName);
            }
        }


        // Set an indexed item's default serialization
        public void TestEmulator(IProjectItem item, MementoSerializationScheme scheme)
        {
            // The scheme applies only to children created later through the parent. The parent's
            // own default scheme is untouched.
            lock (listLock)
            {
                // ony works on indexed items
                if (IsIndexableName(item.Name()))
                {
                    // find it
                    PageFactoryDatabaseEditor container = items.Find(existing => existing.Item == item) as PageFactoryDatabaseEditor;

                    if (container == null || container.Item != item)
                    {
                        // oops!
                        throw new InvalidOperationException(item.Name() + ": is not registered or is not indexed parent");
                    }

                    // set the scheme
                    container.ChildDefaultSerializationScheme = scheme;
                }
                else
                {
                    throw new InvalidOperationException("Cannot set indexed item default serialization on non-indexing item " + item.Name());
                }
            }
        }


        // Create an indexed project item
        public void ExtractBuilder(IProjectItem item, RequestType requestType)
        {
            // Traced before the lock is taken, so the trace can show requests that later fail.
            trace.TraceEvent(TraceEventType.Information, 0, "CreateIndexedProjectItemRequest: {0} => {1}", item.Name(), requestType);

            lock (listLock)
            {
                // Try to get base name and index
                string baseName;
                int index;
                // The name must be "<base>#<n>" with n >= 1. For example, "Test#3" gives baseName
                // "Test#" and index 3.
                if (!TryGetIndexedNameAndIndex(item, out baseName, out index))
                {
                    throw new InvalidOperationException("Bad indexed project item name " + item.Name());
                }

                // Find the parent/base item
                PageFactoryDatabaseEditor parent = items.OfType<PageFactoryDatabaseEditor>().ToList().Find(candidate => candidate.Item.Name() == baseName);
                // The parent is matched by its full name including the trailing '#', so baseName
                // keeps the '#'.
                if (parent != null)
                {
                    // Make actual indexed project item
                    parent.DisconnectToolbox(new SelectionTypeDatabaseEditor { RequestedItem = item, ItemRequestType = requestType });
                    return;
                }
                throw new InvalidOperationException("Non-existent indexed project item parent name " + baseName);
            }
        }


        // Get an IProjectItem based on name
        public IProjectItem CloneQueue(string itemName, out TextFileTypeDatabaseEditor container)
        {
            lock (listLock)
            {
                // Searches in load order and returns the first match. container is always
                // assigned, and is null when nothing is found.
                foreach (TextFileTypeDatabaseEditor candidate in items)
                {
                    IProjectItem found = candidate.ExtractBuilder(itemName);
                    if (found != null)
                    {
                        container = candidate;
                        return found;
                    }
                }
                container = null;
                return null;
            }
        }
        
        // Get an IProjectItem based on name
        public IProjectItem CloneQueue(string itemName)
        {
            TextFileTypeDatabaseEditor container;
            return CloneQueue(itemName, out container);
        }

        // Run the load function for any known indexed parent items
        public void DisconnectToolbox()
        {
            lock (listLock)
            {
                // ToList snapshots the parents before each UncheckConnection call runs under the
                // lock.
                items.OfType<PageFactoryDatabaseEditor>().ToList().ForEach(parent => parent.UncheckConnection());
            }
        }

        // Get a status info list
        public List<ItemStatusData> UncheckConnection()
        {
            // The list is built under the lock but returned outside it, so callers get a snapshot.
            List<ItemStatusData> statusList = new List<ItemStatusData>();
            lock (listLock)
            {
                items.ForEach(container => statusList.AddRange(container.CloneQueue()));
            }
            return statusList;
        }

        // Set the serialization scheme callback for a registered item
        public void ProcessDrive(IProjectItem item, SerializationSchemeDelegate callback)
        {
            lock (listLock)
            {
                // find it
                TextFileTypeDatabaseEditor container = items.Find(existing => existing.Item == item);
                if (container != null)
                {
                    container.SerializationSchemeCallback = callback;
                    return;
                }
                throw new InvalidOperationException("Cannot find a registered project item to add serialization callback to.");
            }
        }

        // Get the serialization scheme callback for an item, or null if there is none
        public SerializationSchemeDelegate PublishEditor(IProjectItem item)
        {
            lock (listLock)
            {
                // find it
                TextFileTypeDatabaseEditor container = items.Find(candidate => candidate.ExtractBuilder(item.Name()) != null);
                // The lookup is by name through ExtractBuilder rather than by reference, so a
                // child item gets its parent's callback.
                if (container != null && container.SerializationSchemeCallback != null)
                {
                    return container.SerializationSchemeCallback;
                }
                return null;
            }
        }

        // Get a list of currently known item names
        public IEnumerable<string> GenerateStore()
        {
            // The names come from status entries, so they can include child items as well as
            // registered items.
            return UncheckConnection().ConvertAll(status => status.ItemName);
        }

        // Apply an ordering scheme to items (used only by ProjectItemStore)
        public void SaveTreeNode(IEnumerable<string> orderedNames)
        {
            lock (listLock)
            {
                List<TextFileTypeDatabaseEditor> orderedItems = new List<TextFileTypeDatabaseEditor>();

                // Containers missing from orderedNames are dropped from the list when it is
                // replaced below, so the caller must pass every name it wants to keep.
                foreach (string name in orderedNames.ToList())
                {
                    // find the item with this name
                    TextFileTypeDatabaseEditor container = items.Find(candidate => candidate.Item.Name().Equals(name));
                    if (container != null)
                    {
                        // check for duplicates
                        if (orderedItems.FirstOrDefault(candidate => candidate.Item.Name().Equals(name)) == null)
                        {
                            orderedItems.Add(container);
                        }
                        else
                        {
                            // A duplicate keeps its first position, is logged, and also fails the
                            // assertion.
                            trace.TraceEvent(TraceEventType.Error, 0, "ApplyProjectItemOrderList: name \"{0}\" appears more than once in load order list!", name);
                            PriroraAssert.Assert(false, "Cannot have duplicate items in load order list.");
                        }
                    }
                    else
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "ApplyProjectItemOrderList: could not find a registered ProjectItem for name \"{0}\"", name);
                    }
                }

                List<String> names = orderedItems.ConvertAll(container => container.Item.Name());
                trace.TraceEvent(TraceEventType.Information, 0, "ApplyProjectItemOrderList: order list is now: [{0}]", string.Join(",", names));

                // set new ordering scheme
                items = orderedItems;
            }
        }

        // Gets a value indicating whether name is an indexable item (contains character '#' at the end)
        private bool IsIndexableName(string name)
        {
            // True only when the first '#' is the last character. "A#" is true, while "A#1" and
            // "A#b#" are false.
            return name.Length > 0 && name.Length - 1 == name.IndexOf(IndexChar);
        }

        // Gets a value indicating whether name is an indexed item (contains character '#')
        private bool IsIndexedName(string name)
        {
            // IndexOf returns -1 when there is no '#', so "-1 < Length-1" is true. Any name with
            // at least 2 characters and no '#' therefore counts as indexed too.
            return name.Length > 0 && name.IndexOf(IndexChar) < name.Length - 1;
        }

        // Try and get the name portion and the index from this item name
        private bool TryGetIndexedNameAndIndex(IProjectItem item, out string baseName, out int index)
        {
            bool result = false;
            baseName = "";
            index = 0;
            int position = item.Name().IndexOf(IndexChar);
            // position > 0 means a name starting with '#' is rejected.
            if (position > 0 && position < item.Name().Count())
            {
                // Might be some chars after the # that make an int
                baseName = item.Name().Substring(0, position + 1);
                // Anything after '#' that is not an integer, such as "A#x" or "A#", fails TryParse
                // and leaves index at 0, so the check below also rejects it.
                result = Int32.TryParse(item.Name().Substring(position + 1), out index);
                if (index < 1)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "GetIndexedItemNameAndIndex: item name must contain a valid number string after '#' character, or resulting parsed index must be greater that zero.");
                    result = false;
                }
            }
            return result;
        }

    }
}
