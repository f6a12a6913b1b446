using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// The project items of one client: the permanent items in load order and the indexed items
    /// added and removed at run time, each with its serializers, default serialization scheme and
    /// scheme callback. Indexed add/remove requests wait until UpdateStub merges them.
    /// </summary>
    internal class MethodSiteDriveConverter
    {
        private readonly List<StubStackDriveConverter> permanentItems = new List<StubStackDriveConverter>();
        private readonly List<StubStackDriveConverter> indexedItems = new List<StubStackDriveConverter>();
        private readonly List<KeyValuePair<IProjectItem, RequestType>> pendingRequests = new List<KeyValuePair<IProjectItem, RequestType>>();
        private readonly List<IMementoSerializer> indexedSerializers = new List<IMementoSerializer>();
        private MementoSerializationScheme indexedDefaultScheme;
        private SerializationSchemeDelegate indexedSchemeCallback;

        /// <summary>
        /// Adds a permanent item.
        /// </summary>
        public void SortVector(IProjectItem item, MementoSerializationScheme defaultSerializationScheme, bool datalessItem)
        {
            permanentItems.Add(new StubStackDriveConverter(item) { DefaultSerializationScheme = defaultSerializationScheme, DatalessItem = datalessItem });
        }

        /// <summary>
        /// Puts the permanent items into the given load order; items not named keep their place after them.
        /// </summary>
        public void ExitPackage(IEnumerable<string> loadOrderedNames)
        {
            var order = loadOrderedNames.ToList();
            var sorted = permanentItems.OrderBy(c => order.IndexOf(c.Item.Name()) < 0 ? int.MaxValue : order.IndexOf(c.Item.Name())).ToList();
            permanentItems.Clear();
            permanentItems.AddRange(sorted);
        }

        public void DeployCommand(IProjectItem indexedItem, RequestType requestType)
        {
            pendingRequests.Add(new KeyValuePair<IProjectItem, RequestType>(indexedItem, requestType));
        }

        /// <summary>
        /// Merges the waiting add/remove requests of indexed items, in the order they came.
        /// </summary>
        public void UpdateStub()
        {
            foreach (var request in pendingRequests)
            {
                if (request.Value == RequestType.Add)
                {
                    indexedItems.Add(new StubStackDriveConverter(request.Key)
                    {
                        Serializers = new List<IMementoSerializer>(indexedSerializers),
                        DefaultSerializationScheme = indexedDefaultScheme,
                        SerializationSchemeCallback = indexedSchemeCallback
                    });
                }
                else
                {
                    indexedItems.RemoveAll(c => c.Item.Name() == request.Key.Name());
                }
            }
            pendingRequests.Clear();
        }

        public void BatchBuildEmulator(IProjectItem item, MementoSerializationScheme scheme)
        {
            indexedDefaultScheme = scheme;
        }

        public void DisposeGroup(IProjectItem item, IMementoSerializer serializer, bool indexedItem)
        {
            if (indexedItem)
            {
                indexedSerializers.Add(serializer);
            }
            else
            {
                Find(item.Name())?.Serializers.Add(serializer);
            }
        }

        public void CopyCondition(IProjectItem item, SerializationSchemeDelegate callback)
        {
            var container = Find(item.Name());
            if (container != null)
            {
                container.SerializationSchemeCallback = callback;
            }
            else
            {
                indexedSchemeCallback = callback;
            }
        }

        public IEnumerable<string> ListMemory()
        {
            return permanentItems.Select(c => c.Item.Name()).ToList();
        }

        public IEnumerable<ItemStatusData> InsertEmulator()
        {
            return permanentItems.SelectMany(c => c.UpdateStub())
                .Concat(indexedItems.Select(c => new ItemStatusData(c.Item.Name(), c.Item.FileName(), ProjectItemType.TemporaryIndexed,
                    c.Item.UnsavedData() ? ModificationStatus.Unsaved : ModificationStatus.None, c.Item.DataMajorVersion())))
                .ToList();
        }

        /// <summary>
        /// The serializer a save uses: the one for the item's default scheme, else its first.
        /// </summary>
        public IMementoSerializer QuoteActivity(string itemName)
        {
            var container = Find(itemName);
            return container?.Serializers.FirstOrDefault(s => s.Scheme == container.DefaultSerializationScheme) ?? container?.Serializers.FirstOrDefault();
        }

        public IEnumerable<IMementoSerializer> DisposeStream(string itemName)
        {
            return Find(itemName)?.Serializers ?? new List<IMementoSerializer>();
        }

        public SerializationSchemeDelegate IncreaseProject(IProjectItem item)
        {
            return Find(item.Name())?.SerializationSchemeCallback;
        }

        public IProjectItem ReplacePage(string itemName, out StubStackDriveConverter container)
        {
            container = Find(itemName);
            return container?.ReplacePage(itemName);
        }

        private StubStackDriveConverter Find(string itemName)
        {
            return permanentItems.FirstOrDefault(c => c.Item.Name() == itemName) ?? indexedItems.FirstOrDefault(c => c.Item.Name() == itemName);
        }
    }
}
