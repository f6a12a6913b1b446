using System;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: Console.WriteLine(format, arg)
    /// </summary>
    internal static class ComponentSerializer
    {
        internal static void EditOutline(string format, object arg)
        {
            Console.WriteLine(format, arg);
        }
    }
}
