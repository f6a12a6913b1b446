using System.IO;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: new MemoryStream(buffer)
    /// </summary>
    internal static class WindowTree
    {
        internal static MemoryStream ChangeLine(byte[] buffer)
        {
            return new MemoryStream(buffer);
        }
    }
}
