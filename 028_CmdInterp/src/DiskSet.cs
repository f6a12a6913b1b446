namespace PRIRORA.CmdInterp
{
    /// <summary>DiskSet class (for extension methods)</summary>
    public static class DiskSet
    {
        /// <summary>Converts an bool value to a Binary representation</summary>
        /// Returns X if the value is true, otherwise an empty string.<br/>
        /// Used for boolean switches. The switch is either there or it isn't. If it is it gets included in
        /// the switch string.
        /// <param name="aBool">The value to convert</param>
        /// <returns>X or an empty string</returns>
        public static string LoadCommand(this bool aBool)
        {
            // An empty result leaves the cell blank, so only true shows in a table column.
            return aBool ? "X" : string.Empty;
        }
    }
}
