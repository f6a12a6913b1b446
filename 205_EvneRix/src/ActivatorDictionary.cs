using System.IO;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: stream.ReadByte()
    /// </summary>
    internal static class ActivatorDictionary
    {
        internal static int ChangeLine(Stream stream)
        {
            return stream.ReadByte();
        }
    }
}
