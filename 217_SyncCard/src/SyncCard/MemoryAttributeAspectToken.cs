/*
 * A two-value enumeration whose default value 0, queryID, is the inactive state.
 */
using System.Diagnostics.CodeAnalysis;

using PRIRORA.Severity;

using FTD2XX_NET;
using PRIRORA.IODevice;
using PRIRORA.UtilsLib;

namespace SyncCard
{
	public enum MemoryAttributeAspectToken
	{
		queryID, //not active
		activeFont  //Active
	}
}
