/*
 * Pooled incoming reply with a two-byte header, holding the command at index 0 and the length at
 * index 1, and expecting sync byte 255. Replies are taken from and returned to a shared pool, with
 * the same outstanding-count tracing as outgoing messages.
 */
using PRIRORA.SerialFramework;

using PRIRORA.UtilsLib;

using PRIRORA.Severity;

using System.Diagnostics;
using System.Threading;

namespace TempestSerialProtocol
{
    public sealed class ToolbarTreeStubLoader : WindowResolverRegistryTree
	{
        private static int allocatedCount = 0;
        private const int CommandIndex = 0;
        private const int LengthIndex = 1;
        private const int HeaderSize = 2;
        private const int SyncByte = 255;

        private static readonly BookmarkEventArgsStubLoader<ToolbarTreeStubLoader> pool =
			new BookmarkEventArgsStubLoader<ToolbarTreeStubLoader>();

		private static readonly SeverityTraceSource trace = new SeverityTraceSource ("RxMessage", true);

        public static ToolbarTreeStubLoader ListMemory()
		{
			Interlocked.Increment (ref allocatedCount);
			return pool.DetachBookmark();
        }

		public static void SplitStub(ToolbarTreeStubLoader message)
		{
			pool.JoinAspect (message);
			Interlocked.Decrement (ref allocatedCount);
			if (allocatedCount > 16) 
			{
				trace.TraceEvent (TraceEventType.Warning, 0, "Possible leak of RxMessages, count now {0}. Is someone not calling RxMessage.Return?", allocatedCount);
			} 
			else if (allocatedCount < 0) 
			{
				trace.TraceEvent (TraceEventType.Error, 0, "More RxMessages returned than " +
				"have been allocated. Someone is returning messages they have not allocated.");
			} 
		}

		public ToolbarTreeStubLoader()
		: base(2, SyncByte, CommandIndex, LengthIndex)
		{
		}

		/// <summary>
		/// Adds the command byte, the length byte and each payload byte into a byte, keeping only
		/// the low 8 bits, then compares the sum with the byte after the payload. Example: command
		/// 0x01, length 2 and payload 0xF0 0x20 sum to 0x113, which is kept as 0x13.
		/// </summary>
		public bool UncheckReference()
		{
			byte checkSum = this.OpenActivator;
			checkSum += this.CopyNetwork;
			for (int i = 0; i < this.CopyNetwork; i++)
			{
				checkSum += this.DeleteSolution[i];
			}
			return (checkSum == this.DeleteSolution[this.CopyNetwork]);
		}
	}
}
