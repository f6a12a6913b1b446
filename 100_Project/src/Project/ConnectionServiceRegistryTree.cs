/*
 * Extends the single-item tree with a list of child items and a queue of add and remove requests
 * for them. QuoteSymbol validates and queues each request, keeping at most one per item name.
 * SortForm and DisconnectDialog already reflect the queue before it is applied, and RebuildImage
 * commits the queue to the child list and empties it. Items are matched by name throughout, and
 * the trace source is shared by all instances.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;


namespace Project
{
  internal class ConnectionServiceRegistryTree : ConnectionFactoryRegistryTree
  {
    private List<IProjectItem> childItems;
    /// <summary>
    /// Only QuoteSymbol adds entries, and it replaces any entry with the same name, so the queue
    /// holds at most one request per item name until RebuildImage clears it.
    /// </summary>
    private readonly List<ConfigCollectionRegistryTree> pendingRequests;
    private List<IMementoSerializer> childSerializers;
    private MementoSerializationScheme childDefaultSerializationScheme;
    private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("IndexingItemData", true);
    public ConnectionServiceRegistryTree(IProjectItem item) : base(item)
    {
      childItems = new List<IProjectItem>();
      pendingRequests = new List<ConfigCollectionRegistryTree>();
      ChildSerializers = new List<IMementoSerializer>();
    }
    public List<IMementoSerializer> ChildSerializers
    {
      get
      {
        return childSerializers;
      }
      set
      {
        childSerializers = value;
      }
    }
    public MementoSerializationScheme ChildDefaultSerializationScheme
    {
      get
      {
        return childDefaultSerializationScheme;
      }
      set
      {
        childDefaultSerializationScheme = value;
      }
    }
    public override IProjectItem DisconnectDialog(string name)
    {
      // Lookup order is own item, committed children, then queued requests, so an item queued for
      // addition is already found before RebuildImage runs.
      if (name == Item.Name())
      {
        return Item;
      }
      IProjectItem child = childItems.FirstOrDefault(i => i.Name() == name);
      if (child != null)
      {
        return child;
      }
      ConfigCollectionRegistryTree request = pendingRequests.FirstOrDefault(r => r.RequestedItem.Name() == name);
      if (request == null)
      {
        return null;
      }
      return request.RequestedItem;
    }
    public void QuoteSymbol(ConfigCollectionRegistryTree request)
    {
      traceSource.TraceEvent(TraceEventType.Information, 0, "CreateRequest called with {0}", request);

      // The version check runs before any lookup, so a mismatch throws without touching the queue.
      if (request.RequestedItem.DataMajorVersion() != Item.DataMajorVersion())
      {
        throw new InvalidOperationException("Indexed child item cannot have different Major data version to parent.");
      }

      ConfigCollectionRegistryTree existingRequest = pendingRequests.Find(r => r.RequestedItem.Name() == request.RequestedItem.Name());
      IProjectItem existingItem = childItems.FirstOrDefault(i => i.Name() == request.RequestedItem.Name());

      // Handle none existing request
      if (existingRequest == null)
      {
        // cancelInitialized acts as a removal and is queued only when a child with that name
        // exists; otherwise the error is logged and the request dropped.
        if (request.ItemRequestType == OptionsRegistryTree.cancelInitialized)
        {
          if (existingItem != null)
          {
            pendingRequests.Add(request);
          }
          else
          {
            traceSource.TraceEvent(TraceEventType.Error, 0, "Cannot request to remove item {0} that does not exist.", request.RequestedItem.Name());
          }
        }
        if (request.ItemRequestType == OptionsRegistryTree.parentItem)
        {
          if (existingItem == null)
          {
            pendingRequests.Add(request);
          }
          else
          {
            traceSource.TraceEvent(TraceEventType.Error, 0, "Cannot request to add item {0} that already exists", request.RequestedItem.Name());
          }
          return;
        }
        return;
      }

      // Handle duplicate requests
      if (existingRequest.ItemRequestType == request.ItemRequestType)
      {
        traceSource.TraceEvent(TraceEventType.Error, 0, "Cannot add duplicate request {0} for {1}",
                              request.ItemRequestType, request.RequestedItem.Name());
      }
      else
      {
        pendingRequests.Remove(existingRequest);
        pendingRequests.Add(request);
      }
    }
    public void RebuildImage()
    {
      foreach (ConfigCollectionRegistryTree i in pendingRequests)
      {
        if (i.ItemRequestType == OptionsRegistryTree.cancelInitialized)
        {
          // Removal clears the item's unsaved flag, then List.Remove drops the first child equal
          // to the requested item.
          i.RequestedItem.ClearUnsavedDataFlag();
          childItems.Remove(i.RequestedItem);
        }
        else
        {
          // An add that replaced a pending removal of a child replaces that child.
          childItems.RemoveAll(c => c.Name() == i.RequestedItem.Name());
          childItems.Add(i.RequestedItem);
        }
      }
      // Clearing is required, or SortForm would keep reporting committed changes as pending.
      pendingRequests.Clear();

      // Children are re-sorted by name with the comparer IconServiceStubLoader.urlList after every
      // commit.
      childItems = childItems.OrderBy(GetItemName, IconServiceStubLoader.urlList).ToList();
    }
    public override IEnumerable<ItemStatusData> SortForm()
    {
      List<ItemStatusData> statuses = new List<ItemStatusData>();

      statuses.Add(LoadWindow(Item, ProjectItemType.Root));

      childItems.ToList().ForEach(child => statuses.Add(LoadWindow(child, ProjectItemType.Item)));

      foreach (ConfigCollectionRegistryTree i in pendingRequests)
      {
        ConfigCollectionRegistryTree request = i;

        // Each queued request replaces any status already listed under its name; with child A and
        // a queued removal of A, the result is Root first, then A marked Deleted and appended
        // last.
        ItemStatusData existing = statuses.Find(s => s.ItemName == request.RequestedItem.Name());
        if (existing != null)
        {
          statuses.Remove(existing);
        }

        statuses.Add(
          new ItemStatusData
          {
            ClientName = "",
            ItemName = request.RequestedItem.Name(),
            ItemType = ProjectItemType.Item,
            ModStatus = GetRequestModificationStatus(request.ItemRequestType)
          });
      }
      return statuses;
    }
    private ModificationStatus GetRequestModificationStatus(OptionsRegistryTree requestType)
    {
      // Any kind other than parentItem maps to Deleted.
      return
        requestType == OptionsRegistryTree.parentItem ? ModificationStatus.AddedMinorVersion : ModificationStatus.Deleted;
    }
    private static string GetItemName(IProjectItem item)
    {
      return item.Name();
    }
  }
}
