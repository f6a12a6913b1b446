using System;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: BitConverter.GetBytes(value)
    /// </summary>
    internal static class TreeNodeContext
    {
        internal static byte[] ChangeLine(long value)
        {
            return BitConverter.GetBytes(value);
        }
    }
}
