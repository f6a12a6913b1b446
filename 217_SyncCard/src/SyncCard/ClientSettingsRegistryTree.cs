/*
 * Holds one flag byte whose low three bits carry a small value and whose upper bits are separate
 * flags.
 */
namespace SyncCard
{
  public class ClientSettingsRegistryTree
  {
    private readonly byte flags;

    public ClientSettingsRegistryTree(byte urlList)
    {
      flags = urlList;
    }

    public byte TestStream
    {
      get { return flags; }
    }

    public bool DetachBookmark(ClientCollectionRegistryTree urlList)
    {
      // Values up to 0x07 are compared against the low three bits, and larger values test their
      // own bit. For example, with flags 0x15, userDataID (0x05) matches because 0x15 & 0x07 is
      // 0x05, and queryCache (0x10) matches because bit 0x10 is set.
      return (byte) urlList <= (byte) ClientCollectionRegistryTree.categoryID ? ((flags & (byte) ClientCollectionRegistryTree.categoryID) == (byte) urlList) : ((flags & (byte) urlList) != 0);
    }

    public enum ClientCollectionRegistryTree : byte
    {
      urlList = 0,
      cancelInitialized = 0x01,
      parentVersion = 0x02,
      childUrl = 0x04,
      userDataID = 0x05,
      categoryID = 0x07,
      keywordsCount = 0x08,
      queryCache = 0x10,
      containerCollection = 0x20,
      categoryEnabled = 0x40,
      lineList = 0x80,
    }
  }
}
