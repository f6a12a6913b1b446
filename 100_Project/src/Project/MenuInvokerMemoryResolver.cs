/*
 * Holds one project item together with its serialization settings. It answers name lookups and
 * status queries for that item alone. GetItemStatusData is the row builder that subclasses reuse
 * for their children.
 */
using System.Collections.Generic;

using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;


namespace Project {
    internal class MenuInvokerMemoryResolver {

        IProjectItem item;
        List<IMementoSerializer> serializers;
        MementoSerializationScheme defaultSerialScheme;
        SerializationSchemeDelegate serial;
        bool isEmptyItem;

        public MenuInvokerMemoryResolver(IProjectItem item) {
            Item = item;
            Serializers = new List<IMementoSerializer>();
            // Serializers starts empty and DatalessItem starts false. DefaultSerializationScheme
            // and SerializationSchemeCallback stay null until assigned.
            DatalessItem = false;
        }

        public IProjectItem Item {
            get { return item; }
            // Item can be set only here in the constructor.
            private set { item = value; }
        }

        public virtual IProjectItem FindItem(string name) {
            // The match uses exact string equality, which is case-sensitive, and returns null
            // otherwise.
            return Item.Name() != name ? null : Item;
        }

        public virtual IEnumerable<ItemStatusData> GetItemStatusSummary() {
            return new List<ItemStatusData> {GetItemStatusData(Item, ProjectItemType.FolderItem)};
        }

        public List<IMementoSerializer> Serializers {
            get { return serializers; }
            set { serializers = value; }
        }

        public MementoSerializationScheme DefaultSerializationScheme {
            get { return defaultSerialScheme; }
            set { defaultSerialScheme = value; }
        }

        public SerializationSchemeDelegate SerializationSchemeCallback {
            get { return serial; }
            set { serial = value; }
        }

        public bool DatalessItem {
            get { return isEmptyItem; }
            set { isEmptyItem = value; }
        }

        /// <summary>
        /// ClientName is left empty. ModStatus is ContentModified when the item reports unsaved
        /// data, and Normal otherwise.
        /// </summary>
        protected ItemStatusData GetItemStatusData(IProjectItem childItem, ProjectItemType itemType) {
            return new ItemStatusData {
                                          ClientName = "",
                                          ItemName = childItem.Name(),
                                          ItemType = itemType,
                                          ModStatus = childItem.UnsavedData() ? ModificationStatus.ContentModified : ModificationStatus.Normal
                                      };
        }
    }
}
