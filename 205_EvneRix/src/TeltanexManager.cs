using System;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: String.Concat(first, second)
    /// </summary>
    internal static class TeltanexManager
    {
        internal static string EditOutline(object first, object second)
        {
            return String.Concat(first, second);
        }
    }
}
