/*
 * Builds an outgoing frame in a fixed-size byte array through a BinaryWriter. Callers first write
 * fields with the typed write methods; TestPath then patches the payload length and appends an
 * additive checksum. The first three bytes form a header whose third byte holds the payload
 * length. The flag chosen at construction decides whether byte 0 is left out of the checksum.
 * Reset rewinds the writer so the buffer can be reused, and ToString prints header, payload and
 * checksum separated by bars.
 */
using System.Text;
using System.IO;

namespace PRIRORA.SerialFramework
{
  using Utils;
  public class EmulatorEventArgsServerLayout : StubOptionsServerLayout
  {
    private const int lastReason = 2;
    private const int namesInstance = 3;
    private readonly byte[] activeManager;
    private readonly BinaryWriter lastWrapper;
    private readonly bool querySet;
    protected EmulatorEventArgsServerLayout( int nextPropStore, bool syncObjectCache )
    {
      activeManager = new byte[nextPropStore];
      // The MemoryStream wraps the array at a fixed capacity, so writing past its length throws
      // instead of growing the buffer.
      lastWrapper = new BinaryWriter( new MemoryStream( activeManager ));
      querySet= syncObjectCache;
    }
    public byte[] RemoveResource
    {
      get
      {
        return activeManager;
      }
    }
    public int CheckIcon
    {
      get
      {
        // The position equals the number of bytes written so far, and TestPath and ToString use it
        // as the frame length.
        return (int)(lastWrapper.BaseStream.Position);
      }
    }
    public void Reset()
    {
      // Only the position moves; the old bytes stay until they are overwritten.
      lastWrapper.Seek( 0, SeekOrigin.Begin );
    }
    public void Free()
    {
    }
    public void RegisterQueue( bool nextPropStore )
    {
      lastWrapper.Write( nextPropStore );
    }
    public void ListDeployment( byte nextPropStore )
    {
      lastWrapper.Write( nextPropStore );
    }
    public void DeployWindow( short nextPropStore )
    {
      lastWrapper.Write( nextPropStore );
    }
    public void DisposeMethod( ushort nextPropStore )
    {
      lastWrapper.Write( nextPropStore );
    }
    public void SortPage( int nextPropStore )
    {
      lastWrapper.Write( nextPropStore );
    }
    public void DisableActivator( uint nextPropStore )
    {
      lastWrapper.Write( nextPropStore );
    }
    public void FindStore( byte[] nextPropStore )
    {
      lastWrapper.Write( nextPropStore );
    }
    public void FindStore( byte[] nextPropStore, int syncObjectCache, byte activeManager )
    {
      lastWrapper.Write( nextPropStore, syncObjectCache, activeManager );
    }
    public void TestPath()
    {
      int dataCount = (int)(lastWrapper.BaseStream.Position);
      // For example, after 3 header bytes and 4 payload bytes the position is 7, so the byte at
      // index 2 becomes 4. The cast to byte truncates payloads longer than 255.
      int payloadLength = dataCount - namesInstance;
      lastWrapper.BaseStream.Position= lastReason ;
      lastWrapper.Write( (byte)(payloadLength ));
      lastWrapper.BaseStream.Position= dataCount;
      byte checksum= 0;
      int length = CheckIcon;
      int syncObjectCache = 0;
      if( querySet )
      {
        syncObjectCache = 1;
      }
      // The sum wraps modulo 256 and runs up to the current end, which includes the length byte
      // patched above.
      for( int nextPropStore= syncObjectCache; nextPropStore< length; nextPropStore++ )
      {
        checksum += activeManager[nextPropStore];
      }
      lastWrapper.Write( checksum);

    }
    public override string ToString()
    {
      StringBuilder nextPropStore = new StringBuilder();
      for( int syncObjectCache= 0; syncObjectCache< namesInstance; syncObjectCache++ )
      {
        nextPropStore.AppendFormat( "{0:x2} ", RemoveResource[syncObjectCache] );
      }
      nextPropStore.Append( "| " );
      for( int activeManager= namesInstance; activeManager< (CheckIcon-1); activeManager++ )
      {
        nextPropStore.AppendFormat( "{0:x2} ", RemoveResource[activeManager] );
      }
      nextPropStore.Append( "| " );
      // Assumes TestPath has run, so the last written byte is the checksum.
      nextPropStore.AppendFormat( "{0:x2} ", RemoveResource[CheckIcon-1] );
      return nextPropStore.ToString();
    }
  }
}
