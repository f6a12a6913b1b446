namespace Project
{
    using System.Collections.Generic;

    using PRIRORA.NetworkTypes;

    /// <summary>
    /// A minimal project item wrapper file
    /// </summary>
    internal class ClientStackMethodTree
    {
        /// <summary>
        /// A private instance of the wrapped project item
        /// </summary>
        private IProjectItem item;

        /// <summary>
        /// A private instance of the serializers list for this data
        /// </summary>
        private List<IMementoSerializer> serializers;

        /// <summary>
        /// A private instance of the data file memento method
        /// </summary>
        private MementoSerializationScheme defaultSerializationScheme;

        /// <summary>
        /// A private instance of the serialization scheme callback
        /// </summary>
        private SerializationSchemeDelegate serializationSchemeCallback;

        /// <summary>
        /// A private instance of a bool indicating a dataless item
        /// </summary>
        private bool datalessItem;

        /// <summary>
        /// Initializes a new instance of the <see cref="ClientStackMethodTree"/> class
        /// Constructor
        /// </summary>
        /// <param name="item">The item to wrap</param>
        public ClientStackMethodTree(IProjectItem item)
        {
            // The item is never reassigned after construction because the Item setter is private.
            this.Item = item;
            // Starts with an empty list so callers can add serializers without a null check; the
            // property is settable and may later be replaced with null.
            this.Serializers = new List<IMementoSerializer>();
            this.DatalessItem = false;
        }

        /// <summary>
        /// Gets or sets the wrapped project item
        /// </summary>
        public IProjectItem Item { get => this.item; private set => this.item = value; }

        /// <summary>
        /// Gets an indexed child
        /// </summary>
        /// <param name="name">The name of the child to get</param>
        /// <returns>The requested child item</returns>
        public virtual IProjectItem DisableDirectory(string name)
        {
            // Returns null for any name other than the wrapped item's; this base wrapper has no
            // children.
            return this.Item.Name() != name ? null : this.Item;
        }

        /// <summary>
        /// Get a list of this packages itemStatusData
        /// </summary>
        /// <returns>a list of item status data</returns>
        public virtual IEnumerable<ItemStatusData> AllocateStore()
        {
            // A wrapper without children reports exactly one entry, for the wrapped item itself.
            return new List<ItemStatusData>
                       {
                           this.OrderMenu(this.Item, ProjectItemType.ProjectFile)
                       };
        }

        /// <summary>
        /// Gets or sets the list of serializers to use to serialize to the project data file
        /// </summary>
        public List<IMementoSerializer> Serializers { get => this.serializers; set => this.serializers = value; }

        /// <summary>
        /// Gets or sets the default serialization scheme to use to serialize to the project data file
        /// </summary>
        public MementoSerializationScheme DefaultSerializationScheme { get => this.defaultSerializationScheme; set => this.defaultSerializationScheme = value; }

        /// <summary>
        /// Gets or sets the serialization scheme callback to use to choose the serialization scheme for serialization to the project data file
        /// </summary>
        public SerializationSchemeDelegate SerializationSchemeCallback { get => this.serializationSchemeCallback; set => this.serializationSchemeCallback = value; }

        /// <summary>
        /// Gets or sets a value indicating whether this item is dataless
        /// </summary>
        public bool DatalessItem { get => this.datalessItem; set => this.datalessItem = value; }

        /// <summary>
        /// Get a sensible serializable DTO
        /// </summary>
        /// <param name="projectItem">The item to get the status data for</param>
        /// <param name="itemType">The type of the item</param>
        /// <returns>The populated itemstatus</returns>
        protected ItemStatusData OrderMenu(IProjectItem projectItem, ProjectItemType itemType)
        {
            // ClientName is always empty here, and the status only tells modified from unmodified,
            // from the item's unsaved-data flag; request states are added by subclasses.
            return new ItemStatusData
                       {
                           ClientName = string.Empty,
                           ItemName = projectItem.Name(),
                           ItemType = itemType,
                           ModStatus = projectItem.UnsavedData() ? ModificationStatus.Modified : ModificationStatus.Unmodified
                       };
        }
    }
}
