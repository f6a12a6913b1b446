using System.Security.Cryptography;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: algorithm.ComputeHash(buffer)
    /// </summary>
    internal static class SymbolList
    {
        internal static byte[] ChangeLine(HashAlgorithm algorithm, byte[] buffer)
        {
            return algorithm.ComputeHash(buffer);
        }
    }
}
