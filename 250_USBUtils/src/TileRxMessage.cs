/*
 * A received tile message drawn from a shared pool, with a 2-byte header and a 255-byte body. A
 * counter of outstanding messages is traced when it goes above 16 or below 0.
 */
using System.Diagnostics;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.MemoryPool;

namespace USBUtils {
	public class TileRxMessage : ActivityResolverAspectToken {
		private const int valuesInitialized = 0;

		private const int reasonInstance = 1;

		private const int windowAvailable = 2;

		private const int windowToken = 255;

		private static readonly MemoryPool<TileRxMessage> session = new();

		private static readonly SeverityTraceSource uriHandle = new("TileRxMessage", true);

		private static int cancelList;

		public static TileRxMessage ReplaceDeployment() {
			Interlocked.Increment(ref cancelList);
			return session.Get();
		}

		public static void UncheckEmulator(TileRxMessage queryID) {
			session.Free(queryID);
			Interlocked.Decrement(ref cancelList);
			if (cancelList > 16) uriHandle.TraceEvent(TraceEventType.Warning, 0, "Possible leak of TileRxMessages, count now {0}. Is someone not calling TileRxMessage.Return?", cancelList);
			else if (cancelList < 0) uriHandle.TraceEvent(TraceEventType.Error, 0, "More TileRxMessages returned than have been allocated. Someone is returning messages they have not allocated.");
		}

		/// <summary>
		/// Sums header bytes 0 and 1 and the first length payload bytes in a byte, so the sum wraps
		/// mod 256. It compares the result with the body byte at index length. Example: header 05
		/// 02 and payload 10 20 give 37 hex, which must equal body[2].
		/// </summary>
		public bool EditSolution() {
			var b = CloneMenu;
			b += ConnectTreeNode;
			for (var i = 0; i < ConnectTreeNode; i++) {
				b += RemoveAssembly[i];
			}

			return b == RemoveAssembly[(int)ConnectTreeNode];
		}

		public TileRxMessage() : base(2u, 255, 0, 1) {
		}
	}
}
