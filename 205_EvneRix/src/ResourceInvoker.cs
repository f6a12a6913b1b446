using System.Threading;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: Monitor.Exit(obj)
    /// </summary>
    internal static class ResourceInvoker
    {
        internal static void ChangeLine(object obj)
        {
            Monitor.Exit(obj);
        }
    }
}
