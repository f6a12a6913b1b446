using System.Diagnostics.CodeAnalysis;

using PRIRORA.Severity;

using PRIRORA.UtilsLib;
using FTD2XX_NET;
using PRIRORA.IODevice;

namespace SyncCard
{
	/// <summary>
	/// This enumeration list specifies the states of the SyncCard.
	/// </summary>
	public enum ConnectionSerializerAspectToken
	{
		/// <summary>
		/// Stopped must stay first so a default value reads as stopped.
		/// </summary>
		queryID, //Stopped
		activeFont //Running
	}
}
