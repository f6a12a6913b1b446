using System.IO;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: stream.Read(buffer, offset, count)
    /// </summary>
    internal static class SymbolManager
    {
        internal static int ChangeLine(Stream stream, byte[] buffer, int offset, int count)
        {
            return stream.Read(buffer, offset, count);
        }
    }
}
