using System.IO;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: stream.ToArray()
    /// </summary>
    internal static class ToolbarAttribute
    {
        internal static byte[] ChangeLine(MemoryStream stream)
        {
            return stream.ToArray();
        }
    }
}
