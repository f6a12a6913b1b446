using System;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: String.Format(format, arg)
    /// </summary>
    internal static class ComponentToken
    {
        internal static string ChangeLine(string format, object arg)
        {
            return String.Format(format, arg);
        }
    }
}
