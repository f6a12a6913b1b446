using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// A base item within a drive_item hierarchy.
    /// Can change its name, cannot change content.
    /// Can have one or more children.
    /// </summary>
    class DirectoryQueueSymbolSite : ControlTypeSymbolSite
    {
        private static readonly SeverityTraceSource optionsDictionary = new SeverityTraceSource("IndexingItemData");

        private List<IProjectItem> parentLock;
        private readonly List<CommandTypeSymbolSite> optionsCache;
        private List<IMementoSerializer> managerCollection;
        private MementoSerializationScheme valuesPosition;

        #region Construction

        /// <summary>
        /// Create an IndexingItemData that can contain children
        /// </summary>
        /// <param name="activeSession">The item held by this container</param>
        public DirectoryQueueSymbolSite(IProjectItem activeSession)
            : base(activeSession)
        {
            parentLock = new List<IProjectItem>();
            optionsCache = new List<CommandTypeSymbolSite>();
            ChildSerializers = new List<IMementoSerializer>();
        }

        #endregion

        /// <summary>
        /// Access to child Serializers
        /// </summary>
        public List<IMementoSerializer> ChildSerializers
        {
            get { return managerCollection; }
            set { managerCollection = value; }
        }

        /// <summary>
        /// Access to default Serialization scheme for children
        /// </summary>
        public MementoSerializationScheme ChildDefaultSerializationScheme
        {
            get { return valuesPosition; }
            set { valuesPosition = value; }
        }

        /// <summary>
        /// A drive_item presents a hierarchical file structure. This function looks up an item by its path, or an item's child by its name and concatenated path.
        /// </summary>
        /// <param name="activeSession">Path to the item, or child, we wish to find </param>
        /// <returns> The IProjectItem requested, or null if not found </returns>
        public override IProjectItem ConnectPane(string activeSession) {
            // if requested item is this container's parent then return it since it is the base match we are looking for
            if (activeSession == Item.Name())
                return Item;

            // Committed children are searched before pending requests, so a name present in both
            // resolves to the committed item.
            var optionsSymbolSite = parentLock.FirstOrDefault(i => i.Name() == activeSession); 
            if (optionsSymbolSite != null) {
                return optionsSymbolSite;
            }

            var commandTypeSymbolSite = optionsCache.FirstOrDefault(j => j.RequestedItem.Name() == activeSession);
            // Returns the item of a pending add or remove as well, so lookups see requested
            // children before the save applies them.
            return commandTypeSymbolSite?.RequestedItem;
        }

        /// <summary>
        /// Create a request to alter the container's item's children. I call this a "request", because a drive_item might be locked against changes by some third-party.
        /// If that is the case then changes will be posted, waiting for the third-party to permit modification. 
        /// The view of modifications while the third-party holds the lock will contain the requests, but not the modification.
        /// The modification will eventually be carried out (for example, on a commit.)
        /// </summary>
        /// <param name="activeSession">The request itself</param>
        public void ReduceAction(CommandTypeSymbolSite activeSession) {
            optionsDictionary.TraceEvent(TraceEventType.Information, 0,
                                       "CreateRequest called with {0}", activeSession);

            // Children must share the parent's major data version; this is checked before any
            // lookup so a mismatched request is never queued.
            if (activeSession.RequestedItem.DataMajorVersion() != Item.DataMajorVersion())
                throw new InvalidOperationException(
                    "Indexed child item cannot have different Major data version to parent.");

            // Requests are keyed by child name; the latest pending request for the name decides
            // how a new request is handled.
            var optionsSerializer = optionsCache.FindLast(i => i.RequestedItem.Name() == activeSession.RequestedItem.Name());
            // Looks up the committed child of the same name, which decides whether an add or
            // remove is meaningful.
            var itemOptionsSerializer = parentLock.FirstOrDefault(i => i.Name() == activeSession.RequestedItem.Name());

            if(optionsSerializer == null) {
                // A remove is queued only when the child already exists; otherwise it is traced as
                // an error and then falls through to the add check, which returns because the type
                // is not Add.
                if(activeSession.ItemRequestType == RequestType.Remove) {
                    if(itemOptionsSerializer != null) {
                        optionsCache.Add(activeSession);
                        return;
                    }
                    optionsDictionary.TraceEvent(TraceEventType.Error, 0,
                                                   "Cannot request to remove item {0} that does not exist.",
                                                   activeSession.RequestedItem.Name());
                }
                // Request types other than Add and Remove are dropped here without a trace.
                if(activeSession.ItemRequestType != RequestType.Add)
                    return;
                // An add is queued only when no child of that name exists yet.
                if(itemOptionsSerializer == null) {
                    optionsCache.Add(activeSession);
                } else {
                    optionsDictionary.TraceEvent(TraceEventType.Error, 0,
                                                 "Cannot request to add item {0} that already exists",
                                                 activeSession.RequestedItem.Name());
                }
            }
            else
            {
                // A second request of the same type for the same name is rejected, so the pending
                // list never holds two consecutive requests of one type for one child.
                if (optionsSerializer.ItemRequestType == activeSession.ItemRequestType)
                    optionsDictionary.TraceEvent(TraceEventType.Error, 0,
                                                   "Cannot add duplicate request {0} for {1}", activeSession.ItemRequestType, activeSession.RequestedItem.Name());
                else
                {
                    // An opposite request replaces the pending one rather than cancelling it, e.g.
                    // a pending Add followed by a Remove leaves only the Remove queued. A pending
                    // Remove is kept, so the save removes the old child before adding the new one.
                    if (optionsSerializer.ItemRequestType != RequestType.Remove)
                        optionsCache.Remove(optionsSerializer);
                    optionsCache.Add(activeSession);
                }
            }
        }

        /// <summary>
        /// Called when project repository has been saved to cause modifications made through requests made to this item container's
        /// children to be serialized to storage.
        /// </summary>
        public void UnregisterXmlFile()
        {
            foreach (var commandTypeSymbolSite in optionsCache)
            {
                if (commandTypeSymbolSite.ItemRequestType == RequestType.Remove)
                {
                    // The unsaved flag is cleared on removed items so they no longer report as
                    // modified once dropped from the children.
                    commandTypeSymbolSite.RequestedItem.ClearUnsavedDataFlag();
                    parentLock.Remove(commandTypeSymbolSite.RequestedItem);
                }
                else
                    parentLock.Add(commandTypeSymbolSite.RequestedItem);
            }

            // Pending requests are discarded only after all have been applied, so a save consumes
            // each request exactly once.
            optionsCache.Clear();
            
            // Children are re-sorted after every save, e.g. "item2" sorts before "item10" under
            // the natural, case-sensitive comparer.
            parentLock = parentLock.OrderBy(i => i.Name(), NaturalSortComparer.AscendingCaseSensitive).ToList(); 
        }

        /// <summary>
        /// Generate a status list of changes to this container and its children
        /// </summary>
        /// <returns>
        /// A list of all changes to the container and its chidlren.
        /// If operation is commited then these changes will be applied to disk
        /// if operation is rolled back, then any changes will not be applied to the container or its children
        /// </returns>
        public override IEnumerable<ItemStatusData> ProcessDrive() {
            // The container itself is always the first entry, reported as a folder.
            var activeSession = new List<ItemStatusData> {RegisterAssistant(Item, ProjectItemType.Folder)};

            // Committed children are listed first; a pending request for the same name then
            // replaces that entry.
            parentLock.ToList().ForEach(j => activeSession.Add(RegisterAssistant(j, ProjectItemType.File)));

            foreach (var normalTypeSymbolSite in optionsCache) {
                var icFileTypeSymbolSite = normalTypeSymbolSite;
                // Matches by name, so a pending request also replaces the container's own entry if
                // the names coincide.
                var prev = activeSession.Find(r => r.ItemName == icFileTypeSymbolSite.RequestedItem.Name());
                if (prev != null) {
                    activeSession.Remove(prev);
                }

                activeSession.Add(new ItemStatusData {
                    ClientName = "",
                    ItemName = icFileTypeSymbolSite.RequestedItem.Name(),
                    ItemType = ProjectItemType.File,
                    ModStatus = IncreaseDeployment(icFileTypeSymbolSite.ItemRequestType)
                });
            }
            return activeSession;
        }

        private ModificationStatus IncreaseDeployment(RequestType activeSession) {
            // Any request type other than Add maps to Remove.
            return activeSession != RequestType.Add ? ModificationStatus.Remove : ModificationStatus.Add;
        }
    }
}
