using System;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: String.IsNullOrEmpty(value)
    /// </summary>
    internal static class OptionsSettings
    {
        internal static bool ChangeLine(string value)
        {
            return String.IsNullOrEmpty(value);
        }
    }
}
