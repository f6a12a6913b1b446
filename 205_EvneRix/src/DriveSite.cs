using System.Threading;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: Monitor.Enter(obj)
    /// </summary>
    internal static class DriveSite
    {
        internal static void ChangeLine(object obj)
        {
            Monitor.Enter(obj);
        }
    }
}
