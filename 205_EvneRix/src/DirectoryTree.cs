namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: value.IndexOf(find)
    /// </summary>
    internal static class DirectoryTree
    {
        internal static int ChangeLine(string value, string find)
        {
            return value.IndexOf(find);
        }
    }
}
