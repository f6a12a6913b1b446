/*
 * Wraps one project item with its serializers, default serialization scheme, scheme callback and
 * dataless flag, and answers name lookups and status queries for that single item.
 * IndexingItemData overrides the lookup and status methods to add indexed children.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ProjectLib
{
    class ItemData
    {
        private IProjectItem item;
        private List<IMementoSerializer> serializers;
        private MementoSerializationScheme defaultSerializationScheme;
        private SerializationSchemeDelegate serializationSchemeCallback;
        private bool datalessItem;

        /// <summary>
        /// Starts with an empty serializer list and the dataless flag false; the default scheme and
        /// the callback stay unset until assigned.
        /// </summary>
        public ItemData(IProjectItem item)
        {
            Item = item;
            Serializers = new List<IMementoSerializer>();
            DatalessItem = false;
        }

        /// <summary>
        /// Set only in the constructor; the private setter keeps the wrapped item fixed for the
        /// object's life.
        /// </summary>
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
        /// Matches only the wrapped item's own name; subclasses extend the search to children.
        /// </summary>
        public virtual IProjectItem FindItem(string name)
        {
            if (Item.Name() == name)
                return Item;
            return null;
        }

        /// <summary>
        /// A childless item reports one entry typed PermanentNonIndexing.
        /// </summary>
        public virtual IEnumerable<ItemStatusData> GetItemStatus()
        {
            return new List<ItemStatusData>
            {
                CreateStatusData(Item, ProjectItemType.PermanentNonIndexing)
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
        /// Builds one status row: Unsaved when the item has unsaved data, otherwise None.
        /// </summary>
        protected ItemStatusData CreateStatusData(IProjectItem projectItem, ProjectItemType itemType)
        {
            // Name, file name and data major version are read from the item at call time, so the
            // row is a snapshot.
            return new ItemStatusData(projectItem.Name(), projectItem.FileName(), itemType,
                projectItem.UnsavedData() ? ModificationStatus.Unsaved : ModificationStatus.None, projectItem.DataMajorVersion());
        }
    }
}
