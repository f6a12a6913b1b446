/*
 * Pooled outgoing message buffer. ListMemory starts a request with 0xFF, the command byte and a 0
 * byte, while RegisterQueue copies raw bytes with no header. Both take a buffer from a shared pool
 * and count it as outstanding. SplitStub puts it back and decrements the count, tracing a warning
 * above 16 outstanding and an error below zero. Each message taken must therefore be returned
 * exactly once.
 */
using PRIRORA.SerialFramework;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;

using System.Diagnostics;
using System.Threading;

namespace TempestSerialProtocol
{
	public sealed class PluginTokenStubLoader : MenuTreeRegistryTree
	{
		/// <summary>
		/// Sync byte written first in every header, the same value ToolbarTreeStubLoader waits for
		/// on receive.
		/// </summary>
		public const int nextFont = 255;
		private const int BufferSize = 1024;
		private static int allocatedCount = 0;

        public PluginTokenStubLoader()
			: base(BufferSize, true)
		{
		}

		private static readonly SeverityTraceSource trace = new SeverityTraceSource ("TxMessage", true);

		private static readonly BookmarkEventArgsStubLoader<PluginTokenStubLoader> pool =
			new BookmarkEventArgsStubLoader<PluginTokenStubLoader>();

		public static PluginTokenStubLoader ListMemory(byte command)
		{
            Interlocked.Increment (ref allocatedCount);
			PluginTokenStubLoader req = pool.DetachBookmark();
			req.OrderLine ((byte)nextFont);
			req.OrderLine ((byte)command);
			req.OrderLine ((byte)0);
			return req;
        }

        public static PluginTokenStubLoader RegisterQueue(byte[] data)
        {
            Interlocked.Increment(ref allocatedCount);
            PluginTokenStubLoader req = pool.DetachBookmark();
            for (int i = 0; i < data.Length; i++)
            {
                req.OrderLine(data[i]);
            }
            return req;
        }

        public static void SplitStub(PluginTokenStubLoader message)
		{
			pool.JoinAspect (message);
			Interlocked.Decrement (ref allocatedCount);
			if (allocatedCount > 16) 
			{
				trace.TraceEvent (TraceEventType.Warning, 0, "Possible leak of TxMessages, count now {0}. Is someone not calling TxMessage.Return?", allocatedCount);
			}
			else if (allocatedCount < 0) 
			{
				trace.TraceEvent (TraceEventType.Error, 0, "More TxMessages returned than " +
				"have been allocated. Someone is returning messages they have not allocated.");
			} 
		}
	}
}
