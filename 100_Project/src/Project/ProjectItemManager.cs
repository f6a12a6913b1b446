using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.ProjectLib
{
    class ProjectItemManager
    {

        #region Fields

        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("ProjectItemManager", SourceLevels.Warning);
        private const char kIndexSeparator = '#';
        private readonly object _IndexersLock = new object();
        private List<ItemData> _ExistingIndexers = new List<ItemData>();

        #endregion Fields

        #region Public Methods

        /// <summary>
        /// Registers the type of item with the Project.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="defaultScheme">The scheme by which items are identified in class's dat file.</param>
        /// <param name="datalessItem">if set to <c>true</c> [dataless item].</param>
        /// <exception cref="InvalidOperationException">Thrown if the item name is invalid or is already registered.</exception>
        public void AddProjectItem(IProjectItem item, MementoSerializationScheme defaultScheme, bool datalessItem = false)
        {
            lock (_IndexersLock)
            {
                if (item.Name().Count() < 2)
                {
                    throw new InvalidOperationException(item.Name() + " is invalid name for IProjectItem");
                }

                if (_ExistingIndexers.Exists(indexer => indexer.Item.Name() == item.Name()))
                {
                    throw new InvalidOperationException(item.Name() + " already exists");
                }

                Trace.TraceEvent(TraceEventType.Information, 0,
                                 "AddProjectItem: Added {0}", item.Name());
                ItemData newSerializer = IsIndexer(item.Name())
                                                                  ? new IndexingItemData(item)
                                                                  : new ItemData(item);
                newSerializer.DefaultSerializationScheme = defaultScheme;
                if (datalessItem)
                {
                    newSerializer.DatalessItem = true;
                }

                _ExistingIndexers.Add(newSerializer);
            }
        }

        /// <summary>
        /// Adds a serializer to a previously registered item type.
        /// </summary>
        /// <param name="item">The registered item.</param>
        /// <param name="serializer">The serializer to add.</param>
        /// <param name="bIsIndexableEntity">if set to <c>true</c> the serializer is for the indexed child items.</param>
        /// <exception cref="InvalidOperationException">Thrown if the item is not registered or the serializer scheme already exists.</exception>
        public void AddSerializer(IProjectItem item, IMementoSerializer serializer, bool bIsIndexableEntity)
        {
            lock (_IndexersLock)
            {
                ItemData indexer = _ExistingIndexers.Find(ind => ind.Item == item);
                if (indexer == null)
                {
                    throw new InvalidOperationException(item.Name() + ": is not registered.");
                }

                List<IMementoSerializer> serializersContainer;
               if (indexer is IndexingItemData && bIsIndexableEntity)
                {
                    serializersContainer = ((IndexingItemData)indexer).ChildSerializers;
                }
                else
                {
                    serializersContainer = indexer.Serializers;
                }

                if (serializersContainer.Any(ser => ser.Scheme == serializer.Scheme))
                {
                    throw new InvalidOperationException(item.Name() + ": Attempt to add duplicate serializer.");
                }

                serializersContainer.Add(serializer);
            }
        }

        /// <summary>
        /// Gets the default serializer for an item.
        /// </summary>
        /// <param name="itemName">The item name.</param>
        /// <returns>The mementoSerializer for that item specific to the project.</returns>
        /// <exception cref="InvalidOperationException">Thrown if itemName cannot be matched to a registered Indexer or an IProjectItem for an
        /// indexable item.</exception>
        public IMementoSerializer ObtainSerializer(string itemName)
        {
            lock (_IndexersLock)
            {
                ItemData indexer = _ExistingIndexers.Find(ind => ind.FindItem(itemName) != null);
                if (indexer != null)
                {
                    IMementoSerializer ser;
                    if (indexer is IndexingItemData && IsIndexableEntityName(itemName))
                    {
                        ser =
                            (indexer as IndexingItemData).ChildSerializers.FirstOrDefault(
                                s => s.Scheme == (indexer as IndexingItemData).ChildDefaultSerializationScheme);
                    }
                    else
                    {
                        ser =
                            indexer.Serializers.FirstOrDefault(s => s.Scheme == indexer.DefaultSerializationScheme);
                    }

                    if (ser != null)
                    {
                        return ser;
                    }
                }

                throw new InvalidOperationException("There is no default serialization object registered for item '" + itemName + "'");
            }
        }

        /// <summary>
        /// Returns a collection of serializers supported by the master object.
        /// </summary>
        /// <param name="itemName">The name.</param>
        /// <returns>A list of serializers for the item.</returns>
        /// <exception cref="InvalidOperationException">Thrown if itemName cannot be found in registered list of master types.</exception>
        public IEnumerable<IMementoSerializer> FetchSerializers(String itemName)
        {
            lock (_IndexersLock)
            {
                ItemData indexer = _ExistingIndexers.Find(ind => ind.FindItem(itemName) != null);
                if (indexer != null)
                {
                    IEnumerable<IMementoSerializer> serializers;
                    if (indexer is IndexingItemData && IsIndexableEntityName(itemName))
                    {
                        serializers = ((IndexingItemData)indexer).ChildSerializers;
                    }
                    else
                    {
                        serializers = indexer.Serializers;
                    }
                    if (serializers.Any())
                    {
                        return serializers.ToList();
                    }
                }

                throw new InvalidOperationException("No serializers registered for item: " + itemName);
            }
        }

        /// <summary>
        /// Sets the indexers default serialization scheme.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="defaultSerializationScheme">The default serialization scheme.</param>
        /// <exception cref="InvalidOperationException">Thrown if the caller tries to apply the serialization scheme to an indexed item (as opposed
        /// to an item that contains indexed items), or if argument item is not registered on the Project.</exception>
        public void SetDefaultIndexedSerializationScheme(IProjectItem item,
                                                         MementoSerializationScheme defaultSerializationScheme)
        {
            lock (_IndexersLock)
            {
                if (IsIndexer(item.Name()))
                {
                    IndexingItemData indexer =
                        _ExistingIndexers.Find(ind => ind.Item == item) as IndexingItemData;
                    if (indexer == null)
                    {
                        throw new InvalidOperationException(item.Name() + ": is not registered or is not indexed parent");
                    }
                    indexer.ChildDefaultSerializationScheme = defaultSerializationScheme;
                }
                else
                {
                    throw new InvalidOperationException("Cannot set indexed item default serialization on non-indexing item " +
                                                        item.Name());
                }
            }
        }

        /// <summary>
        /// Adds a request for an indexed item to the parent indexer of that named index.
        /// </summary>
        /// <param name="item">the indexed project item to create</param>
        /// <param name="requestType">the type of command to create</param>
        /// <exception cref="InvalidOperationException">
        /// If the item is not formatted properly, or does not have an existing named
        /// index.
        /// </exception>
        public void AddIndexableItemRequest(IProjectItem item, RequestType requestType)
        {
            Trace.TraceEvent(TraceEventType.Information, 0,
                             "CreateIndexedProjectItemRequest: {0} => {1}", item.Name(), requestType);
            lock (_IndexersLock)
            {
                string parentName = "";
                int index = 0;
                if (!IndexNameAndIndex(item, out parentName, out index))
                {
                    throw new InvalidOperationException("Bad indexed project item name " + item.Name());
                }
                IndexingItemData parentIndexer =
                    _ExistingIndexers.OfType<IndexingItemData>().ToList().Find(ind => ind.Item.Name() == parentName);
                if (parentIndexer != null)
                {
                    parentIndexer.CreateRequest(new ItemRequestedArgs { RequestedItem = item, ItemRequestType = requestType });
                }
                else
                {
                    throw new InvalidOperationException("Non-existent indexed project item parent name " + parentName);
                }
            }
        }

        /// <summary>
        /// Get a registered ProjectItem by name.
        /// </summary>
        /// <param name="name">The name of the item to find.</param>
        /// <param name="indexer">container index</param>
        /// <returns>The found ProjectItem or null if not found.</returns>
        public IProjectItem FindItemByName(string name, out ItemData indexer)
        {
            lock (_IndexersLock)
            {
                foreach (ItemData container in _ExistingIndexers)
                {
                    IProjectItem item = container.FindItem(name);
                    if (item != null)
                    {
                        indexer = container;
                        return item;
                    }
                }
                indexer = null;
                return null;
            }
        }

        /// <summary>
        /// Gets the project item.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>Project Item</returns>
        public IProjectItem FindItemByName(String name)
        {
            ItemData unused;
            return FindItemByName(name, out unused);
        }

        /// <summary>
        /// For use by load process, to update indexed containers that haven't had
        /// their child indexed items loaded yet.
        /// </summary>
        public void UpdateIndexers()
        {
            lock (_IndexersLock)
            {
                var containers = _ExistingIndexers.OfType<IndexingItemData>().ToList();
                containers.ForEach(container => container.ApplyRequests());
            }
        }

        /// <summary>
        /// This is called during the save process to determine if the item needs to serialize data.
        /// </summary>
        /// <returns>A data structure for quickly determining all items during save that will need to be resolved to their serializers.</returns>
        public List<ItemStatusData> GetItemStatusList()
        {
            var statusList = new List<ItemStatusData>();
            lock (_IndexersLock)
            {
                _ExistingIndexers.ForEach(container => statusList.AddRange(container.GetItemStatus()));
            }
            return statusList;
        }

        /// <summary>
        /// Register the Serialization delegate for a ProjectItem.
        /// </summary>
        /// <param name="item">The registered item.</param>
        /// <param name="serializationDelegate">The serialization delegate.</param>
        /// <exception cref="InvalidOperationException">
        /// Thrown if the item argument is not a registered ProjectItem.
        /// </exception>
        public void SetSerializationCallback(IProjectItem item, SerializationSchemeDelegate serializationDelegate)
        {
            lock (_IndexersLock)
            {
                ItemData container = _ExistingIndexers.Find(con => con.Item == item);
                if (container != null)
                {
                    container.SerializationSchemeCallback = serializationDelegate;
                }
                else
                {
                    throw new InvalidOperationException("Cannot find a registered project item to add serialization callback to.");
                }
            }
        }

        /// <summary>
        /// Returns the registered serialization delegate for a given IProjectItem.
        /// </summary>
        /// <param name="pi">The project item.</param>
        /// <returns>The serialization delegate, or null if none is registered.</returns>
        public SerializationSchemeDelegate GetSerializationCallback(IProjectItem pi)
        {
            lock (_IndexersLock)
            {
                ItemData group = _ExistingIndexers.Find(con => con.FindItem(pi.Name()) != null);
                if (group != null && group.SerializationSchemeCallback != null)
                {
                    return group.SerializationSchemeCallback;
                }
                return null;
            }
        }


        /// <summary>
        /// Gets the names of all registered items.
        /// </summary>
        /// <returns>The item names.</returns>
        public IEnumerable<string> GetItemNames()
        {
            return GetItemStatusList().ConvertAll(itemInfo => itemInfo.ItemName);
        }

        /// <summary>
        /// Apply an ordered list of item name.  Order of operations should match order of items in the list.
        /// </summary>
        /// <param name="projectItemNames">The ordered list of project item names.</param>
        public void ApplyProjectItemOrderList(IEnumerable<string> projectItemNames)
        {
            lock (_IndexersLock)
            {
                List<ItemData> orderedItems = new List<ItemData>();

                // For each projectItemName, find it in the existing item list. If it exists
                // add it to the ordered item list.
                foreach (string name in projectItemNames.ToList())
                {
                    ItemData matchedItem = _ExistingIndexers.Find(con => con.Item.Name().Equals(name));
                    if (matchedItem != null)
                    {
                        if (orderedItems.FirstOrDefault(ord => ord.Item.Name().Equals(name)) == null)
                        {
                            orderedItems.Add(matchedItem);
                        }
                        else
                        {
                            Trace.TraceEvent(TraceEventType.Error, 0,
                                             "ApplyProjectItemOrderList: name \"{0}\" appears more than once in load order list!", name);
                            PriroraAssert.Assert(false, "Cannot have duplicate items in load order list.");
                        }
                    }
                    else
                    {
                        Trace.TraceEvent(TraceEventType.Error, 0,
                                         "ApplyProjectItemOrderList: could not find a registered ProjectItem for name \"{0}\"",
                                         name);
                    }
                }

                List<string> strOrderedItems = orderedItems.ConvertAll(con => con.Item.Name());
                Trace.TraceEvent(TraceEventType.Information, 0,
                                 "ApplyProjectItemOrderList: order list is now: [{0}]", string.Join(",", strOrderedItems));

                _ExistingIndexers = orderedItems;
            }
        }

        private bool IsIndexer(string name)
        {
            // Ends with kIndexSeparator
            return name.Length > 0 && name.Length - 1 == name.IndexOf(kIndexSeparator);
        }

        private bool IsIndexableEntityName(string name)
        {
            return name.Length > 0 && name.IndexOf(kIndexSeparator) < name.Length - 1;
        }

        private bool IndexNameAndIndex(IProjectItem candidateIndexableItemName, out string parentName, out int indexerValue)
        {
            bool isIndexed = false;
            parentName = "";
            indexerValue = 0;
            int sepLoc = candidateIndexableItemName.Name().IndexOf(kIndexSeparator);
            if (sepLoc > 0 && sepLoc < candidateIndexableItemName.Name().Count())
            {
                parentName = candidateIndexableItemName.Name().Substring(0, sepLoc + 1);
                isIndexed = Int32.TryParse(candidateIndexableItemName.Name().Substring(sepLoc + 1), out indexerValue);
                if (indexerValue < 1)
                {
                    Trace.TraceEvent(TraceEventType.Error,
                                     0,
                                     "GetIndexedItemNameAndIndex: item name must contain a valid number string after '#' character, or resulting parsed index must be greater that zero.");
                    isIndexed = false;
                }
            }
            return isIndexed;
        }

        #endregion Public Methods
    }
}
