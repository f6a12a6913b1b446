using System;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: String.Equals(first, second)
    /// </summary>
    internal static class SymbolType
    {
        internal static bool EditOutline(string first, string second)
        {
            return String.Equals(first, second);
        }
    }
}
