using System.Threading;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: new Thread(start)
    /// </summary>
    internal static class DeploymentFactory
    {
        internal static Thread ChangeLine(ThreadStart start)
        {
            return new Thread(start);
        }
    }
}
