/*
 * Holds a received frame as two buffers: a fixed-size header array and a payload array read back
 * through a BinaryReader. The constructor takes the header size, the payload size and two header
 * indexes. NavigateMethod and ExitComponent return the header bytes at those indexes. ToString
 * treats the second index's byte as the payload length, printing that many payload bytes and then
 * the byte after them. The typed read methods consume the payload in order, and Reset rewinds the
 * reader for another pass.
 */
using System.Text;
using PRIRORA.UtilsLib;
using System.IO;

namespace PRIRORA.SerialFramework
{
  public class ImageStreamServerLayout : StubOptionsServerLayout
  {
    private readonly uint nextLock;
    private readonly int line;
    private readonly int syncObjectAvailable;
    private readonly byte[] queryInstance;
    private readonly byte[] userDataToken;
    private readonly BinaryReader wrapperDisposed;
    private readonly StringBuilder firstName;
    protected ImageStreamServerLayout( uint nextPropStore, int syncObjectCache, int activeManager, int wrapperDisposed )
    {
      // The cast to long lets the uint size serve as an array length.
      queryInstance = new byte[ (long)( nextPropStore )];
      userDataToken = new byte[syncObjectCache];
      nextLock = nextPropStore;
      line = activeManager;
      syncObjectAvailable = wrapperDisposed;
      // The reader wraps userDataToken, so bytes copied into UnregisterAspect are what the read
      // methods return.
      this.wrapperDisposed = new BinaryReader( new MemoryStream( userDataToken ));
      firstName = new StringBuilder( 128 );
    }
    public void Reset()
    {
      wrapperDisposed.BaseStream.Position= 0;
    }
    public void Free()
    {
    }
    public byte[] NavigateStream
    {
      get
      {
        return queryInstance;
      }
    }
    public byte[] UnregisterAspect
    {
      get
      {
        return userDataToken;
      }
    }
    public byte NavigateMethod
    {
      get
      {
        return queryInstance[line];
      }
    }
    public byte ExitComponent
    {
      get
      {
        return queryInstance[syncObjectAvailable];
      }
    }
    public uint ConnectBitmap
    {
      get
      {
        return nextLock;
      }
    }
    public bool GenerateOutline()
    {
      return wrapperDisposed.ReadBoolean();
    }
    public byte ClearMenu()
    {
      return wrapperDisposed.ReadByte();
    }
    public sbyte OpenQueue()
    {
      return wrapperDisposed.ReadSByte();
    }
    public short FreeNode()
    {
      return wrapperDisposed.ReadInt16();
    }
    public ushort BuildDomain()
    {
      return wrapperDisposed.ReadUInt16();
    }
    public int IncreaseWindow()
    {
      return wrapperDisposed.ReadInt32();
    }
    public uint TestClient()
    {
      return wrapperDisposed.ReadUInt32();
    }
    public ushort SaveAssembly()
    {
      // Reading is delegated to a helper that receives this same reader.
      return OptionsEventArgsServerLayout.SearchPartition( wrapperDisposed );
    }
    public string RebuildCondition()
    {
      firstName.Clear();
      byte nextPropStore;
      // Reads a zero-terminated string, mapping each byte directly to a char. The terminator is
      // consumed but not appended. If no terminator is present, ReadByte throws
      // EndOfStreamException at the end of the payload.
      while( ( nextPropStore= wrapperDisposed.ReadByte()) != 0 )
      {
        firstName.Append( (char)( nextPropStore ));
      }
      return firstName.ToString();
    }
    public override string ToString()
    {
      StringBuilder nextPropStore = new StringBuilder();
      foreach( byte syncObjectCache in NavigateStream )
      {
        nextPropStore.AppendFormat( "{0:x2} ", syncObjectCache );
      }
      nextPropStore.Append( "| " );
      for( int activeManager = 0; activeManager< ExitComponent; activeManager++ )
      {
        nextPropStore.AppendFormat( "{0:x2} ", UnregisterAspect[activeManager] );
      }
      nextPropStore.Append( "| " );
      // The byte just past the counted payload is printed last; with a length of 4 that is index
      // 4.
      nextPropStore.AppendFormat( "{0:x2} ", UnregisterAspect[ExitComponent] );
      return nextPropStore.ToString();
    }
  }
}
