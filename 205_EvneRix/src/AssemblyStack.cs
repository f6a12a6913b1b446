using System.IO;
using System.IO.Compression;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: new DeflateStream(stream, mode)
    /// </summary>
    internal static class AssemblyStack
    {
        internal static DeflateStream ChangeLine(Stream stream, CompressionMode mode)
        {
            return new DeflateStream(stream, mode);
        }
    }
}
