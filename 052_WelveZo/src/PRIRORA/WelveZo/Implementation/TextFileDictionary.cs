using System.Collections.Generic;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// A set of static functions to encode and decode an owner ID.
    /// </summary>
    internal static class TextFileDictionary
    {
        // the number of words used by the encoding of an owner ID
        public const ushort WordCount = 2;

        /// <summary>
        /// Encodes the specified resource identifier.
        /// </summary>
        /// <param name="resourceId"> The resource identifier. </param>
        public static IEnumerable<uint> Encode(OwnerId resourceId)
        {
            // Upper half first, then lower; GetOwnerIdFromEncoding depends on this order to
            // rebuild the value.
            yield return GetFirst(resourceId);
            yield return GetSecond(resourceId);
        }

        /// <summary>
        /// Extracts the first (upper) component of the owner ID.
        /// </summary>
        /// <param name="resourceId"> The resource identifier. </param>
        static uint GetFirst(OwnerId resourceId)
        {
            // Keeps only the high 32 bits, e.g. 0x0000000500000007 gives 5.
            return (uint)(resourceId.Value >> 32);
        }

        /// <summary>
        /// Extracts the second (lower) component of the owner ID.
        /// </summary>
        /// <param name="resourceId"> The resource identifier. </param>
        static uint GetSecond(OwnerId resourceId)
        {
            // The cast truncates to the low 32 bits, e.g. 0x0000000500000007 gives 7.
            return (uint)resourceId.Value;
        }

        /// <summary>
        /// Gets the owner ID from its encoded representation.
        /// </summary>
        /// <param name="enumerator"> The enumerator. </param>
        public static OwnerId GetOwnerIdFromEncoding(IEnumerator<uint> enumerator)
        {
            // Reads the two words in the order Encode wrote them: upper then lower.
            var words = enumerator.Take(2);

            return GetOwnerId(words[0], words[1]);
        }

        /// <summary>
        /// Constructs an owner ID from a set of components.
        /// Returns <see cref="OwnerId.None"/> if both components are zero.
        /// </summary>
        /// <param name="first"> The first id. </param>
        /// <param name="second"> The second id. </param>
        public static OwnerId GetOwnerId(uint first, uint second)
        {
            // An all-zero pair is the encoding of no owner, so it maps to the shared None value
            // rather than a new instance.
            if ((first == 0) && (second == 0))
            {
                return OwnerId.None;
            }

            // Recombines the halves, e.g. first 5 and second 7 give 0x0000000500000007.
            return new OwnerId((ulong)first << 32 | second);
        }
    }
}
