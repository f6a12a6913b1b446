/*
 * An outgoing tile message in a pooled 1024-byte buffer that leaves byte 0 out of its check sum.
 * ReplaceDeployment starts a framed message, and ExtractGroup writes raw bytes as given. Both
 * count the message as outstanding until UncheckEmulator frees it. UncheckEmulator warns above 16
 * outstanding and reports an error below zero.
 */
using System.Diagnostics;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.MemoryPool;

namespace USBUtils {
	public class TileTxMessage : SelectionSetAspectToken {
		public const int categoryLength = 255;

		private const int timerHandle = 1024;

		private static readonly SeverityTraceSource uriHandle = new("PRIRORA.USBTiles.TxMessage", true);

		private static readonly MemoryPool<TileTxMessage> session = new();

		private static int cancelList;

		/// <summary>
		/// Writes sync byte 0xFF, then queryID, then a zero length placeholder that CloseEmulator
		/// overwrites once the payload is in place.
		/// </summary>
		public static TileTxMessage ReplaceDeployment(byte queryID) {
			Interlocked.Increment(ref cancelList);
			var emulatorOptionsAspectToken = session.Get();
			emulatorOptionsAspectToken.GenerateReference(categoryLength);
			emulatorOptionsAspectToken.GenerateReference(queryID);
			emulatorOptionsAspectToken.GenerateReference(0);
			return emulatorOptionsAspectToken;
		}

		public static TileTxMessage ExtractGroup(byte[] queryID) {
			Interlocked.Increment(ref cancelList);
			var emulatorOptionsAspectToken = session.Get();

			for (var i = 0; i < queryID.Length; i++) {
				emulatorOptionsAspectToken.GenerateReference(queryID[i]);
			}

			return emulatorOptionsAspectToken;
		}

		public static void UncheckEmulator(TileTxMessage queryID) {
			session.Free(queryID);
			Interlocked.Decrement(ref cancelList);
			if (cancelList > 16) uriHandle.TraceEvent(TraceEventType.Warning, 0, "Possible leak of TileTxMessages, count now {0}. Is someone not calling TileTxMessage.Return?", cancelList);
			else if (cancelList < 0) uriHandle.TraceEvent(TraceEventType.Error, 0, "More TileTxMessages returned than have been allocated. Someone is returning messages they have not allocated.");
		}

		public TileTxMessage() : base(1024, true) {
		}
	}
}
