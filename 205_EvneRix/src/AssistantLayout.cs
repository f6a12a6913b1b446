using System.Security.Cryptography;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: algorithm.Key = key
    /// </summary>
    internal static class AssistantLayout
    {
        internal static void ChangeLine(SymmetricAlgorithm algorithm, byte[] key)
        {
            algorithm.Key = key;
        }
    }
}
