using System;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: String.Concat(first, second)
    /// </summary>
    internal static class MenuItemSet
    {
        internal static string ChangeLine(string first, string second)
        {
            return String.Concat(first, second);
        }
    }
}
