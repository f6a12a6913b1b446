/*
 * Holds one project item with its serializers, default serialization scheme, scheme callback and
 * dataless flag, and reports lookup and modification status for it. IndexingItemData derives from
 * it to add child items. FindItem and GetItemStatus are virtual so subclasses can cover more
 * items. CreateStatusData gives every status entry the same shape: an empty client name and a
 * status taken from the item's unsaved-data flag.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace Project
{
    internal class ItemData
    {
        /// <summary>
        /// The item is fixed here because its setter is private; serializers start as an empty list
        /// and DatalessItem starts false.
        /// </summary>
        public ItemData(IProjectItem item)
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
        /// Matches only the wrapped item's own name and returns null for any other name.
        /// </summary>
        public virtual IProjectItem FindItem(string name)
        {
            if (!(Item.Name() == name))
            {
                return null;
            }
            return Item;
        }

        /// <summary>
        /// Returns exactly one Standard entry, for the wrapped item.
        /// </summary>
        public virtual IEnumerable<ItemStatusData> GetItemStatus()
        {
            return new List<ItemStatusData>
            {
                CreateStatusData(Item, ProjectItemType.Standard)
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
        /// An item with unsaved data reports Modified, otherwise None; the item type is passed
        /// through unchanged.
        /// </summary>
        protected ItemStatusData CreateStatusData(IProjectItem item, ProjectItemType itemType)
        {
            return new ItemStatusData
            {
                ClientName = "",
                ItemName = item.Name(),
                ItemType = itemType,
                ModStatus = (item.UnsavedData() ? ModificationStatus.Modified : ModificationStatus.None)
            };
        }

        private IProjectItem item;

        private List<IMementoSerializer> serializers;

        private MementoSerializationScheme defaultSerializationScheme;

        private SerializationSchemeDelegate serializationSchemeCallback;

        private bool datalessItem;
    }
}
