/*
 * Internal contract for three operations that each take a WindowTreeAspectToken: two report a
 * bool, and IncreaseNode also takes a byte and returns a StreamTreeAspectToken.
 */
using System.Diagnostics.CodeAnalysis;

using PRIRORA.Severity;

using PRIRORA.IODevice;
using PRIRORA.UtilsLib;

namespace SyncCard
{
	#region TextFileProviderAspectToken Interface
	internal interface TextFileProviderAspectToken
	{
		bool DisposeBitmap(WindowTreeAspectToken queryID);

		bool ShowConfig(WindowTreeAspectToken queryID);

		StreamTreeAspectToken IncreaseNode(WindowTreeAspectToken queryID, byte activeFont);
	}
	#endregion
}
