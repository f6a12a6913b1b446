namespace Project
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;

    /// <summary>
    /// Helper class for managing a list of project items in the client.
    /// </summary>
    internal class FormListServerLayout
    {
        /// <summary>
        /// The character to use when concatenating the name of an indexer project item with its index.
        /// </summary>
        private const char IndexSeparator = '#';

        /// <summary>
        /// Traces specified codes for this class.
        /// </summary>
        private static readonly SeverityTraceSource tracer = new SeverityTraceSource("ProjectItemManager", true);

        /// <summary>
        /// Lock used to synchronize calls on the client thread.
        /// </summary>
        private readonly object syncLock = new object();

        /// <summary>
        /// This is the master list of project items in the project
        /// </summary>
        private List<NodeResolverServerLayout> itemWrappers = new List<NodeResolverServerLayout>();

        #region SERVER -> CLIENT FUNCTIONS

        /// <summary>
        /// Adds a new project item to this instance.
        /// </summary>
        /// <param name="projectItem">The project item to add.</param>
        /// <param name="defaultSerializationScheme">The default serialization scheme of this project item.</param>
        public void DisconnectAspect(IProjectItem projectItem, MementoSerializationScheme defaultSerializationScheme)
        {
            lock (syncLock)
            {
                // Names shorter than two characters are rejected. This also means "#" alone can
                // never be registered as a parent.
                if (projectItem.Name().Count() < 2)
                {
                    throw new InvalidOperationException(projectItem.Name() + " is invalid name for IProjectItem");
                }

                // Names must be unique. The lookups by name below return the first match and would
                // hide any later duplicate.
                if (itemWrappers.Exists(wrapper => wrapper.Item.Name() == projectItem.Name()))
                {
                    throw new InvalidOperationException(projectItem.Name() + " already exists");
                }

                tracer.TraceEvent(TraceEventType.Information, 0, "AddProjectItem: Added {0}", projectItem.Name());

                // A name ending in the separator is stored as an indexed parent, which holds its
                // own child serializer list and default scheme. Every other name gets a plain
                // wrapper.
                NodeResolverServerLayout itemWrapper = IsIndexedParentName(projectItem.Name()) ? new SelectionLayoutServerLayout(projectItem) : new NodeResolverServerLayout(projectItem);
                itemWrapper.DefaultSerializationScheme = defaultSerializationScheme;

                itemWrappers.Add(itemWrapper);
            }
        }

        /// <summary>
        /// Adds a new serializer to a project item.
        /// </summary>
        /// <param name="item">The item this serializer is to add to.</param>
        /// <param name="serializer">The serializer to add.</param>
        /// <param name="addToDefaultList">True to add to the parent indexed project item defaults if the item is an indexed project item.</param>
        public void QuoteReference(IProjectItem item, IMementoSerializer serializer, bool addToDefaultList)
        {
            lock (syncLock)
            {
                NodeResolverServerLayout wrapper = itemWrappers.Find(w => w.Item == item);
                if (wrapper == null)
                {
                    throw new InvalidOperationException(item.Name() + ": is not registered.");
                }

                List<IMementoSerializer> serializers;
                // Only indexed parents have a separate child list. For plain items the flag is
                // ignored and the serializer goes to the item's own list.
                if (wrapper is SelectionLayoutServerLayout && addToDefaultList)
                {
                    serializers = (wrapper as SelectionLayoutServerLayout).ChildSerializers;
                }
                else
                {
                    serializers = wrapper.Serializers;
                }

                // At most one serializer per scheme is allowed in each list, so the default lookup
                // by scheme finds a single match.
                if (serializers.Any(s => s.Scheme == serializer.Scheme))
                {
                    throw new InvalidOperationException(item.Name() + ": Attempt to add duplicate serializer.");
                }

                serializers.Add(serializer);
            }
        }

        /// <summary>
        /// Gets the default serializer for an item.
        /// </summary>
        /// <param name="projectItemName">The name of the project item.</param>
        /// <returns>The default serializer.</returns>
        public IMementoSerializer UncheckMethod(string projectItemName)
        {
            lock (syncLock)
            {
                // Matching is delegated to each wrapper, so a child name such as "Motor#3" can
                // resolve to its parent wrapper. List order decides which wrapper wins if more
                // than one matches.
                NodeResolverServerLayout wrapper = itemWrappers.Find(w => w.GenerateDockingPane(projectItemName) != null);
                if (wrapper != null)
                {
                    IMementoSerializer defaultSerializer;

                    // A child name uses the parent's child list and child default. Asking with the
                    // parent name itself uses the parent's own list.
                    if (wrapper is SelectionLayoutServerLayout && IsIndexedChildName(projectItemName))
                    {
                        defaultSerializer = (wrapper as SelectionLayoutServerLayout).ChildSerializers.FirstOrDefault(serializer => serializer.Scheme == (wrapper as SelectionLayoutServerLayout).ChildDefaultSerializationScheme);
                    }
                    else
                    {
                        defaultSerializer = wrapper.Serializers.FirstOrDefault(serializer => serializer.Scheme == wrapper.DefaultSerializationScheme);
                    }

                    if (defaultSerializer != null)
                    {
                        return defaultSerializer;
                    }
                }

                // Reached when no wrapper matches, or when no serializer has the default scheme.
                // Callers get an exception, never null.
                throw new InvalidOperationException("There is no default serialization object registered for item '" + projectItemName + "'");
            }
        }

        /// <summary>
        /// Gets a list-copy of all serializers for the project item with the specified name.
        /// </summary>
        /// <param name="projectItemName">The name of the project item to get the serializers for.</param>
        /// <returns>A collection objects of the serializers found.</returns>
        public IEnumerable<IMementoSerializer> GenerateDockingPane(string projectItemName)
        {
            lock (syncLock)
            {
                NodeResolverServerLayout foundWrapper = itemWrappers.Find(w => w.GenerateDockingPane(projectItemName) != null);
                if (foundWrapper != null)
                {
                    IEnumerable<IMementoSerializer> serializers;

                    if (foundWrapper is SelectionLayoutServerLayout && IsIndexedChildName(projectItemName))
                    {
                        serializers = (foundWrapper as SelectionLayoutServerLayout).ChildSerializers;
                    }
                    else
                    {
                        serializers = foundWrapper.Serializers;
                    }

                    // An empty list is treated the same as an unknown item and throws. A copy
                    // of the list is returned, so callers do not see later additions.
                    if (serializers.Any())
                    {
                        return serializers.ToList();
                    }
                }

                throw new InvalidOperationException("No serializers registered for item: " + projectItemName);
            }
        }

        /// <summary>
        /// Sets the default serializer for an item.
        /// </summary>
        /// <param name="projectItem">The item to set the default serializer for.</param>
        /// <param name="defaultSerializer">The serializer to set as the default</param>
        public void DisableWindow(IProjectItem projectItem, MementoSerializationScheme defaultSerializer)
        {
            lock (syncLock)
            {
                if (IsIndexedParentName(projectItem.Name()))
                {
                    // The cast yields null when the item is registered but was not created as an
                    // indexed parent, and both cases produce the same error.
                    SelectionLayoutServerLayout parentItem = itemWrappers.Find(w => w.Item == projectItem) as SelectionLayoutServerLayout;
                    if (parentItem == null)
                    {
                        throw new InvalidOperationException(projectItem.Name() + ": is not registered or is not indexed parent");
                    }

                    parentItem.ChildDefaultSerializationScheme = defaultSerializer;
                }
                else
                {
                    throw new InvalidOperationException("Cannot set indexed item default serialization on non-indexing item " + projectItem.Name());
                }
            }
        }

        /// <summary>
        /// Requests the creation of an indexed project item at its registered parent.
        /// </summary>
        /// <param name="projectItem">The indexed project item to create.</param>
        /// <param name="requestType">The type of the request.</param>
        public void ExitActivator(IProjectItem projectItem, RegistryTypeServerLayout requestType)
        {
            // Tracing happens before validation, so requests that are rejected are still logged.
            tracer.TraceEvent(TraceEventType.Information, 0, "CreateIndexedProjectItemRequest: {0} => {1}", projectItem.Name(), requestType);

            lock (syncLock)
            {
                string parentName;
                int index;
                if (!TryGetIndexedItemNameAndIndex(projectItem, out parentName, out index))
                {
                    throw new InvalidOperationException("Bad indexed project item name " + projectItem.Name());
                }

                // The lookup uses the parent name with its trailing separator, which is how
                // parents are registered.
                SelectionLayoutServerLayout parentIndexedItem = itemWrappers.OfType<SelectionLayoutServerLayout>().ToList().Find(item => item.Item.Name() == parentName);
                if (parentIndexedItem != null)
                {
                    parentIndexedItem.SortReference(new ReferenceEditorServerLayout { RequestedItem = projectItem, ItemRequestType = requestType });
                }
                else
                {
                    throw new InvalidOperationException("Non-existent indexed project item parent name " + parentName);
                }
            }
        }

        #endregion

        #region CLIENT -> SERVER FUNCTIONS

        /// <summary>
        /// Gets a project item with the specified name.
        /// </summary>
        /// <param name="projectItemName">The name of the project item to find.</param>
        /// <returns>The project item with the name or null if not found.</returns>
        public IProjectItem SortReference(string projectItemName)
        {
            // Returns the first wrapper that resolves the name, so list order (see CopyEmulator)
            // affects which item is found.
            lock (syncLock)
            {
                foreach (NodeResolverServerLayout itemWrapper in itemWrappers)
                {
                    IProjectItem foundItem = itemWrapper.GenerateDockingPane(projectItemName);
                    if (foundItem != null)
                    {
                        return foundItem;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Starts the execution of the project (i.e. the server).
        /// </summary>
        public void CleanAddin()
        {
            lock (syncLock)
            {
                // Only indexed parents are started. The list is copied first so the register is
                // not enumerated while each item starts.
                itemWrappers.OfType<SelectionLayoutServerLayout>().ToList().ForEach(item => item.CleanAddin());
            }
        }

        /// <summary>
        /// Gets a collection of added project items.
        /// </summary>
        /// <returns>The status data of all added project items.</returns>
        public List<ItemStatusData> AttachNode()
        {
            // The result is built under the lock but returned after release. Each wrapper can
            // report more than one entry, for example children.
            List<ItemStatusData> addedItems = new List<ItemStatusData>();
            lock (syncLock)
            {
                itemWrappers.ForEach(wrapper => addedItems.AddRange(wrapper.DisableWindow()));
            }

            return addedItems;
        }

        /// <summary>
        /// Sets a serialization callback for an item.
        /// </summary>
        /// <param name="projectItem">The project item to set the serialization callback for.</param>
        /// <param name="serializationScheme">The serialization callback for the specified item.</param>
        public void InsertSymbol(IProjectItem projectItem, SerializationSchemeDelegate serializationScheme)
        {
            lock (syncLock)
            {
                NodeResolverServerLayout wrapper = itemWrappers.Find(w => w.Item == projectItem);
                if (wrapper != null)
                {
                    wrapper.SerializationSchemeCallback = serializationScheme;
                }
                else
                {
                    throw new InvalidOperationException("Cannot find a registered project item to add serialization callback to.");
                }
            }
        }

        /// <summary>
        /// Gets a serialization callback function for a particular project item
        /// </summary>
        /// <param name="projectItem">The project item to get the callback for.</param>
        /// <returns>The serialization callback or null if none was found.</returns>
        public SerializationSchemeDelegate CheckMenuItem(IProjectItem projectItem)
        {
            lock (syncLock)
            {
                // Match on the name only, not on the reference.
                NodeResolverServerLayout wrapper = itemWrappers.Find(w => w.GenerateDockingPane(projectItem.Name()) != null);
                if (wrapper != null && wrapper.SerializationSchemeCallback != null)
                {
                    return wrapper.SerializationSchemeCallback;
                }

                return null;
            }
        }

        /// <summary>
        /// Gets a list of all registered item names in this instance.
        /// </summary>
        /// <returns>The list of names.</returns>
        public IEnumerable<string> NavigateDialog()
        {
            // Reuses the status report, so names may include indexed children as well as
            // registered items.
            List<ItemStatusData> addedItems = AttachNode();
            return addedItems.ConvertAll(itemData => itemData.ItemName);
        }

        /// <summary>
        /// Reorders the internal project item list.
        /// </summary>
        /// <param name="projectItems">The project item names in the new order.</param>
        public void CopyEmulator(IEnumerable<string> projectItems)
        {
            lock (syncLock)
            {
                List<NodeResolverServerLayout> reOrdered = new List<NodeResolverServerLayout>();
                // Unknown names are logged and skipped. A duplicated name would add the same
                // wrapper twice.
                foreach (string itemName in projectItems)
                {
                    NodeResolverServerLayout found = itemWrappers.Find(wrapper => wrapper.Item.Name() == itemName);
                    if (found != null)
                    {
                        reOrdered.Add(found);
                    }
                    else
                    {
                        tracer.TraceEvent(TraceEventType.Warning, 0, "ReOrderProjectItemList: could not find ProjectItem {0}", itemName);
                    }
                }

                // Items left out of the supplied order are appended in their previous relative
                // order, so no registered item is lost.
                var itemsNotInReOrdered = itemWrappers.Except(reOrdered);
                if (itemsNotInReOrdered.Any())
                {
                    tracer.TraceEvent(TraceEventType.Warning, 0, "ReOrderProjectItemList: Adding following project items to end of list as supplied order did not include them: ");
                    foreach (NodeResolverServerLayout addingBackMissingItem in itemsNotInReOrdered)
                    {
                        tracer.TraceEvent(TraceEventType.Warning, 0, "ReOrderProjectItemList: item: {0}", addingBackMissingItem.Item.Name());
                        reOrdered.Add(addingBackMissingItem);
                    }
                }

                List<string> newListOrder = reOrdered.ConvertAll(wrapper => wrapper.Item.Name());
                tracer.TraceEvent(TraceEventType.Information, 0, "ReOrderProjectItemList: order list is now: {0}", string.Join(",", newListOrder));

                // The whole list is replaced under the lock, so readers never see a half-built
                // order.
                itemWrappers = reOrdered;
            }
        }

        #endregion

        #region helpers

        /// <summary>
        /// Helper function to check whether the specified item represents an indexed Project Item _master_ item.
        /// </summary>
        /// <param name="name">The project item name to check.</param>
        /// <returns>True if the name ends with the index separator.</returns>
        private bool IsIndexedParentName(string name)
        {
            // A parent name has its only '#' as the last character, e.g. "Motor#" (length 6,
            // IndexOf 5). Because IndexOf finds the first separator, "A#B#" is not a parent. An
            // empty name returns false instead of comparing -1 with -1.
            return name.Any() && (name.Count() - 1) == name.IndexOf(IndexSeparator);
        }

        /// <summary>
        /// Helper function to check whether the specified item represents an indexed Project Item.
        /// </summary>
        /// <param name="name">The project item name to check.</param>
        /// <returns>True if the index separator is followed by further characters.</returns>
        private bool IsIndexedChildName(string name)
        {
            // True when a '#' exists and is not the last character, e.g. "Motor#3". With no '#',
            // IndexOf gives -1, which is below Count() - 1 for any non-empty name, so a plain name
            // such as "Motor" also counts as a child here. Callers only use it after a wrapper has
            // already matched the name.
            return name.Any() && name.IndexOf(IndexSeparator) < (name.Count() - 1);
        }

        /// <summary>
        /// Helper function to check whether the specified item represents an indexed Project Item.
        /// </summary>
        /// <param name="projectItem">The project item representing an (indexed) project item.</param>
        /// <param name="parentName">The parent project item name.</param>
        /// <param name="index">The index of the item.</param>
        /// <returns>True if the name and a valid index could be read.</returns>
        private bool TryGetIndexedItemNameAndIndex(IProjectItem projectItem, out string parentName, out int index)
        {
            bool returnValue = false;

            parentName = string.Empty;
            index = 0;

            int indexOf = projectItem.Name().IndexOf(IndexSeparator);

            // The upper bound always holds once a separator is found. Requiring indexOf > 0
            // rejects a name that starts with '#', since its parent name would be only the
            // separator.
            if (indexOf > 0 && indexOf < projectItem.Name().Count())
            {
                // The parent name keeps the separator, e.g. "Motor#3" gives "Motor#" and index 3,
                // so it matches a registered parent name exactly.
                parentName = projectItem.Name().Substring(0, indexOf + 1);
                string indexStr = projectItem.Name().Substring(indexOf + 1);
                // Text after the separator must parse as a whole int. An empty suffix ("Motor#")
                // or non-digits fail here and leave index at 0.
                returnValue = int.TryParse(indexStr, out index);

                // Zero, negative and unparsed suffixes are rejected, so valid indexes start at 1.
                // "Motor#0" parses but still returns false.
                if (index < 1)
                {
                    tracer.TraceEvent(TraceEventType.Error, 0, "GetIndexedItemNameAndIndex: item name must contain a valid number string after '#' character, or resulting parsed index must be greater that zero.");
                    returnValue = false;
                }
            }

            return returnValue;
        }
        #endregion
    }
}
