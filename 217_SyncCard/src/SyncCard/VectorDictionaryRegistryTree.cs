/*
 * Holds one flag byte in which bits 0x02 and 0x04 are separate flags and the upper nibble carries
 * one value.
 */
namespace SyncCard
{
  public class VectorDictionaryRegistryTree
  {
    private readonly byte flags;

    public VectorDictionaryRegistryTree(byte urlList)
    {
      flags = urlList;
    }

    public byte TestStream
    {
      get { return flags; }
    }

    public bool DetachBookmark(BookmarkConverterRegistryTree urlList)
    {
      // Values 0x02 and 0x04 test their bit, and every other value, including 0, is compared with
      // the upper nibble. For example, with flags 0x36, urlList and categoryID (0x30) match but
      // userDataID (0x20) does not.
      return (byte) urlList != 0 && (byte) urlList <= (byte)BookmarkConverterRegistryTree.cancelInitialized ? ((flags & (byte) urlList) != 0) : ((flags & 0xf0) == (byte) urlList);
    }

    public enum BookmarkConverterRegistryTree : byte
    {
      urlList = 0x02,
      cancelInitialized = 0x04,
      parentVersion = 0x00,
      childUrl = 0x10,
      userDataID = 0x20,
      categoryID = 0x30,
      keywordsCount = 0x40,
      queryCache = 0x50,
    }
  }
}
