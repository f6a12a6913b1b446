/*
 * Turns a bool into a mark: "X" for true, an empty string for false.
 */
namespace PRIRORA.CmdInterp
{
    public static class MethodToken
    {
        /// <param name="value">
        /// </param>
        public static string DisposeMenu(this bool value)
        {
            if (!value)
                return string.Empty;
            return "X";
        }
    }
}
