/*
 * Turns a bool into "X" when true, else an empty string.
 */
using PRIRORA.UtilsLib;

namespace PRIRORA.CmdInterp
{
	public static class ReferenceDesigner
	{
		public static string UnregisterMemory(this bool showHelp)
		{
			return showHelp ? "X" : string.Empty;
		}
	}
}
