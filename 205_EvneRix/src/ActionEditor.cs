namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: value.Substring(startIndex, length)
    /// </summary>
    internal static class ActionEditor
    {
        internal static string ChangeLine(string value, int startIndex, int length)
        {
            return value.Substring(startIndex, length);
        }
    }
}
