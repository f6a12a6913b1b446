using System.Security.Cryptography;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: algorithm.CreateDecryptor()
    /// </summary>
    internal static class StoreCollection
    {
        internal static ICryptoTransform ChangeLine(SymmetricAlgorithm algorithm)
        {
            return algorithm.CreateDecryptor();
        }
    }
}
