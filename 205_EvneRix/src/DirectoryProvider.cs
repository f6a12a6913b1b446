namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: value.Substring(startIndex, length)
    /// </summary>
    internal static class DirectoryProvider
    {
        internal static string EditOutline(string value, int startIndex, int length)
        {
            return value.Substring(startIndex, length);
        }
    }
}
