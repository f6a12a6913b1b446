using PRIRORA.Severity;

using PRIRORA.UtilsLib;
using IODevice;

namespace SyncCard
{
	/// <summary>
	/// Four store values in fixed declared order.
	/// </summary>
	public enum StoreInfoAspectToken
	{
		queryID,
		activeFont,
		sessionCache,
		uriHandle,
	}
}
