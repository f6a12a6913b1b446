using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// Base wrapper for a single project item with no children; subclasses add child lookup and
    /// status.
    /// </summary>
    class StubStackDriveConverter
    {
        private IProjectItem item;
        private List<IMementoSerializer> serializers;
        private MementoSerializationScheme defaultSerializationScheme;
        private SerializationSchemeDelegate serializationSchemeCallback;
        private bool datalessItem;

        public StubStackDriveConverter(IProjectItem item)
        {
            Item = item;
            Serializers = new List<IMementoSerializer>();
            DatalessItem = false;
        }

        public IProjectItem Item
        {
            get
            {
                return item;
            }
            private set
            {
                item = value;
            }
        }

        /// <summary>
        /// With no children, only the wrapped item's own name matches; anything else gives null.
        /// </summary>
        public virtual IProjectItem ReplacePage(string name)
        {
            if (Item.Name() == name)
                return Item;
            return null;
        }

        /// <summary>
        /// A childless item reports one entry typed Mission, whereas the subclass reports its
        /// parent as Stub.
        /// </summary>
        public virtual IEnumerable<ItemStatusData> UpdateStub()
        {
            return new List<ItemStatusData>
            {
                ListMemory(Item, ProjectItemType.Mission)
            };
        }

        public List<IMementoSerializer> Serializers
        {
            get
            {
                return serializers;
            }
            set
            {
                serializers = value;
            }
        }

        public MementoSerializationScheme DefaultSerializationScheme
        {
            get
            {
                return defaultSerializationScheme;
            }
            set
            {
                defaultSerializationScheme = value;
            }
        }

        public SerializationSchemeDelegate SerializationSchemeCallback
        {
            get
            {
                return serializationSchemeCallback;
            }
            set
            {
                serializationSchemeCallback = value;
            }
        }

        public bool DatalessItem
        {
            get
            {
                return datalessItem;
            }
            set
            {
                datalessItem = value;
            }
        }

        /// <summary>
        /// Builds one status row: Modified when the item has unsaved data, otherwise Clean;
        /// ClientName is always left empty.
        /// </summary>
        protected ItemStatusData ListMemory(IProjectItem projectItem, ProjectItemType itemType)
        {
            return new ItemStatusData
            {
                ClientName = "",
                ItemName = projectItem.Name(),
                ItemType = itemType,
                ModStatus = projectItem.UnsavedData() ? ModificationStatus.Modified : ModificationStatus.Clean
            };
        }
    }
}
