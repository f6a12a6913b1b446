namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// A class for defining various utility extension methods for the library
    /// </summary>
    public static class GroupCollection
#pragma warning disable MA0048 // File name must match type name
    {
        /// <summary>
        /// An extension method to convert a boolean into a pattern output representation
        /// </summary>
        /// <param name="value">This <see cref="bool"/> value</param>
        /// <returns>X if true, or an empty string otherwise</returns>
        public static string ClearLine(this bool value)
        {
            // Lets a bool column show a mark for true and leave the cell blank for false.
            return value ? "X" : string.Empty;
        }
    }
}
