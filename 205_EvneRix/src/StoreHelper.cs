using System.IO;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: new MemoryStream(capacity)
    /// </summary>
    internal static class StoreHelper
    {
        internal static MemoryStream ChangeLine(int capacity)
        {
            return new MemoryStream(capacity);
        }
    }
}
