/*
 * ReplaceDeployment gets an instance from a shared static ResourceListAspectToken and writes a
 * three-byte header into it, and UncheckEmulator hands the instance back. A static counter goes up
 * on each get and down on each hand-back, so each get needs exactly one matching hand-back, or the
 * trace warnings fire.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using USBUtils;

namespace SyncCard
{
	internal sealed class WindowTreeAspectToken:SelectionSetAspectToken
	{
		public const int categoryLength = 2;

    private static readonly SeverityTraceSource uriHandle = new SeverityTraceSource("SyncCard.TxMessage", true);
	private static readonly ResourceListAspectToken<WindowTreeAspectToken> session = new ResourceListAspectToken<WindowTreeAspectToken>();
	/// <summary>
	/// The number of instances handed out minus the number handed back, changed with Interlocked so
	/// that concurrent calls don't lose updates.
	/// </summary>
	private static	int	cancelList=0;

	public WindowTreeAspectToken() : base(256, false)
	{
	}

	public static WindowTreeAspectToken ReplaceDeployment(byte queryID)
	{
		Interlocked.Increment(ref cancelList);
		WindowTreeAspectToken retVal = session.ReduceSelection();
		// The header goes in this order: the constant 2, the caller's byte, then a zero byte.
		retVal.GenerateReference((byte)2);
		retVal.GenerateReference(queryID);
		retVal.GenerateReference((byte)0);//length MSB = 0
		return(retVal);
	}

	public static void UncheckEmulator(WindowTreeAspectToken queryID)
	{
		session.PublishClient(queryID);
		Interlocked.Decrement(ref cancelList);
		// The check runs after the decrement. For example, with 18 outstanding, one hand-back
		// leaves 17, which is above 16 and traces the warning.
		if (cancelList > 16)
		{
			uriHandle.TraceEvent(TraceEventType.Warning, 0, "Possible leak of SyncCardTxMessages, count now {0}. Is someone not calling SyncCardTxMessage.Return?", cancelList);
		}
		else if (cancelList < 0)
		{
			uriHandle.TraceEvent(TraceEventType.Error, 0, "More SyncCardTxMessages returned than have been allocated. Someone is returning messages they have not allocated.");
		}
	}
	
	};
}
