/*
 * Pairs a project item with a request kind of type OptionsRegistryTree, forming one queued change
 * request that ConnectionServiceRegistryTree validates, stores and later applies.
 */
using PRIRORA.NetworkTypes;


namespace Project
{
  internal class ConfigCollectionRegistryTree
  {
    private IProjectItem requestedItem;
    private OptionsRegistryTree itemRequestType;
    public ConfigCollectionRegistryTree()
    {
    }
    public IProjectItem RequestedItem
    {
      get
      {
        return requestedItem;
      }
      set
      {
        requestedItem = value;
      }
    }
    public OptionsRegistryTree ItemRequestType
    {
      get
      {
        return itemRequestType;
      }
      set
      {
        itemRequestType = value;
      }
    }
    public override string ToString()
    {
      // Renders as the item name, a colon, then the request kind; RequestedItem must be set before
      // this is called.
      return string.Concat(RequestedItem.Name(), ":", ItemRequestType);
    }
  }
}
