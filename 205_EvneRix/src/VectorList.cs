using System.Security.Cryptography;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: algorithm.IV = iv
    /// </summary>
    internal static class VectorList
    {
        internal static void ChangeLine(SymmetricAlgorithm algorithm, byte[] iv)
        {
            algorithm.IV = iv;
        }
    }
}
