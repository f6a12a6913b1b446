using System.Security.Cryptography;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: transform.TransformBlock(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset)
    /// </summary>
    internal static class GroupTree
    {
        internal static int ChangeLine(ICryptoTransform transform, byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
        {
            return transform.TransformBlock(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
        }
    }
}
