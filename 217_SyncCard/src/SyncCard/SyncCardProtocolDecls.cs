using System.Diagnostics;


namespace SyncCard
{
	/// <summary>
	/// Reciprocal message processing for receiving end of synchronisation message.
	/// </summary>
	public class WindowTokenAspectToken
	{
/// <summary>
/// Asynchronous message queue ID. Each message handler has a separate queue,
/// and exactly one message may be queued.
/// </summary>
		public const byte queryID = 0x00;

		/// <summary>
		/// The IP address of the device sending sync info.
		/// </summary>
		public const byte activeFont = 0x01;

		/// <summary>
		/// The actual number of seconds since major time
		/// reference.
		/// </summary>
		public const byte sessionCache = 0x02;

		/// <summary>
		/// The portion of the notification type passed by the
		/// router indicating the router with which
		/// this update pertains.
		/// </summary>
		public const byte uriHandle = 0x030;

		/// <summary>
		/// The portion of the notification type passed by the
		/// router indicating the router with which
		/// this update pertains.
		/// </summary>
		public const byte pathCache = 0x031;

		/// <summary>
		/// The portion of the notification type passed by the
		/// router indicating the router with which
		/// this update pertains.
		/// </summary>
		public const byte uriCache = 0x032;
	}
		/// <summary>
		/// A model can be composed of 1..256 views.
		/// This is a token which should be assigned to any device which can accommodate a model
		///
		/// </summary>
	public class ViewTokenAspectToken
		{
		/// <summary>
		/// Each view requires a query ID to prevent asynchronous 'thread' from
		/// 'cutting in' on another interaction which is already occuring. We use this to gain
		/// exclusive access to the message queue.
		/// </summary>
		public const byte queryID = 0x01;
		/// <summary>
		/// The type of timestamp provided by derived class
		/// </summary>
		public const byte activeFont = 0x02;

		/// <summary>
		/// The timestamp provided by this syncCard
		/// </summary>
		public const byte sessionCache = 0x03;

		/// <summary>
		/// The timestamp offset from the computer's CLOCK
		/// </summary>
		public const byte uriHandle = 0x04;
		/// <summary>
		/// The current level of synchronism of the device
		/// </summary>
		public const byte pathCache = 0x05;

		public const byte uriCache = 0x06;

		public const byte previousHandler = 0x07;
		public const byte activePropStore = 0x08;

		public const byte session = 0x09;

		public const byte cancelList = 0x0a;
		public const byte syncObjectDisposed = 0x0b;

		public const byte queryLength = 0x0c;

		/// <summary>
		/// Value 0x0d has no name here.
		/// </summary>
		public const byte cancelCount = 0x0e;

		public const byte reasonEnabled = 0x0f;

		public const byte propStoreSet = 0x10;
		public const byte parentFont = 0x11;

		public const byte namesDisposed = 0x12;

		public const byte nameHandle = 0x13;

		public const byte propStoreLength = 0x14;
		public const byte firstHandler = 0x15;

		public const byte currentCaption = 0x16;

		public const byte categoryLength = 0x17;
	}

	/// <summary>
	/// Class can be used to pass domain-defining information about a connected input or output router
	/// between the router and its gui.
	/// </summary>
	public class NodeHelperAspectToken
	{
		public const byte queryID = 0x01;

		public const byte activeFont = 0x02;

		/// <summary>
		/// Unlike the constants of the classes above, these values are single bits, so they can be
		/// combined into one byte.
		/// </summary>
		public const byte sessionCache = 0x04;
		public const byte uriHandle = 0x08;

		public const byte pathCache = 0x10;

		public const byte uriCache = 0x20;

		public const byte previousHandler = 0x40;
	}
	internal sealed class StreamTreeAspectToken : USBUtils.ActivityResolverAspectToken
	{
public StreamTreeAspectToken() : base(3u, 0xfc, 1, 2)
        {
        }
		private static int cancelList = 0;
		private static readonly PRIRORA.Severity.SeverityTraceSource uriHandle = new PRIRORA.Severity.SeverityTraceSource("SyncCardRxMessage", true);
		private static readonly Utils.ResourceListAspectToken<StreamTreeAspectToken> session = new Utils.ResourceListAspectToken<StreamTreeAspectToken>();

		// ======================= STATIC PROCEDURES ================================
		/// <summary>
		/// Takes a message from the pool.
		/// </summary>
		/// <returns>A message from the pool</returns>
		public static StreamTreeAspectToken ReplaceDeployment() {
// The count rises before the pool hands out a message, so it tracks messages currently out of the
// pool, not pool size. Interlocked keeps the count exact when several threads take messages at
// once.
System.Threading.Interlocked.Increment(ref cancelList);
            return session.ReduceSelection();
            
            
		}

		/// <summary>
		/// Returns a message to the pool when its done
		/// </summary>
		/// <param name="queryID"></param>
		public static void UncheckEmulator(StreamTreeAspectToken queryID) {
			// The message goes back into the pool first and is counted as returned only after
			// that.
			session.PublishClient(queryID);
			System.Threading.Interlocked.Decrement(ref cancelList);
			// The count is read again after the decrement, so the checks see the value that
			// includes this return. More than 16 messages still out gives a leak warning.
			if (cancelList > 16) {
				uriHandle.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Possible leak of SyncCardRxMessages, count now {0}. Is someone not calling SyncCardRxMessage.Return?", cancelList);
			}
			else if (cancelList < 0) {
				uriHandle.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "More SyncCardRxMessages returned than have been allocated. Someone is returning messages they have not allocated.");
			}
		}
		
		/// <summary>
		/// Is reception legitimately complete?
		/// </summary>
		/// <returns>True if buffer contains a valid and complete message</returns>
		public bool EditSolution() {
// The sum is a byte, so it wraps modulo 256. For example, header octets 0x80 and 0x90 add to 0x10.
byte xid = 0;
			// Iterate the header, adding the values of the header octets
for (int i = 0; i < this.ListPane; ++i) {
				xid += this.SelectDirectory[i];
			}
			
			// Iterate the message contents, adding the octets contained
			for (int i = 0; i < ConnectTreeNode; ++i) {
				xid += RemoveAssembly[i];
			}

			// The checksum octet must sit directly after the content, at index ConnectTreeNode.
			// The buffer therefore needs at least ConnectTreeNode + 1 octets, or this index
			// throws.
			return (xid == RemoveAssembly[ConnectTreeNode]);
		}
	}
}
