using System.IO;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: stream.Length
    /// </summary>
    internal static class FormToken
    {
        internal static long ChangeLine(Stream stream)
        {
            return stream.Length;
        }
    }
}
