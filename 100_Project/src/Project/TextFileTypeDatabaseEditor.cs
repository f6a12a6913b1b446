using PRIRORA.NetworkTypes;
using System;
using System.Collections.Generic;

namespace Project
{
    /// <summary>
    /// A class representing the data of a single project item.
    /// </summary>
    internal class TextFileTypeDatabaseEditor
    {
        /// <summary>
        /// The project item this data relates to.
        /// </summary>
        private IProjectItem item;

        /// <summary>
        /// A list of serializers that perform transformations on the [de]serialized data.
        /// </summary>
        private List<IMementoSerializer> serializers;

        /// <summary>
        /// Specifies serialization/deserializtion scheme to use on demand.
        /// </summary>
        private MementoSerializationScheme defaultSerializationScheme;

        /// <summary>
        /// Specifies the serialization/deserialization callback to use on demand.
        /// </summary>
        private SerializationSchemeDelegate serializationSchemeCallback;

        /// <summary>
        /// A flag indicating whether this value should always be [de]serialized without data.
        /// </summary>
        private bool datalessItem;

        /// <summary>
        /// New data starts with an empty serializer list and is not dataless.
        /// </summary>
        public TextFileTypeDatabaseEditor(IProjectItem projectItem)
        {
            Item = projectItem;
            Serializers = new List<IMementoSerializer>();
            DatalessItem = false;
        }

        /// <summary>
        /// The project item associated with the project item data.
        /// </summary>
        public IProjectItem Item { get { return item; } private set { item = value; } }

        public virtual IProjectItem ExtractBuilder(string itemName)
        {
            // String.Equals is ordinal and case-sensitive, so a name differing only in case is not
            // found, and a null name returns null.
            return String.Equals(Item.Name(), itemName) ? Item : null;
        }

        /// <summary>
        /// Creates the project item memento data.
        /// </summary>
        /// <returns>The project item memento data.</returns>
        public virtual IEnumerable<ItemStatusData> CloneQueue()
        {
            // A single item always reports as a file, with no children.
            return new List<ItemStatusData> { PublishEditor(Item, ProjectItemType.File) };
        }

        /// <summary>
        /// Defines the transformations to apply to the data on [de]serialzation.
        /// </summary>
        public List<IMementoSerializer> Serializers { get { return serializers; } set { serializers = value; } }

        /// <summary>
        /// This scheme is only stored here; nothing in this class reads it.
        /// </summary>
        public MementoSerializationScheme DefaultSerializationScheme { get { return defaultSerializationScheme; } set { defaultSerializationScheme = value; } }

        /// <summary>
        /// The callback is only stored here; it may be null if never set.
        /// </summary>
        public SerializationSchemeDelegate SerializationSchemeCallback { get { return serializationSchemeCallback; } set { serializationSchemeCallback = value; } }

        /// <summary>
        /// Indicates whether data should be [de]serialzied for this type
        /// Default is false, but some components (such as tab selection)
        /// do not make sense without the data
        /// </summary>
        public bool DatalessItem { get { return datalessItem; } set { datalessItem = value; } }

        /// <summary>
        /// Creates a project item memento.
        /// </summary>
        /// <param name="projectItem">The project item to report on.</param>
        /// <param name="itemType">The type to report for the item.</param>
        /// <returns>A project item memento.</returns>
        protected ItemStatusData PublishEditor(IProjectItem projectItem, ProjectItemType itemType)
        {
            // The status is Updated only while the item has unsaved data, otherwise Normal; the
            // client name is left empty.
            return new ItemStatusData()
            {
                ClientName = "",
                ItemName = projectItem.Name(),
                ItemType = itemType,
                ModStatus = projectItem.UnsavedData() ? ModificationStatus.Updated : ModificationStatus.Normal
            };
        }
    }
}
