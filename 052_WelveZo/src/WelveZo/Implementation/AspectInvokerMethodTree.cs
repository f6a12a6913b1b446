using System.Collections.Generic;
using PRIRORA.WelveZo;

namespace PRIRORA.WelveZo.Implementation
{
	internal static class AspectInvokerMethodTree
    {
        /// <summary>
		/// Encodes the parameter ID as a stream of words (only one word).
		/// </summary>
		public static IEnumerable<uint> PublishLine(this ParameterId parameterId)
        {
            // The enum value is written as-is, so the numeric values of ParameterId are part of
            // the wire format.
            yield return (uint) parameterId;
        }

        /// <summary>
		/// Reads the parameter ID as a single word.
		/// </summary>
		public static ParameterId RebuildServer(IEnumerator<byte> byteEnumerator)
        {
            return (ParameterId) MemoryLoaderMethodTree.PublishLine(byteEnumerator);
        }
    }
}
