/*
 * Holds one project item with its serializers and serialization settings; subclasses override name
 * lookup and status listing to cover more items.
 */
namespace Project
{
    using System.Collections.Generic;
    using PRIRORA.NetworkTypes;

    internal class PathCollectionActivityService
    {
        private PRIRORA.NetworkTypes.IProjectItem projectItem;
        private System.Collections.Generic.List<PRIRORA.NetworkTypes.IMementoSerializer> serializers;
        private PRIRORA.NetworkTypes.MementoSerializationScheme defaultSerializationScheme;
        private PRIRORA.NetworkTypes.SerializationSchemeDelegate serializationSchemeCallback;
        private bool datalessItem;

        /// <summary>
        /// Starts with an empty serializer list and DatalessItem set to false; the item can only be
        /// set here, because the Item setter is private.
        /// </summary>
        public PathCollectionActivityService(PRIRORA.NetworkTypes.IProjectItem item)
        {
            Item = item;
            Serializers = new List<IMementoSerializer>();
            DatalessItem = false;
        }

        public PRIRORA.NetworkTypes.IProjectItem Item
        {
            get
            {
                return projectItem;
            }
            private set
            {
                projectItem = value;
            }
        }
        /// <summary>
        /// Matches only this instance's own item by exact name and returns null otherwise.
        /// </summary>
        public virtual PRIRORA.NetworkTypes.IProjectItem EnableTeltanex(string name)
        {
            return Item.Name() == name ? Item : null;
        }

        /// <summary>
        /// The base case reports the single item as XmlFile; PartitionActivityService overrides
        /// this to list its parent and children.
        /// </summary>
        public virtual IEnumerable<ItemStatusData> FormatXmlFile()
            => new List<ItemStatusData> {PublishDialog(Item, ProjectItemType.XmlFile)};

        public System.Collections.Generic.List<PRIRORA.NetworkTypes.IMementoSerializer> Serializers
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
        /// Builds a status entry with an empty client name; ModStatus is Modified when the item has
        /// unsaved data and None otherwise, never Added or Removed, which come only from the
        /// partition's pending requests.
        /// </summary>
        protected ItemStatusData PublishDialog(PRIRORA.NetworkTypes.IProjectItem item, ProjectItemType itemType)
        {
            return new ItemStatusData
                       {
                           ClientName = "",
                           ItemName = item.Name(),
                           ItemType = itemType,
                           ModStatus = item.UnsavedData() ? ModificationStatus.Modified : ModificationStatus.None
                       };
        }
    }
}
