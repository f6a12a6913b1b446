using System;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: String.IsNullOrWhiteSpace(value)
    /// </summary>
    internal static class PackageStack
    {
        internal static bool ChangeLine(string value)
        {
            return String.IsNullOrWhiteSpace(value);
        }
    }
}
