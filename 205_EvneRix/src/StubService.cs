using System.Security.Cryptography;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: transform.TransformFinalBlock(inputBuffer, inputOffset, inputCount)
    /// </summary>
    internal static class StubService
    {
        internal static byte[] ChangeLine(ICryptoTransform transform, byte[] inputBuffer, int inputOffset, int inputCount)
        {
            return transform.TransformFinalBlock(inputBuffer, inputOffset, inputCount);
        }
    }
}
