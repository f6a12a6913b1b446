using System.IO;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: stream.Position
    /// </summary>
    internal static class FunctionStream
    {
        internal static long ChangeLine(Stream stream)
        {
            return stream.Position;
        }
    }
}
