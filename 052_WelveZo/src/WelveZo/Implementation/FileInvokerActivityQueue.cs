using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// Provides helper methods to serialize a <see cref="OwnerLevel"/> value.
    ///
    /// Serialized data consists of <see cref="Words"/> 32-bit words:
    ///  - Owner security level (32-bit, big endian)
    ///
    /// Serialized data is split into words in the order specified above.
    /// </summary>
    internal static class FileInvokerActivityQueue
    {
        /// <summary>
        /// Number of words in the serialized form of a <see cref="OwnerLevel"/> value.
        /// </summary>
        public const ushort Words = 1;

        /// <summary>
        /// Serializes an <see cref="OwnerLevel"/> value into a sequence of UInt32 values.
        /// </summary>
        /// <param name="level">owner level value to serialize</param>
        /// <returns>a sequence of UInt32 values, serialized from the owner level value</returns>
        public static IEnumerable<uint> FindStore(uint level)
        {
            // The level is written unchanged as one word, so any uint round-trips.
            yield return level;
        }

        /// <summary>
        /// Deserializes a sequence of UInt32 values into an <see cref="OwnerLevel"/> value.
        /// </summary>
        /// <param name="reader">binary reader to take serialized data from</param>
        /// <returns>an <see cref="OwnerLevel"/> value, deserialized from a sequence of UInt32 values</returns>
        public static uint BuildAssistant(BinaryReader reader)
        {
            PriroraAssert.Assert(reader != null);
            // One word is consumed with no range check; every uint is accepted as a level.
            return reader.ReadUInt32BigEndian();
        }
    }
}
