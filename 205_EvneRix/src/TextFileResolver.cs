using System.Security.Cryptography;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: transform.InputBlockSize
    /// </summary>
    internal static class TextFileResolver
    {
        internal static int ChangeLine(ICryptoTransform transform)
        {
            return transform.InputBlockSize;
        }
    }
}
