using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;

namespace Project
{
  /// <summary>
  /// Container of project items. Project items are registered with this class
  /// in order to gain serialization services.
  /// </summary>
  class AssistantTreeBuilderType
  {
    private const char IndexSeparator = '#';

    /// <summary>
    /// One shared trace source for every instance; registration, indexed-item requests and reorder
    /// results are all logged through it.
    /// </summary>
    private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("ProjectItemManager", true);

    /// <summary>
    /// Every public member that touches containerSet locks on this object, so registration, lookup
    /// and reordering never interleave.
    /// </summary>
    private readonly object syncRoot = new object();
    private List<DatabaseServiceBuilderType> containerSet = new List<DatabaseServiceBuilderType>();

    public AssistantTreeBuilderType()
    {
    }

    /// <summary>
    /// Adds a project item to the monitored container.
    /// </summary>
    /// <param name="parentName"></param>
    /// <param name="lastSyncObject">Default serialization scheme of the item.</param>
    /// <param name="nextWrapper"></param>
    /// <exception cref="InvalidOperationException">For duplicate project item or bad project item name.</exception>
    public void ReduceBuilder(IProjectItem parentName, MementoSerializationScheme
      lastSyncObject, bool nextWrapper = false)
    {
      lock (syncRoot)
      {
        // Names shorter than two characters are rejected, so a bare "#" can never register as an
        // indexing parent.
        if (parentName.Name().Count() < 2)
        {
          throw new InvalidOperationException(parentName.Name() + " is invalid name for IProjectItem");
        }

        // Duplicates are detected by name rather than by reference, so two distinct item objects
        // may not share a name.
        if (containerSet.Exists(entry => entry.Item.Name() == parentName.Name()))
        {
          throw new InvalidOperationException(parentName.Name() + " already exists");
        }

        traceSource.TraceEvent(TraceEventType.Information, 0, "AddProjectItem: Added {0}", parentName.Name());

        DatabaseServiceBuilderType item;
        // A name whose only '#' is its last character, such as "Test#", gets the indexing wrapper
        // that can carry child serializers and create numbered children.
        if (IsIndexingParentName(parentName.Name()))
          item = new DomainResolverBuilderType(parentName);
        else
          item = new DatabaseServiceBuilderType(parentName);

        item.DefaultSerializationScheme = lastSyncObject;
        if (nextWrapper)
          item.DatalessItem = true;
        containerSet.Add(item);
      }
    }

    /// <summary>
    /// Adds a serializer to the given project item. Be aware that there can be
    /// only one serializer per scheme for the given item. Programmer is responsible for
    /// setting the desired default.
    /// </summary>
    /// <param name="parentName"></param>
    /// <param name="lastSyncObject"></param>
    /// <param name="nextWrapper"></param>
    public void ListBookmark(IProjectItem parentName, IMementoSerializer lastSyncObject, bool nextWrapper)
    {
      lock (syncRoot)
      {
        // Lookup here is by reference, so an item with the same name but a different object
        // instance counts as unregistered.
        DatabaseServiceBuilderType item = containerSet.Find(entry => entry.Item == parentName);
        if (item == null)
        {
          throw new InvalidOperationException(parentName.Name() + ": is not registered.");
        }

        List<IMementoSerializer> serializers;
        // The flag only routes to the child list for an indexing parent; for any other item it is
        // ignored and the item's own list is used.
        if ((item as DomainResolverBuilderType) != null && nextWrapper != false)
        {
          // Adding a serializer to  DomainResolver structure for its children.
          serializers = (item as DomainResolverBuilderType).ChildSerializers;
        }
        else
        {
          serializers = item.Serializers;
        }

        // At most one serializer per scheme in each list, so the scheme alone identifies which
        // serializer a default resolves to.
        if (serializers.Any(serializer => serializer.Scheme == lastSyncObject.Scheme))
        {
          throw new InvalidOperationException(parentName.Name() + ": Attempt to add duplicate serializer.");
        }

        serializers.Add(lastSyncObject);
      }
    }

    /// <summary>
    /// Returns the serializer of the item's default serialization scheme.
    /// </summary>
    /// <param name="parentName"></param>
    /// <returns></returns>
    public IMementoSerializer ViewConnection(string parentName)
    {
      lock (syncRoot)
      {
        // Matching goes through each entry's EnableAspect, so a child name such as "Test#3" can
        // resolve to its parent's entry as well as an exact name.
        DatabaseServiceBuilderType item = containerSet.Find(entry => entry.EnableAspect(parentName) != null);

        if (item != null)
        {
          IMementoSerializer result = null;

          // Special case for DomainResolver and children
          if ((item as DomainResolverBuilderType) != null && IsIndexedChildName(parentName))
          {
            result = (item as DomainResolverBuilderType).ChildSerializers.FirstOrDefault(serializer =>
              serializer.Scheme == (item as DomainResolverBuilderType).ChildDefaultSerializationScheme);
          }
          else
          {
            result = item.Serializers.FirstOrDefault(serializer => serializer.Scheme == item.DefaultSerializationScheme);
          }

          if (result != null)
          {
            return result;
          }
        }

        // Reached both when no entry matches and when no serializer has the default scheme, so
        // callers cannot tell the two apart.
        throw new InvalidOperationException("There is no default serialization object registered for item '"
          + parentName + "'");
      }
    }

    /// <summary>
    /// Returns all serializers registered for the requested item.
    /// </summary>
    /// <param name="parentName"></param>
    /// <returns></returns>
    public IEnumerable<IMementoSerializer> SearchStream(string parentName)
    {
      lock (syncRoot)
      {
        DatabaseServiceBuilderType item = containerSet.Find(entry => entry.EnableAspect(parentName) != null);

        if (item != null)
        {
          // Special case for DomainResolver and children
          IEnumerable<IMementoSerializer> result;
          if ((item as DomainResolverBuilderType) != null && IsIndexedChildName(parentName))
          {
            result = (item as DomainResolverBuilderType).ChildSerializers.ToList();
          }
          else
          {
            result = item.Serializers.ToList();
          }

          // An empty list is treated like a missing item and throws instead of returning an empty
          // sequence.
          if (result.Any())
          {
            return result;
          }
        }

        throw new InvalidOperationException("No serializers registered for item: " + parentName);
      }
    }


    /// <summary>
    /// Sets the child default serializer for a project item that has not
    /// yet been generated, ie a IProjectItemIndexing item that hasn't yet
    /// had it's CreateProjectItem method invoked.
    /// </summary>
    /// <param name="parentName"></param>
    /// <param name="lastSyncObject"></param>
    public void EnableAspect(IProjectItem parentName, MementoSerializationScheme lastSyncObject)
    {
      lock (syncRoot)
      {
        // Only names ending in their single '#' qualify; checking the name first gives a distinct
        // error for non-indexing items.
        if (IsIndexingParentName(parentName.Name()))
        {
          DomainResolverBuilderType item = containerSet.Find(entry => entry.Item == parentName)
            as DomainResolverBuilderType;

          if (item == null)
          {
            throw new InvalidOperationException(parentName.Name() + ": is not registered or is not indexed parent");
          }

          item.ChildDefaultSerializationScheme = lastSyncObject;
        }
        else
        {
          throw new InvalidOperationException("Cannot set indexed item default serialization on non-indexing item " + parentName.Name());
        }
      }
    }


    /// <summary>
    /// Creates IProjectItemIndexing index instance.
    /// </summary>
    /// <param name="parentName">the indexed item, named as root name followed by its index</param>
    /// <param name="lastSyncObject">Request type passed on to the indexing parent</param>
    /// <exception cref="InvalidOperationException"></exception>
    public void DeleteClient(IProjectItem parentName, RequestType lastSyncObject)
    {
      // Logged before the lock is taken, so a request is traced even if it later fails.
      traceSource.TraceEvent(TraceEventType.Information, 0, "CreateIndexedProjectItemRequest: {0} => {1}", parentName.Name(), lastSyncObject);

      lock (syncRoot)
      {
        // Extract parent name and index
        int iIndexedNumber = 0;
        string iRootPortionName = "";
        // The name must be root + '#' + a positive integer, for example "Test#3" gives root
        // "Test#" and index 3.
        if (!TryGetIndexedNameAndIndex(parentName, out iRootPortionName, out iIndexedNumber))
        {
          throw new InvalidOperationException("Bad indexed project item name " + parentName.Name());
        }

        // Find the parent 
        DomainResolverBuilderType result = containerSet.OfType<DomainResolverBuilderType>().ToList().Find(entry => entry.Item.Name() == iRootPortionName);
        if (result != null)
        {
          // Attempt to generate an IProjectItemIndexing item.
          result.BuildImage(
            new PageTableBuilderType
            {
              RequestedItem = parentName,
              ItemRequestType = lastSyncObject
            }
          );
        }
        else
        {
          throw new InvalidOperationException("Non-existent indexed project item parent name " + iRootPortionName);
        }
      }
    }


    /// <summary>
    /// Retrieves an item's reference
    /// </summary>
    /// <param name="parentName"></param>
    /// <returns></returns>
    public IProjectItem DeleteFunction(string parentName, out DatabaseServiceBuilderType lastSyncObject)
    {
      // The first matching entry wins, so the list order decides which entry resolves a name that
      // several could answer.
      lock (syncRoot)
      {
        foreach (var item in containerSet)
        {
          IProjectItem result = item.EnableAspect(parentName);
          if (result != null)
          {
            lastSyncObject = item;
            return result;
          }
        }
      }

      // Reached only when nothing matched; the out parameter is then null together with the return
      // value.
      lastSyncObject = null;
      return null;
    }

    public IProjectItem DeleteFunction(string parentName)
    {
      DatabaseServiceBuilderType item;
      return DeleteFunction(parentName, out item);
    }



    /// <summary>
    /// Registers all indexing project items that are currently instantiated.
    /// </summary>
    public void BuildImage()
    {
      lock (syncRoot)
      {
        containerSet.OfType<DomainResolverBuilderType>().ToList().ForEach(parentName => RegisterIndexedItems(parentName));
      }
    }

    /// <summary>
    /// Builds a list of item statuses for persistence in user's settings.
    /// </summary>
    public List<ItemStatusData> RegisterReference()
    {
      List<ItemStatusData> results = new List<ItemStatusData>();
      lock (syncRoot)
      {
        // The item states come out in container order, so after ViewGroup the persisted settings
        // follow the new order.
        containerSet.ForEach(parentName => results.AddRange(parentName.DeleteClient()));
      }
      return results;
    }


    /// <summary>
    /// Sets the serialization scheme delegate to be used when the
    /// IProjectItem named parent uses a defined serialization scheme.
    /// If SerializationSchemeDelegate is null the serialization callback is removed.
    /// </summary>
    /// <param name="parentName"></param>
    /// <param name="lastSyncObject"></param>
    public void PublishQueue(IProjectItem parentName, SerializationSchemeDelegate lastSyncObject)
    {
      lock (syncRoot)
      {
        DatabaseServiceBuilderType item = containerSet.Find(entry => entry.Item == parentName);
        if (item != null)
        {
          item.SerializationSchemeCallback = lastSyncObject;
        }
        else
        {
          throw new InvalidOperationException("Cannot find a registered project item to add serialization callback to.");
        }
      }
    }

    /// <summary>
    /// Returns the active serialization call back for the given
    /// project item. Can be null, if no callback currently added.
    /// </summary>
    /// <param name="parentName"></param>
    /// <returns></returns>
    public SerializationSchemeDelegate PrintPage(IProjectItem parentName)
    {
      lock (syncRoot)
      {
        DatabaseServiceBuilderType item = containerSet.Find(entry => entry.EnableAspect(parentName.Name()) != null);

        // Returns null both for an unknown item and for an item with no callback; this method
        // never throws for a missing item.
        if (item != null && item.SerializationSchemeCallback != null)
        {
          return item.SerializationSchemeCallback;
        }
        return null;
      }
    }

    /// <summary>
    /// Return just the item name
    /// </summary>
    /// <returns></returns>
    public IEnumerable<string> ChangeNode()
    {
      // Names come from the status records, so this list may include numbered children and not
      // only registered items.
      var itemStatuses = RegisterReference();
      return itemStatuses.ConvertAll(GetStatusItemName);
    }


    /// <summary>
    /// Over-write the order list of project items with the supplied order. If the supplied list
    /// has fewer items than the internal container, the missing items are added to the end. If the 
    /// supplied list has more items that the internal container, the extraneous items are ignored.
    ///  
    /// Log warnings for supplied names that don't exist.
    /// </summary>
    /// <param name="parentName"></param>
    public void ViewGroup(IEnumerable<string> parentName)
    {
      lock (syncRoot)
      {
        List<DatabaseServiceBuilderType> newList = new List<DatabaseServiceBuilderType>();

        // Pluck out each item name from internal list and put it in new order.
        foreach (var name in parentName)
        {
          // Unknown names are skipped with a warning, and a name given twice adds the same entry
          // twice.
          var item = containerSet.Find(entry => entry.Item.Name() == name);
          if (item != null)
          {
            newList.Add(item);
          }
          else
          {
            traceSource.TraceEvent(TraceEventType.Warning, 0, "ReOrderProjectItemList: could not find ProjectItem {0}", name);
          }
        }

        // Add any extraneous items that weren't included in the reorder list
        var itemRemainder = containerSet.Except(newList);
        if (itemRemainder.Any())
        {
          traceSource.TraceEvent(TraceEventType.Warning, 0, "ReOrderProjectItemList: Adding following project items to end of list as supplied order did not include them: ");
          foreach (var item in itemRemainder)
          {
            traceSource.TraceEvent(TraceEventType.Warning, 0, "ReOrderProjectItemList: item: {0}", item.Item.Name());
            newList.Add(item);
          }
        }

        var itemNames = newList.ConvertAll(GetItemName);
        traceSource.TraceEvent(TraceEventType.Information, 0, "ReOrderProjectItemList: order list is now: {0}", string.Join(",", itemNames));
        // The list is replaced while the lock is held, so readers see either the old order or the
        // complete new one.
        containerSet = newList;
      }
    }


    /// <summary>
    /// A project item is an indexing parent when its name is not empty and its first
    /// '#' character is the last character in the string.
    /// </summary>
    /// <param name="itemName"></param>
    /// <returns></returns>
    private bool IsIndexingParentName(string itemName)
    {
      // For "Test#", Count() - 1 = 4 equals IndexOf('#') = 4. With no '#', IndexOf returns -1,
      // which only a one-character name could match.
      return itemName.Any() && itemName.Count() - 1 == itemName.IndexOf(IndexSeparator);
    }

    private bool IsIndexedChildName(string itemName)
    {
      // With no '#', IndexOf returns -1, so any plain name counts as a child name here, and the
      // caller's indexing-parent check is what separates them.
      return itemName.Any() && itemName.IndexOf(IndexSeparator) < itemName.Count() - 1;
    }


    /// <summary>
    /// Expecting :(root)(#)(number);
    /// </summary>
    /// <param name="item"></param>
    /// <param name="rootName"></param>
    /// <param name="index"></param>
    /// <returns></returns>
    private bool TryGetIndexedNameAndIndex(IProjectItem item, out string rootName, out int index)
    {
      bool result = false;
      rootName = "";
      index = 0;

      int separatorIndex = item.Name().IndexOf(IndexSeparator);
      // separatorIndex > 0 means the root part before '#' must not be empty.
      if (separatorIndex > 0 && separatorIndex < item.Name().Count())
      {
        rootName = item.Name().Substring(0, separatorIndex + 1);

        string temp = item.Name().Substring(separatorIndex + 1);
        // A failed parse leaves index at 0, and the check below then rejects it along with "0" and
        // negative numbers.
        result = int.TryParse(temp, out index);

        if (index < 1)
        {
          traceSource.TraceEvent(TraceEventType.Error, 0, "GetIndexedItemNameAndIndex: item name must contain a valid number string after '#' character, or resulting parsed index must be greater that zero.");
          result = false;
        }
      }
      return result;
    }


    /// <summary>
    /// Registers the indexed items of an indexing project item.
    /// </summary>
    /// <param name="indexingItem"></param>
    private static void RegisterIndexedItems(DomainResolverBuilderType indexingItem)
    {
      indexingItem.RegisterReference();
    }


    private static string GetStatusItemName(ItemStatusData status)
    {
      return status.ItemName;
    }

    private static string GetItemName(DatabaseServiceBuilderType entry)
    {
      return entry.Item.Name();
    }
  }
}
