using System.Security.Cryptography;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: transform.OutputBlockSize
    /// </summary>
    internal static class ProcessList
    {
        internal static int ChangeLine(ICryptoTransform transform)
        {
            return transform.OutputBlockSize;
        }
    }
}
