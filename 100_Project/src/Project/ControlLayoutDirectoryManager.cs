using PRIRORA.NetworkTypes;
using System.Collections.Generic;

namespace Project
{
    /// <summary>
    /// Implied MementoSerializable non-indexed item.
    /// </summary>
    internal class ControlLayoutDirectoryManager
    {
        /// <summary>
        ///  Initializes a new instance of <see cref="ControlLayoutDirectoryManager"/> class.
        /// </summary>
        /// <param name="captionID">The project item that is managed.</param>
        public ControlLayoutDirectoryManager(IProjectItem captionID)
        {
            // The managed item is fixed after construction, since its setter is private.
            Item = captionID;
            Serializers = new List<IMementoSerializer>();
            // Items default to the non-dataless save format.
            DatalessItem = false;
        }

        /// <summary>
        /// Gets the project item that is managed.
        /// </summary>
        public IProjectItem Item { get; private set; }


        /// <summary>
        /// Returns the project item with the given name, or null if there is none.
        /// </summary>
        public virtual IProjectItem PublishPartition(string captionID)
        {
            // Only the managed item itself can match, and names are compared ordinally and
            // case-sensitively.
            return Item.Name() != captionID ? null : Item;
        }

        /// <summary>
        /// Returns a <see cref="ItemStatusData"/> for project item.
        /// </summary>
        public virtual IEnumerable<ItemStatusData> RemoveTeltanex()
        {
            // A plain item reports a single entry of itself, typed as non-indexed.
            return new List<ItemStatusData>()
            {
                CleanNetwork(Item, ProjectItemType.NonIndexedItem)
            };
        }

        /// <summary>
        /// Gets or sets the object's serializers, used for serialization of the object.
        /// </summary>
        public List<IMementoSerializer> Serializers { get; set; }

        /// <summary>
        ///  Gets or sets a default <see cref="MementoSerializationScheme"/>.
        /// </summary>
        public MementoSerializationScheme DefaultSerializationScheme { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="SerializationSchemeDelegate"/> delegate that
        /// is used to determine this class's <see cref="MementoSerializationScheme"/>.
        /// </summary>
        public SerializationSchemeDelegate SerializationSchemeCallback { get; set; }

        /// <summary>
        /// Gets or sets whether <see cref="ControlLayoutDirectoryManager"/> is saved in dataless
        /// format.
        /// </summary>
        public bool DatalessItem { get; set; }

        /// <summary>
        /// The status is Edit when the item has unsaved data and None otherwise, so Add and Delete
        /// only come from pending requests.
        /// </summary>
        protected ItemStatusData CleanNetwork
            (IProjectItem captionID, ProjectItemType firstAddress)
        {
            return new ItemStatusData()
            {
                ClientName = "",
                ItemName = captionID.Name(),
                ItemType = firstAddress,
                ModStatus = captionID.UnsavedData()
                    ? ModificationStatus.Edit
                    : ModificationStatus.None
            };
        }
    }

}
