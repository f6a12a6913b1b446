using PRIRORA.Severity;

using PRIRORA.UtilsLib;
using FTD2XX_NET;

namespace SyncCard
{
	/// <summary>
	/// This enumeration list specifies the States of the SyncCard.
	/// </summary>
	public enum DatabaseCollectionAspectToken
	{
		/// <summary>
		/// Stopped is the default value, so a new state starts stopped.
		/// </summary>
		queryID, //Stopped
		activeFont //Running
	}
}
