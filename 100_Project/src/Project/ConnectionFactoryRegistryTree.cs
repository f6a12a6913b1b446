/*
 * Wraps a single project item, answering name lookups for it and reporting its save status as one
 * Folder entry; ConnectionServiceRegistryTree overrides both to also cover child items and queued
 * requests. The serializer list, default scheme and callback are held here as plain properties and
 * are not read by this class itself.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;


namespace Project
{
  internal class ConnectionFactoryRegistryTree
  {
    private IProjectItem item;
    private List<IMementoSerializer> serializers;
    private MementoSerializationScheme defaultSerializationScheme;
    private SerializationSchemeDelegate serializationSchemeCallback;
    public ConnectionFactoryRegistryTree(IProjectItem item)
    {
      Item = item;
      // Serializers starts as an empty list, while the default scheme and the callback stay unset
      // until assigned.
      Serializers = new List<IMementoSerializer>();
    }

    public IProjectItem Item
    {
      get
      {
        return item;
      }

      private set
      {
        item = value;
      }
    }

    public virtual IProjectItem DisconnectDialog(string name)
    {
      // Uses an exact, case-sensitive string comparison; any other name yields null.
      if (!(Item.Name() == name))
      {
        return null;
      }
      return Item;
    }

    public virtual IEnumerable<ItemStatusData> SortForm()
    {
      List<ItemStatusData> statuses = new List<ItemStatusData>();
      // The base tree reports only its own item, typed as Folder.
      statuses.Add(LoadWindow(Item, ProjectItemType.Folder));
      return statuses;
    }

    public List<IMementoSerializer> Serializers
    {
      get
      {
        return serializers;
      }
      set
      {
        serializers = value;
      }
    }

    public MementoSerializationScheme DefaultSerializationScheme
    {
      get
      {
        return defaultSerializationScheme;
      }
      set
      {
        defaultSerializationScheme = value;
      }
    }

    public SerializationSchemeDelegate SerializationSchemeCallback
    {
      get
      {
        return serializationSchemeCallback;
      }
      set
      {
        serializationSchemeCallback = value;
      }
    }

    protected ItemStatusData LoadWindow(IProjectItem item, ProjectItemType itemType)
    {
      ItemStatusData status = new ItemStatusData();
      status.ClientName = "";
      status.ItemName = item.Name();
      status.ItemType = itemType;
      // Items with unsaved data report ModifiedMinorVersion and all others Unchanged; ClientName
      // is always empty.
      status.ModStatus = item.UnsavedData() ? ModificationStatus.ModifiedMinorVersion : ModificationStatus.Unchanged;
      return status;
    }
  }
}
