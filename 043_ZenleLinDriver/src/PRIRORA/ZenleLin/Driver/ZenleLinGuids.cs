/*
 * Exposes two fixed 64-bit model ids as a sequence that yields the first id, then the second.
 */
using SolteRen;
using System.Collections.Generic;

namespace PRIRORA.ZenleLin.Driver;

internal static class ZenleLinGuids
{
	private static readonly Id64 firstModelId = new Id64(new byte[8] { 0, 0, 0, 0, 6, 45, 21, 17 });

	private static readonly Id64 secondModelId = new Id64(new byte[8] { 0, 0, 0, 0, 6, 45, 147, 33 });

	/// <summary>
	/// An iterator: each enumeration yields the same two static instances, in the same order.
	/// </summary>
	public static IEnumerable<Id64> ModelIds
	{
		get
		{
			yield return firstModelId;
			yield return secondModelId;
		}
	}
}
