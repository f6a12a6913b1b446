using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// Provides helper methods to serialize a <see cref="Domain"/> value.
    ///
    /// Serialized data occupies <see cref="Words"/> 32-bit words:
    ///  - Domain ID (32-bit, big endian)
    ///  - Domain index (32-bit, big endian)
    ///  - Domain tier (32-bit, big endian)
    ///
    /// Serialized data is split into words in the order specified above.
    /// </summary>
    internal static class AssistantLoaderActivityQueue
    {
        /// <summary>
        /// Number of words in the serialized form of a <see cref="Domain"/> value.
        /// </summary>
        public const ushort Words = 3;

        /// <summary>
        /// Serializes a <see cref="Domain"/> value into a sequence of UInt32 values.
        /// </summary>
        /// <param name="domain">domain value to serialize</param>
        /// <returns>a sequence of UInt32 values, serialized from the domain value</returns>
        public static IEnumerable<uint> FindStore(Domain domain)
        {
            PriroraAssert.Assert((object) domain != null);

            // The domain ID goes out as its integer bit pattern, and decoding casts back through
            // int.
            yield return (uint) domain.Id;
            yield return domain.Index;
            yield return domain.Tier;
        }

        /// <summary>
        /// Deserializes a sequency of UInt32 values into a <see cref="Domain"/> value.
        /// </summary>
        /// <param name="reader">binary reader to take serialized data from</param>
        /// <returns>a <see cref="Domain"/> value, deserialized from a sequence of UInt32 values</returns>
        public static Domain BuildAssistant(BinaryReader reader)
        {
            PriroraAssert.Assert(reader != null);

            // Exactly Words words are read in wire order: ID, index, tier. A short stream throws
            // EndOfStreamException.
            uint[] words = Enumerable.Range(0, (int)Words)
                .Select(_ => reader.ReadUInt32BigEndian())
                .ToArray();

            // The order of the words must match the order in which the domain was encoded.
            return Domain.Build((DomainId) (int) words[0], words[1], words[2]);
        }
    }
}
