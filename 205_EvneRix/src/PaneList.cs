using System.IO;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: stream.Write(buffer, offset, count)
    /// </summary>
    internal static class PaneList
    {
        internal static void ChangeLine(Stream stream, byte[] buffer, int offset, int count)
        {
            stream.Write(buffer, offset, count);
        }
    }
}
