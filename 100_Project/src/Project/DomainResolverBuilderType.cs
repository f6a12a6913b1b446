/*
 * Keeps a parent project item's child items along with a queue of pending add and remove requests
 * for those children. BuildImage checks each request against the current children and queues it.
 * RegisterReference later applies the queue to the child list and re-sorts it by name.
 * EnableAspect and DeleteClient read both lists, so lookups and status reports include requests
 * that have not been applied yet. Both lists are matched by item name, and because requests enter
 * the queue only through BuildImage, it holds at most one request per name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System.Diagnostics;

namespace Project
{
    /// <inheritdoc />
    internal class DomainResolverBuilderType : DatabaseServiceBuilderType
    {
        /// <summary>
        /// Children already applied; RegisterReference replaces this list with a name-sorted copy
        /// each time it runs.
        /// </summary>
        private List<IProjectItem> propStore;
        /// <summary>
        /// Requests queued by BuildImage and not yet applied by RegisterReference.
        /// </summary>
        private readonly List<PageTableBuilderType> timerEnabled;
        private static readonly SeverityTraceSource optionsPosition = new SeverityTraceSource("IndexingItemData", true);

        public DomainResolverBuilderType(IProjectItem parentName) : base(parentName)
        {
            propStore = new List<IProjectItem>();
            timerEnabled = new List<PageTableBuilderType>();
            ChildSerializers = new List<IMementoSerializer>();
        }
        /// <summary>
        /// List of serializers for the child Dm Items
        /// </summary>        
        public List<IMementoSerializer> ChildSerializers { get; set; }
        /// <summary>
        /// Default serializer for child Dm Items
        /// </summary>        
        public MementoSerializationScheme ChildDefaultSerializationScheme { get; set; }

        /// <summary>
        /// Enabled item in project.
        /// </summary>
        /// <param name="parentName">Item name.</param>
        /// <returns>Project item.</returns>
        public override IProjectItem EnableAspect(string parentName)
        {
            //instead we check the parent item
            if (parentName == Item.Name())
            {
                return Item;
            }
            // Children are searched before the queue, and a queued Remove still returns its item,
            // so a child marked for removal can be found until RegisterReference runs.
            var done = propStore.FirstOrDefault(item => item.Name() == parentName);
            if (done != null)
            {
                return done;
            }
            var print = timerEnabled.FirstOrDefault(item => item.RequestedItem.Name() == parentName);
            // Null when neither the parent, a child nor a queued request has this name.
            return print?.RequestedItem;
        }

        /// <summary> Building a page into the page tables.</summary>
        /// <exception cref="InvalidOperationException">Major data version cannot be different from parent.</exception>
        /// <param name="parentName">The page.</param>
        public void BuildImage(PageTableBuilderType parentName)
        {
            optionsPosition.TraceEvent(TraceEventType.Verbose, 0, "CreateRequest called with {0}", parentName);
            // This check runs before any list is touched, so a request that throws leaves the
            // queue and the children unchanged.
            if (parentName.RequestedItem.DataMajorVersion() != Item.DataMajorVersion())
            {
                throw new InvalidOperationException("Indexed child item cannot have different Major data version to parent.");
            }
            var propExpression = timerEnabled.Find(item => item.RequestedItem.Name() == parentName.RequestedItem.Name());
            var reloadMechanism = propStore.FirstOrDefault(item => item.Name() == parentName.RequestedItem.Name());

            // With no queued request for this name, a Remove needs an existing child and an Add
            // needs no child of that name. A failed request is traced rather than thrown, and any
            // request type other than these two is dropped without a trace.
            if (propExpression == null)
            {
                if (parentName.ItemRequestType == RequestType.Remove)
                {
                    if (reloadMechanism != null)
                    {
                        timerEnabled.Add(parentName);
                    }
                    else
                    {
                        optionsPosition.TraceEvent(TraceEventType.Error, 0, "Cannot request to remove item {0} that does not exist.", parentName.RequestedItem.Name());
                    }
                }
                else if (parentName.ItemRequestType == RequestType.Add)
                {
                    if (reloadMechanism == null)
                    {
                        timerEnabled.Add(parentName);
                    }
                    else
                    {
                        optionsPosition.TraceEvent(TraceEventType.Error, 0, "Cannot request to add item {0} that already exists", parentName.RequestedItem.Name());
                    }
                }
                return;
            }
            // A second request of the same type is ignored, and an opposite one replaces the
            // queued one. For example, a queued Remove of child A followed by an Add of A leaves
            // only the Add, which RegisterReference then applies as a replacement of A.
            if (propExpression.ItemRequestType == parentName.ItemRequestType)
            {
                optionsPosition.TraceEvent(TraceEventType.Error, 0, "Cannot add duplicate request {0} for {1}", parentName.ItemRequestType, parentName.RequestedItem.Name());
                return;
            }
            timerEnabled.Remove(propExpression);
            timerEnabled.Add(parentName);
        }
        /// <summary>
        /// Registers for reference.
        /// </summary>
        public void RegisterReference()
        {
            foreach (var target in timerEnabled)
            {
                if (target.ItemRequestType == RequestType.Remove)
                {
                    target.RequestedItem.ClearUnsavedDataFlag();
                    // The child is removed by the list's equality test on the item itself, whereas
                    // an add matches existing children by name.
                    propStore.Remove(target.RequestedItem);
                }
                else
                {
                    // An add that replaced a pending removal of a child replaces that child.
                    propStore.RemoveAll(item => item.Name() == target.RequestedItem.Name());
                    propStore.Add(target.RequestedItem);
                }
            }
            // Emptying the queue here means each request is applied only once.
            timerEnabled.Clear();
            // Children are ordered by name with NaturalSortComparer in ascending order.
            propStore = propStore.OrderBy(PrintPage, PRIRORA.UtilsLib.NaturalSortComparer.Ascending).ToList();
        }
        /// <summary>
        /// Deletes the client.
        /// </summary>
        /// <returns>Status.</returns>
        public override IEnumerable<ItemStatusData> DeleteClient()
        {
            var statusData = new List<ItemStatusData>();
            statusData.Add(DeleteFunction(Item, ProjectItemType.SiteRoot));
            propStore.ToList().ForEach(device => { statusData.Add(DeleteFunction(device, ProjectItemType.ItemConfig)); });

            foreach (var createStatus in timerEnabled)
            {
                ItemStatusData currentItem;
                // A queued request overrides the status that DeleteFunction gave a child of the
                // same name; only the first matching entry is removed.
                currentItem = statusData.Find(status => status.ItemName == createStatus.RequestedItem.Name());
                if (currentItem != null)
                {
                    statusData.Remove(currentItem);
                }
                statusData.Add(new ItemStatusData
                {
                    ClientName = "",
                    ItemName = createStatus.RequestedItem.Name(),
                    ItemType = ProjectItemType.ItemConfig,
                    ModStatus = PublishQueue(createStatus.ItemRequestType)
                });
            }
            return statusData;
        }

        private ModificationStatus PublishQueue(RequestType parentName)
        {
            // Add maps to New; Remove, and any other request type, maps to Modified.
            return parentName == RequestType.Add ? ModificationStatus.New : ModificationStatus.Modified;
        }

        /// <summary>
        /// Key selector for the name sort in RegisterReference.
        /// </summary>
        private static string PrintPage(IProjectItem parentName)
        {
            return parentName.Name();
        }
        
    }
}
