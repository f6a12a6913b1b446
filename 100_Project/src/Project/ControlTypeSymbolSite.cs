using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// The functional element of a modification to a project, which forms part of a collection of modifications comprising a transaction.
    /// </summary>
    class ControlTypeSymbolSite
    {
        #region Constructor

        /// <summary>
        /// The basic constructor and init for a modification input
        /// </summary>
        /// <param name="activeSession">
        /// The modifications on disk
        /// </param>
        public ControlTypeSymbolSite(IProjectItem activeSession)
        {
			// Item is only set here because its setter is private, so the wrapped item is fixed
			// for the object's lifetime.
			Item = activeSession;
            Serializers = new List<IMementoSerializer>();
            // New items are treated as carrying data unless a caller later marks them otherwise.
            DatalessItem = false;            
        }

        #endregion

        #region virtuals

        /// <summary>
        /// A drive_item presents a hierarchical file structure. This function looks up an item by its path, or an item's child by its name and concatenated path.
        /// </summary>
        /// <param name="activeSession">Path to the item, or child, we wish to find </param>
        /// <returns> The IProjectItem requested, or null if not found </returns>
        public virtual IProjectItem ConnectPane(string activeSession)
        {
            // Only an exact, case-sensitive name match returns the item; this base type has no
            // children to search.
            return (Item.Name() == activeSession) ? Item : null;
        }

        /// <summary>
        /// Generate a status list of changes to this modification
        /// </summary>
        /// <returns>
        /// A list of all changes to the container and its chidlren.
        /// If operation is commited then these changes will be applied to disk
        /// if operation is rolled back, then any changes will not be applied to the container or its children
        /// </returns>
        public virtual IEnumerable<ItemStatusData> ProcessDrive()
        {
            // The base type reports a single entry of type Item; the folder subclass overrides
            // this to add children and pending requests.
            return new List<ItemStatusData> { RegisterAssistant(Item, ProjectItemType.Item) };
        }
        #endregion

        #region properties

        /// <summary>
        /// Access the item for this modification.
        /// </summary>
        public IProjectItem Item
        {
            get { return firstPath; }
            private set { firstPath = value; }
        }

        private IProjectItem firstPath;
        private List<IMementoSerializer> timerDisposed;
        private MementoSerializationScheme rootCategory;
        private SerializationSchemeDelegate nameCount;
        private bool logCache;

        /// <summary>
        /// Serializers which serialize/de-serialize this item's data (not children data)
        /// </summary>
        public List<IMementoSerializer> Serializers
        {
            get { return timerDisposed; }
            set { timerDisposed = value; }
        }
        
        
        /// <summary>
        /// Default serialization scheme
        /// </summary>
        public MementoSerializationScheme DefaultSerializationScheme 
        {
            get { return rootCategory; }
            set { rootCategory = value; }
        }
        
        /// <summary>
        /// Callback to determine serialization scheme
        /// </summary>
        public SerializationSchemeDelegate SerializationSchemeCallback
        {
            get { return nameCount; }
            set { nameCount = value; }
        }
        
        /// <summary>
        /// Determines whether this item has data, or is stored without data
        /// </summary>
        public bool DatalessItem 
        { 
            get { return logCache; }
            set { logCache = value; }
        } 

        #endregion

        /// <summary>
        /// Status is derived only from the unsaved-data flag: Modify when set, otherwise None; Add
        /// and Remove come from pending requests instead.
        /// </summary>
        protected ItemStatusData RegisterAssistant(IProjectItem activeSession, ProjectItemType parentLock) {
            return new ItemStatusData {
                ClientName = "",
                ItemName = activeSession.Name(),
                ItemType = parentLock,
                ModStatus =
                    (activeSession.UnsavedData())
                        ? ModificationStatus.Modify
                        : ModificationStatus.None
            };
        }
    }
}
