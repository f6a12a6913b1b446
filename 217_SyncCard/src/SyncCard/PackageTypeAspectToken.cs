/*
 * Defines four named values, implicitly numbered 0 through 3 in declaration order.
 */
using PRIRORA.Severity;

using PRIRORA.UtilsLib;
using PRIRORA.IODevice;

namespace SyncCard
{
	public enum PackageTypeAspectToken
	{
		queryID,
		activeFont,
		sessionCache,
		uriHandle,
	}
}
