/*
 * Turns a boolean into "X" or empty, usable as a table cell.
 */
namespace PRIRORA.CmdInterp
{
	public static class ViewResolver
	{
		public static string ConnectWindow(this bool value) => value ? "X" : string.Empty;
	}
}
