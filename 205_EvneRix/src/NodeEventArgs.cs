using System.Threading;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: thread.Start()
    /// </summary>
    internal static class NodeEventArgs
    {
        internal static void ChangeLine(Thread thread)
        {
            thread.Start();
        }
    }
}
