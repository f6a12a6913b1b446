using System.IO;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: stream.Capacity = capacity
    /// </summary>
    internal static class StreamManager
    {
        internal static void ChangeLine(MemoryStream stream, int capacity)
        {
            stream.Capacity = capacity;
        }
    }
}
