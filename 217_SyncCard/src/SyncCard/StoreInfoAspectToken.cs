/*
 * Four named values, numbered 0 to 3 by declaration order.
 */
using PRIRORA.Severity;

using PRIRORA.UtilsLib;
using PRIRORA.IODevice;

namespace SyncCard
{
	public enum StoreInfoAspectToken
	{
		queryID,
		activeFont,
		sessionCache,
		uriHandle,
	}
}
