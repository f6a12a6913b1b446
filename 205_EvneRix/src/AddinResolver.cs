using System.IO;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: stream.Position = position
    /// </summary>
    internal static class AddinResolver
    {
        internal static void ChangeLine(Stream stream, long position)
        {
            stream.Position = position;
        }
    }
}
