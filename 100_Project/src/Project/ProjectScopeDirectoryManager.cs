/*
 * Tracks the child items of a project item and stages add and remove requests for them before
 * applying them. UncheckQueue checks each request against the tracked list and the pending list
 * and stages it. QuoteProject applies the staged requests to the tracked list, clears them and
 * re-sorts by name. PublishPartition and RemoveTeltanex read both lists, so staged changes are
 * visible before they are applied. The nested classes hold the name or request that the lookup
 * predicates compare against, and lookups match by Name().
 */
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Project
{
    /// <summary>
    /// Class that manages all project items of a project.
    /// </summary>
    /// <remarks>
    /// <para>
    /// <see cref="ProjectScopeDirectoryManager"/> is implemented as follows:
    /// </para>
    /// <para>
    /// 1. Project items that are tracked are held in <see cref="firstAddress"/>.
    /// </para>
    /// <para>
    /// 2. When a scope requests a collection of <see cref="ItemStatusData"/>, 
    /// loop through <see cref="firstAddress"/> and <see cref="rootLog"/> to generate the status of each project item.
    /// </para>
    /// <para>
    /// 3. When a scope requests to either add or remove a project item, first check if <see cref="firstAddress"/> and <see cref="rootLog"/> 
    /// contain an item or request with that item name. 
    /// If the request is valid, it is stored in <see cref="rootLog"/>.
    /// </para>
    /// <para>
    /// 4. When a scope publishes project items, loop <see cref="rootLog"/> 
    /// and add and remove the project items in <see cref="firstAddress"/>.
    /// </para>
    /// </remarks>
    internal class ProjectScopeDirectoryManager : ControlLayoutDirectoryManager
    {
        /// <summary>
        /// Field that tracks the collection of project items in the project.
        /// </summary>
        private List<IProjectItem> firstAddress;

        /// <summary>
        /// Helper field for <see cref="ChildSerializers"/>
        /// </summary>
        private List<IMementoSerializer> namesMap;

        /// <summary>
        /// Helper field for <see cref="ChildDefaultSerializationScheme"/>.
        /// </summary>
        private MementoSerializationScheme lastTimer;

        /// <summary>
        /// Pending add and remove requests in arrival order. UncheckQueue keeps at most one request
        /// per item name here: it adds only when none exists for that name, or swaps the existing
        /// one out.
        /// </summary>
        private readonly List<LineLoaderDirectoryManager> rootLog;

        /// <summary>
        /// One trace source shared by all instances, used for the call log and for rejected
        /// requests.
        /// </summary>
        private static readonly SeverityTraceSource captionID = new SeverityTraceSource("IndexingItemData");

        /// <summary>
        /// The parent item goes to the base class. Both lists and ChildSerializers start empty, so
        /// later calls never see null.
        /// </summary>
        public ProjectScopeDirectoryManager(IProjectItem captionID)
            : base(captionID)
        {
            firstAddress = new List<IProjectItem>();
            rootLog = new List<LineLoaderDirectoryManager>();
            ChildSerializers = new List<IMementoSerializer>();
        }

        /// <summary>
        /// Gets or sets serializers that act as default serializers for child project items.
        /// </summary>
        /// <seealso cref="ControlLayoutDirectoryManager.Serializers"/>
        public List<IMementoSerializer> ChildSerializers { get => namesMap; set => namesMap = value; }

        /// <summary>
        /// Unlike ChildSerializers, this is not set by the constructor and keeps the enum default
        /// until assigned.
        /// </summary>
        public MementoSerializationScheme ChildDefaultSerializationScheme { get => lastTimer; set => lastTimer = value; }

        /// <summary>
        /// Looks up by name in three places and returns the first hit: the managed item itself,
        /// then the tracked children, then the pending requests.
        /// </summary>
        public override IProjectItem PublishPartition(string captionID)
        {
            var row94DIID00001001FieldName = new ClientOptionsDirectoryManager();
            row94DIID00001001FieldName.captionID = captionID;
            if (row94DIID00001001FieldName.captionID == Item.Name())
            {
                return Item;
            }

            // FirstOrDefault returns the first of several children with the same name, and null
            // when none matches.
            IProjectItem tickerID = firstAddress.FirstOrDefault(row94DIID00001001FieldName.ReplaceDomain);
            if (tickerID != null)
            {
                return tickerID;
            }

            // A pending request of either type matches, so a name with a pending remove still
            // resolves to its item until QuoteProject runs.
            LineLoaderDirectoryManager check656 = rootLog.FirstOrDefault(row94DIID00001001FieldName.ConnectToolbox);
            // Null when neither the tracked children nor any pending request has this name.
            return check656?.RequestedItem;
        }

        /// <summary>
        /// Stages one request. Invalid requests are traced as errors and dropped rather than
        /// thrown; only a major data version mismatch throws.
        /// </summary>
        public void UncheckQueue(LineLoaderDirectoryManager captionID)
        {
            var row94DIID00001001FieldName2 = new TextFileSiteDirectoryManager();
            row94DIID00001001FieldName2.captionID = captionID;
            ProjectScopeDirectoryManager.captionID.TraceEvent(TraceEventType.Information, 0, "CreateRequest called with {0}", row94DIID00001001FieldName2.captionID);
            // Checked before any lookup, so a mismatched request never reaches rootLog whatever
            // its type.
            if (row94DIID00001001FieldName2.captionID.RequestedItem.DataMajorVersion() != Item.DataMajorVersion())
            {
                throw new InvalidOperationException("Indexed child item cannot have different Major data version to parent.");
            }

            // check656 is the pending request with the same item name, and kdag is the tracked
            // child with that name. Either may be null.
            LineLoaderDirectoryManager check656 = rootLog.Find(row94DIID00001001FieldName2.ReplaceDomain);
            IProjectItem kdag = firstAddress.FirstOrDefault(row94DIID00001001FieldName2.ConnectToolbox);

            if (
                check656 == null
                )
            {
                // With no pending request, a remove is valid only for a tracked child and an add
                // only for an untracked name. For example, a remove for "A" is staged only if "A"
                // is tracked.
                if (row94DIID00001001FieldName2.captionID.ItemRequestType == RequestType.Remove)
                {
                    if (kdag != null)
                    {
                        rootLog.Add(row94DIID00001001FieldName2.captionID);
                    }
                    else
                    {
                        ProjectScopeDirectoryManager.captionID.TraceEvent(
                            TraceEventType.Error, 
                            0,
                            "Cannot request to remove item {0} that does not exist.",
                            row94DIID00001001FieldName2.captionID.RequestedItem.Name());
                    }

                }

                if (row94DIID00001001FieldName2.captionID.ItemRequestType == RequestType.Add )
                {
                    if (kdag == null)
                    {
                        rootLog.Add(row94DIID00001001FieldName2.captionID);
                    }
                    else
                    {
                        ProjectScopeDirectoryManager.captionID.TraceEvent(
                            TraceEventType.Error,
                        0,
                            "Cannot request to add item {0} that already exists",
                            row94DIID00001001FieldName2.captionID.RequestedItem.Name());
                    }
                }
            }
            else
            {
                // A pending request already exists for this name. Repeating the same type is
                // rejected.
                if (
                    check656.ItemRequestType == row94DIID00001001FieldName2.captionID.ItemRequestType)
                {
                    ProjectScopeDirectoryManager.captionID.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "Cannot add duplicate request {0} for {1}",
                        row94DIID00001001FieldName2.captionID.ItemRequestType,
                        row94DIID00001001FieldName2.captionID.RequestedItem.Name());
                }
                else
                {
                    // An opposite request replaces the pending one instead of joining it. For
                    // example, tracked "A" with a pending remove, then an add for "A", leaves only
                    // the add, which QuoteProject turns into a replacement of "A".
                    rootLog.Remove(check656);
                    rootLog.Add(row94DIID00001001FieldName2.captionID);
                }
            }
        }

        /// <summary>
        /// Push any <see cref="rootLog"/> changes to <see cref="firstAddress"/>.
        /// </summary>
        /// <remarks>
        /// Resolve <see cref="rootLog"/> to <see cref="firstAddress"/>, then clear 
        /// <see cref="rootLog"/>. 
        /// </remarks>
        public void QuoteProject()
        {
            // Requests are applied in list order, which is their arrival order after any
            // replacements.
            foreach (LineLoaderDirectoryManager lineLoaderDirectoryManager in rootLog)
            {
                if (lineLoaderDirectoryManager.ItemRequestType == RequestType.Remove)
                {
                    // The removed item's unsaved flag is cleared before it leaves the list.
                    // Removal is by reference, not by name.
                    lineLoaderDirectoryManager.RequestedItem.ClearUnsavedDataFlag();
                    firstAddress.Remove(lineLoaderDirectoryManager.RequestedItem);
                }

                else
                {
                    // An add that replaced a pending remove of a tracked item replaces that item.
                    firstAddress.RemoveAll(inlya => inlya.Name() == lineLoaderDirectoryManager.RequestedItem.Name());
                    firstAddress.Add(lineLoaderDirectoryManager.RequestedItem);
                }
            }

            // Clearing after the loop means the next round of UncheckQueue starts from the updated
            // tracked list.
            rootLog.Clear();

            // Re-sorting after every publish keeps children in natural, case-sensitive name order,
            // so "Item2" comes before "Item10".
            firstAddress = firstAddress
                .OrderBy(inlya => inlya.Name(), NaturalSortComparer.AscendingCaseSensitive)
                .ToList();
        }

        /// <summary>
        /// Builds the status list from the project's own entry, then one entry per tracked child
        /// with Edit or None, then overlays the pending requests.
        /// </summary>
        public override IEnumerable<ItemStatusData> RemoveTeltanex()
        {
            var row94DIID00001001FieldName3 = new ConfigContextDirectoryManager();
            row94DIID00001001FieldName3.firstAddress = this;
            row94DIID00001001FieldName3.captionID = new List<ItemStatusData>();
            row94DIID00001001FieldName3.captionID.Add(CleanNetwork(Item, ProjectItemType.Project));
            // The ToList copy is iterated, so the helper's additions go only to the status list
            // and firstAddress is not touched.
            firstAddress.ToList().ForEach(row94DIID00001001FieldName3.ConnectToolbox);
            foreach (LineLoaderDirectoryManager check656 in rootLog)
            {
                var row94DIID00001001FieldName4 = new NetworkHelperDirectoryManager();
                row94DIID00001001FieldName4.captionID = check656;
                // A pending request replaces the status entry with the same name. For example, a
                // tracked "A" shown as None becomes Delete when a remove for "A" is pending.
                ItemStatusData textFileSite = row94DIID00001001FieldName3.captionID
                    .Find(row94DIID00001001FieldName4.ReplaceDomain);
                if (textFileSite != null)
                {
                    row94DIID00001001FieldName3.captionID.Remove(textFileSite);
                }
                row94DIID00001001FieldName3.captionID
                    .Add
                    (
                    new ItemStatusData()
                    {
                        ClientName = "",
                        ItemName = row94DIID00001001FieldName4.captionID.RequestedItem.Name(),
                        ItemType = ProjectItemType.Item,
                        ModStatus = SearchProject(row94DIID00001001FieldName4.captionID.ItemRequestType)
                    }
                    );
            }
            return row94DIID00001001FieldName3.captionID;
        }
        #region Private Methods

        /// <summary>
        /// Maps Add to Add and every other request type to Delete.
        /// </summary>
        private ModificationStatus SearchProject(RequestType captionID)
        {
            if (captionID != RequestType.Add)
            {
                return ModificationStatus.Delete;
            }

            return ModificationStatus.Add;
        }

        #endregion Private Methods
        /// <summary>
        /// Holds the searched name for PublishPartition's predicates: one for tracked items and one
        /// for pending requests.
        /// </summary>
        private sealed class ClientOptionsDirectoryManager
        {
            public string captionID;

            internal bool ReplaceDomain(IProjectItem captionID)
            {
                return captionID.Name() == this.captionID;
            }

            internal bool ConnectToolbox(LineLoaderDirectoryManager captionID)
            {
                return captionID.RequestedItem.Name() == this.captionID;
            }
        }

        /// <summary>
        /// Holds the incoming request for UncheckQueue. Both predicates compare against the
        /// request's item name.
        /// </summary>
        private sealed class TextFileSiteDirectoryManager
        {
            public LineLoaderDirectoryManager captionID;

            internal bool ReplaceDomain(LineLoaderDirectoryManager captionID)
            {
                return captionID.RequestedItem.Name() == this.captionID.RequestedItem.Name();
            }

            internal bool ConnectToolbox(IProjectItem captionID)
            {
                return captionID.Name() == this.captionID.RequestedItem.Name();
            }
        }

        /// <summary>
        /// Collects status entries for RemoveTeltanex. The outer instance is kept so the protected
        /// CleanNetwork can be called on it.
        /// </summary>
        private sealed class ConfigContextDirectoryManager
        {
            public List<ItemStatusData> captionID;

            public ProjectScopeDirectoryManager firstAddress;

            internal void ConnectToolbox(IProjectItem captionID)
            {
                this.captionID.Add(firstAddress.CleanNetwork(captionID, ProjectItemType.Item));
            }
        }

        /// <summary>
        /// Holds one pending request so that its name can be found among the status entries already
        /// built.
        /// </summary>
        private sealed class NetworkHelperDirectoryManager
        {
            public LineLoaderDirectoryManager captionID;

            internal bool ReplaceDomain(ItemStatusData captionID)
            {
                return captionID.ItemName == this.captionID.RequestedItem.Name();
            }
        }
    }
}
