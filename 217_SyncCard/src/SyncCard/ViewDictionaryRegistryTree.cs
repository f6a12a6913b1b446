/*
 * An abstract base that stores one flag byte for the wrapper classes. Its two methods are
 * identical: each returns true when any bit of the argument is also set in the stored byte.
 */
namespace SyncCard
{
  public abstract class AssistantTreeRegistryTree
  {
    protected byte urlList;

    protected AssistantTreeRegistryTree()
    {
    }

    /// <summary>
    /// The argument is unboxed as a byte, so it must be a boxed byte or a byte-backed enum value. A
    /// boxed int throws InvalidCastException.
    /// </summary>
    public bool TestStream(object urlList)
    {
      return (this.urlList & (byte) urlList) != 0;
    }

    public bool DetachBookmark(object urlList)
    {
      return (this.urlList & (byte) urlList) != 0;
    }
  }

  public class ViewDictionaryRegistryTree : AssistantTreeRegistryTree
  {
    public ViewDictionaryRegistryTree(byte urlList)
    {
      this.urlList = urlList;
    }

    public byte JoinAspect
    {
      get { return urlList; }
    }

    /// <summary>
    /// Its eight members cover every bit of the byte, from 0x01 to 0x80.
    /// </summary>
    public enum ResourceStackRegistryTree : byte
    {
      urlList = 0x01,
      cancelInitialized = 0x02,
      parentVersion = 0x04,
      childUrl = 0x08,
      userDataID = 0x10,
      categoryID = 0x20,
      keywordsCount = 0x40,
      queryCache = 0x80,
    }
  }
}
