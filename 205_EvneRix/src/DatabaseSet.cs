using System;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: Console.WriteLine(value)
    /// </summary>
    internal static class DatabaseSet
    {
        internal static void EditOutline(string value)
        {
            Console.WriteLine(value);
        }
    }
}
