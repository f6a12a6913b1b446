using System;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: Array.Reverse(array)
    /// </summary>
    internal static class MethodCollection
    {
        internal static void ChangeLine(Array array)
        {
            Array.Reverse(array);
        }
    }
}
