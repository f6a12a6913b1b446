/*
 * Wraps a flag byte in the shared base class and exposes it raw. The nested enum's zero member can
 * never test true, because any value ANDed with 0 is 0.
 */
namespace SyncCard
{
  public class FileEventArgsRegistryTree : AssistantTreeRegistryTree
  {
    public FileEventArgsRegistryTree(byte urlList)
    {
      this.urlList = urlList;
    }

    public byte JoinAspect
    {
      get { return urlList; }
    }

    public enum SelectionStreamRegistryTree : byte
    {
      urlList = 0x00,
      cancelInitialized = 0x01,
      parentVersion = 0x02,
    }
  }
}
