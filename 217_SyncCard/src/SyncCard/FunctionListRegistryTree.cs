/*
 * A message type that is handed out and taken back through a static object pool. ListMemory and
 * SplitStub must be called in pairs. A shared counter tracks the messages that are out, and
 * SplitStub traces a warning when more than 16 are outstanding, or an error when more have been
 * returned than taken. UncheckReference checks a message's stored checksum.
 */
using System.Diagnostics;
using System.Management;
using System.Threading;
using FTD2XX_NET;
using PRIRORA.SerialFramework;
using PRIRORA.UtilsLib;

namespace SyncCard
{
	public sealed class FunctionListRegistryTree : WindowResolverRegistryTree
	{
    /// <summary>
    /// Raised by ListMemory and lowered by SplitStub. It is only changed through Interlocked, so
    /// concurrent callers do not lose counts.
    /// </summary>
    private static int allocatedCount;
    public FunctionListRegistryTree() : base(3, 252, 1, 2) 
		{
		}
    private static readonly PRIRORA.Severity.SeverityTraceSource trace =
      new PRIRORA.Severity.SeverityTraceSource("SyncCardRxMessage", true);

        private static readonly Utils.BookmarkEventArgsStubLoader<FunctionListRegistryTree> pool 
      = new Utils.BookmarkEventArgsStubLoader<FunctionListRegistryTree>();

    public static FunctionListRegistryTree ListMemory()
    {
      Interlocked.Increment(ref allocatedCount);

      // The counter is raised before the message is taken from the pool.
      return pool.DetachBookmark();
    }

    public static void SplitStub(FunctionListRegistryTree urlList)
    {
      pool.JoinAspect(urlList);

      Interlocked.Decrement(ref allocatedCount);

      // This tests the count after the decrement, so the warning fires once more than 16 messages
      // are still outstanding after this return.
      if (allocatedCount > 16)
      {
        trace.TraceEvent(TraceEventType.Warning, 0, "Possible leak of SyncCardRxMessages, count now {0}. Is someone not calling SyncCardRxMessage.Return?", allocatedCount);
      }
      else
      {
        if (allocatedCount < 0)
        {
          trace.TraceEvent(TraceEventType.Error, 0, "More SyncCardRxMessages returned than have been allocated. Someone is returning messages they have not allocated.");
        }
      }
    }

    /// <summary>
    /// Adds the first DetachAction bytes of DetachDrive and the first CopyNetwork bytes of
    /// DeleteSolution into one byte, then compares the total with the DeleteSolution byte just past
    /// those. DeleteSolution must therefore hold at least CopyNetwork + 1 bytes.
    /// </summary>
    public bool UncheckReference()
    {
      byte checksum = 0;

      for (int i = 0; i < DetachAction; ++i)
      {
        // Byte addition wraps modulo 256, so 0xF0 plus 0x20 leaves 0x10 rather than overflowing.
        checksum += DetachDrive[i];
      }

      for (int i = 0; i < CopyNetwork; ++i)
      {
        checksum += DeleteSolution[i];
      }

      return checksum == DeleteSolution[CopyNetwork];
    }
  }
}
