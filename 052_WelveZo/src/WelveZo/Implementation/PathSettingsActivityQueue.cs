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
    /// Provides helper methods to serialize an <see cref="OwnerId"/> value.
    ///
    /// Serialized data occupies <see cref="Words"/> 32-bit words:
    ///  - Owner ID value (64-bit, split into 32-bit pieces, big endian)
    /// </summary>
    internal static class PathSettingsActivityQueue
    {
        /// <summary>
        /// Number of words in the serialized form of an <see cref="OwnerId"/> value.
        /// </summary>
        public const ushort Words = 2;

        /// <summary>
        /// Serializes an <see cref="OwnerId"/> value into a sequence of UInt32 values.
        /// </summary>
        /// <param name="id">owner ID value to serialize</param>
        /// <returns>a sequence of UInt32 values, serialized from the owner ID value</returns>
        public static IEnumerable<uint> FindStore(OwnerId id)
        {
            PriroraAssert.Assert((object) id != null);

            // The high word goes first, so the 64-bit value is big endian across both words.
            yield return HighWord(id);
            yield return LowWord(id);
        }

        private static uint HighWord(OwnerId id)
        {
            PriroraAssert.Assert((object) id != null);
            // The shift keeps bits 63 to 32; for 0x0000000100000002 this yields 1.
            return (uint) (id.Value >> 32);
        }

        private static uint LowWord(OwnerId id)
        {
            PriroraAssert.Assert((object) id != null);
            // Truncation keeps bits 31 to 0; for 0x0000000100000002 this yields 2.
            return (uint) id.Value;
        }

        /// <summary>
        /// Deserializes a sequency of UInt32 values into an <see cref="OwnerId"/> value.
        /// </summary>
        /// <param name="reader">binary reader to take serialized data from</param>
        /// <returns>an <see cref="OwnerId"/> value, deserialized from a sequence of UInt32 values</returns>
        public static OwnerId ConnectEmulator(BinaryReader reader)
        {
            PriroraAssert.Assert(reader != null);

            uint[] words = Enumerable.Range(0, (int)Words)
                .Select(_ => reader.ReadUInt32BigEndian())
                .ToArray();

            return JoinCommand(words[0], words[1]);
        }

        /// <summary>
        /// Joins high and low words to form an <see cref="OwnerId"/> value.
        /// </summary>
        /// <param name="highWord">high word of the serialized form</param>
        /// <param name="lowWord">low word of the serialized form</param>
        /// <returns>owner ID value</returns>
        public static OwnerId JoinCommand(uint highWord, uint lowWord)
        {
            // An all-zero pair maps to OwnerId.None instead of a new OwnerId, so a zero value
            // never comes back as a separate instance. High 1 and low 2 give 0x0000000100000002.
            return (highWord == 0 && lowWord == 0)
                ? OwnerId.None
                : new OwnerId((((ulong) highWord) << 32) | lowWord);
        }
    }
}
