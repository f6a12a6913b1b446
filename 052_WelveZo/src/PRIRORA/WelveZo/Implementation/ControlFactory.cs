using System.Collections.Generic;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// A class providing static methods to encode and decode an owner level.
    /// </summary>
    internal static class ControlFactory
    {
        // the number of words used by the encoding of an owner level
        public const ushort WordCount = 1;

        /// <summary>
        /// Gets a sequence of words that encode the specified owner level.
        /// </summary>
        /// <param name="resourceId"> The resource identifier. </param>
        public static IEnumerable<uint> Encode(uint resourceId)
        {
            // A level occupies a single word and is written unchanged.
            yield return resourceId;
        }

        /// <summary>
        /// Gets an owner level from a sequence of encoded words.
        /// </summary>
        /// <param name="enumerator"> The enumerator. </param>
        public static uint Build(IEnumerator<uint> enumerator)
        {
            // Advances the shared enumerator by exactly one word, keeping later fields aligned.
            var words = enumerator.Take(1);

            return words[0];
        }
    }
}
