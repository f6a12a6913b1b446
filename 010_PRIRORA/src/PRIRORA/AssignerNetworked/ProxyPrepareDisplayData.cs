/*
 * Pooled carrier pairing a batch element with the server location its client reported, taken from
 * MemoryPool, queued, then returned by Free; Reset clears both fields for reuse.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib.MemoryPool;

namespace PRIRORA.AssignerNetworked
{
  public class ProxyPrepareDisplayData : IMemoryPoolable
  {
    static readonly MemoryPool<ProxyPrepareDisplayData> pool = new MemoryPool<ProxyPrepareDisplayData>(true);
    public static MemoryPool<ProxyPrepareDisplayData> MemoryPool => pool;
    public ServerLocation ClientsIdeaOfServerLocation { get; set; }
    public AssignerBatchElem Elem { get; set; }
    public void Reset()
    {
      ClientsIdeaOfServerLocation = default(ServerLocation);
      Elem = null;

    }

    public void Free()
    {
      MemoryPool.Free(this);
    }
  }
}
