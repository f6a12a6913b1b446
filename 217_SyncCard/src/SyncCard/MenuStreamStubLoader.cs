#pragma warning disable


namespace SyncCard
{
	using System.Diagnostics;
	using System.Threading;

	using PRIRORA.Severity;


	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1650:ElementDocumentationMustBeSpelledCorrectly", Justification = "Reviewed.")]
	public sealed class MenuStreamStubLoader : PRIRORA.SerialFramework.MenuTreeRegistryTree
	{
		/// <summary>
		/// First byte of every command message, written by ListMemory before the BID type and pad
		/// byte.
		/// </summary>
		public const int nextFont = 0x02;
		
		/// <summary>
		/// Trace source used to report message leaks.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes", Justification = "Reviewed.")]
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource(@"SyncCard.TxMessage", true);

		/// <summary>
		/// Cache used to hold unused SyncCardTxMessages
		/// </summary>
		private static readonly Utils.BookmarkEventArgsStubLoader<MenuStreamStubLoader> messagePool = 
                                                                    new Utils.BookmarkEventArgsStubLoader<MenuStreamStubLoader>();

		/// <summary>
		/// Tracks the number of messages in use for leak purposes.
		/// </summary>
		private static int messagesInUse = 0;

		/// <summary>
		/// Initializes a new instance of the SyncCardTxMessage class.
		/// </summary>
                public MenuStreamStubLoader()
			: base(256, false)
		{
		}
		
		/// <summary>
		/// Gets a SyncCardTxMessage from the cache and writes the fixed part of the command.
		/// This command increments the SyncCardTxMessage queue count used in debugging to
		/// detect leaks.
		/// </summary>
		/// <param name="urlList">BID type</param>
		/// <returns>Returns the allocated message</returns>
		public static MenuStreamStubLoader ListMemory(byte urlList)
		{
			// increment for leak purposes.
			Interlocked.Increment(ref messagesInUse);
			
			// get the pre-loaded components
			MenuStreamStubLoader message = messagePool.DetachBookmark();
			
			//Construct the fixed part of the command message
			message.OrderLine((byte)nextFont);
			// The BID type goes at index 1 of the command, which is where UnregisterDomain reads
			// it back.
			message.OrderLine(urlList);
			// Pad byte keeps the fixed header at three bytes: command byte, BID type, zero.
			message.OrderLine((byte)0);				// pad byte
			return message;
		}

		/// <summary>
		/// Frees an unused SyncCardTxMessage to the cache.
		/// This command decrements the SyncCardTxMessage queue count used in debugging to
		/// detect leaks.
		/// </summary>
		/// <param name="urlList"></param>
		public static void SplitStub(MenuStreamStubLoader urlList)
		{
			// The message goes back to the pool before the count drops, so a returned message must
			// not be used again by the caller.
			messagePool.JoinAspect(urlList);

			//Decrement for leak debugging
			Interlocked.Decrement(ref messagesInUse);
			// The count is read again after the decrement, so another thread may change it first
			// and the logged value can differ from this call's result.
			if (SyncCard.MenuStreamStubLoader.messagesInUse > 16)
			{
				SyncCard.MenuStreamStubLoader.traceSource.TraceEvent(TraceEventType.Warning, 0, @"Possible leak of SyncCardTxMessages, count now {0}. Is someone not calling SyncCardTxMessage.Return?", SyncCard.MenuStreamStubLoader.messagesInUse);
			}
			else if (SyncCard.MenuStreamStubLoader.messagesInUse < 0)
			{
				// A negative count means more returns than allocations, for example a message
				// returned twice.
				SyncCard.MenuStreamStubLoader.traceSource.TraceEvent(TraceEventType.Error, 0, @"More SyncCardTxMessages returned than have been allocated. Someone is returning messages they have not allocated.");
			}
		}
		
		/// <summary>
		/// Returns the BID type byte that ListMemory wrote at index 1; only meaningful after
		/// ListMemory has filled the command.
		/// </summary>
		public byte UnregisterDomain ()
		{
			return this.AllocateCommand[1];
		}
	}
}

#pragma warning restore
