/*
 * Supplies the first slot number to try and the check that bounds slot numbers.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using SolteRen;
using PRIRORA.TempestDante.Metering;

namespace TempestDante.Metering;

internal static class StreamListToolbarProvider
{
	public const int lockCache = 0;

	public const int lastLog = 8191;

	public static int ShowNetwork()
	{
		return 1;
	}

	/// <summary>
	/// Returns false for 0 and for any number above 8191.
	/// </summary>
	public static bool AttachWindow(this int slotNumber)
	{
		if (slotNumber != 0)
		{
			return slotNumber <= 8191;
		}
		return false;
	}
}
