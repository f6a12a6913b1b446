/*
 * Converts a bool to "X" when true, otherwise string.Empty.
 */
namespace PRIRORA.CmdInterp
{
	public static class ContextProvider
	{
		public static string ProcessVector(this bool value)
		{ return !value ? string.Empty : "X"; }
	}
}
