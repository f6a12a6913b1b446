using System.Globalization;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: long.Parse(value, style)
    /// </summary>
    internal static class PluginContext
    {
        internal static long ChangeLine(string value, NumberStyles style)
        {
            return long.Parse(value, style);
        }
    }
}
