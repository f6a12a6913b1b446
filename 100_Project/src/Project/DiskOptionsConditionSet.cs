/*
 * Holds a single project item with its serializer settings, and answers name lookups and status
 * queries for that item alone. The child-tracking subclass overrides SearchProject and
 * OrderActivity to cover more items, and reuses IncreaseConnection to build each status entry.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using System.Collections.Generic;
namespace Project
{
    class DiskOptionsConditionSet
    {
        /// <summary>
        /// This is set only in the constructor, because the Item setter is private.
        /// </summary>
        private IProjectItem item;
        private List<IMementoSerializer> serializers;
        private MementoSerializationScheme defaultSerializationScheme;
        private SerializationSchemeDelegate serializationSchemeCallback;
        private bool datalessItem;
        /// <summary>
        /// Starts with an empty serializer list and DatalessItem set to false.
        /// DefaultSerializationScheme and SerializationSchemeCallback keep their default values
        /// until they are assigned.
        /// </summary>
        public DiskOptionsConditionSet(IProjectItem item)
        {
            Item = item;
            Serializers = new List<IMementoSerializer>();
            DatalessItem = false;
        }
        public IProjectItem Item
        {
            get { return item; }
            private set { item = value; }
        }
        public virtual IProjectItem SearchProject(string name)
        {
            // Uses an exact, case-sensitive string comparison, so any other name yields null.
            if (!(Item.Name() == name)) return null;
            return Item;
        }
        public virtual IEnumerable<ItemStatusData> OrderActivity()
        {
            // Always returns exactly one entry, typed Project.
            return new List<ItemStatusData>() { IncreaseConnection(Item, ProjectItemType.Project) };
        }
        public List<IMementoSerializer> Serializers
        {
            get { return serializers; }
            set { serializers = value; }
        }
        public MementoSerializationScheme DefaultSerializationScheme
        {
            get { return defaultSerializationScheme; }
            set { defaultSerializationScheme = value; }
        }
        public SerializationSchemeDelegate SerializationSchemeCallback
        {
            get { return serializationSchemeCallback; }
            set { serializationSchemeCallback = value; }
        }
        public bool DatalessItem
        {
            get { return datalessItem; }
            set { datalessItem = value; }
        }
        /// <summary>
        /// Maps the item's UnsavedData flag to UnsavedChanges or Saved and leaves ClientName empty.
        /// The name and flag are read once, when the entry is built, so later changes to the item
        /// are not reflected in it.
        /// </summary>
        protected ItemStatusData IncreaseConnection(IProjectItem projectItem, ProjectItemType itemType)
        {
            return new ItemStatusData()
            {
                ClientName = "",
                ItemName = projectItem.Name(),
                ItemType = itemType,
                ModStatus = projectItem.UnsavedData() ? ModificationStatus.UnsavedChanges : ModificationStatus.Saved
            };
        }
    }
}
