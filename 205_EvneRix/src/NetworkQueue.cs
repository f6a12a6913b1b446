using System.Text;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: Encoding.UTF8
    /// </summary>
    internal static class NetworkQueue
    {
        internal static Encoding ChangeLine()
        {
            return Encoding.UTF8;
        }
    }
}
