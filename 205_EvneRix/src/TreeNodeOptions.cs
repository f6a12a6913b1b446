using System.Threading;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: thread.IsBackground = isBackground
    /// </summary>
    internal static class TreeNodeOptions
    {
        internal static void ChangeLine(Thread thread, bool isBackground)
        {
            thread.IsBackground = isBackground;
        }
    }
}
