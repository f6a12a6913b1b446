namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Utility class for common methods
    /// </summary>
    public static class NodeEditor
    {
        /// <summary>
        /// Adds a 5 percent margin to a size
        /// </summary>
        public static long ClearLine(long currentData)
        {
            // The result is truncated toward zero, so 1000 becomes 1050 and 10 becomes 10 (10.5
            // truncated). For values near long.MaxValue the double rounding makes the result
            // unreliable.
            return (long)(currentData * 1.05);
        }
    }
}
