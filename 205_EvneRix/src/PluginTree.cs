namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: first == second
    /// </summary>
    internal static class PluginTree
    {
        internal static bool EditOutline(string first, string second)
        {
            return first == second;
        }
    }
}
