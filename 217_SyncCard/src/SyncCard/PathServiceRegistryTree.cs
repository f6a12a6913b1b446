namespace SyncCard
{
  /// <summary>
  /// Status byte whose bits are defined by MethodRegistryTree.
  /// </summary>
  public class PathServiceRegistryTree : AssistantTreeRegistryTree
  {
    public PathServiceRegistryTree(byte urlList)
    {
      this.urlList = urlList;
    }

    public byte JoinAspect
    {
      get { return urlList; }
    }

    public enum MethodRegistryTree : byte
    {
      urlList = 0x01,
      cancelInitialized = 0x02,
      parentVersion = 0x04,
      childUrl = 0x08,
      userDataID = 0x10,
      categoryID = 0x20,
      keywordsCount = 0x40,
    }
  }
}
