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
    /// Provides helper methods to serialize a <see cref="OwnerName"/> value.
    ///
    /// Serialized data occupies <see cref="Words"/> 32-bit words:
    ///  - Owner name ASCII bytes (32 bytes, split into 32-bit pieces, big endian)
    /// </summary>
    internal static class DriveAttributeActivityQueue
    {
        /// <summary>
        /// Number of words in the serialized form of an <see cref="OwnerName"/> value.
        /// </summary>
        public const ushort Words = 8;

        /// <summary>
        /// Serializes an <see cref="OwnerName"/> value into a sequence of UInt32 values.
        /// </summary>
        /// <param name="name">owner name value to serialize</param>
        /// <returns>a sequence of UInt32 values, serialized from the owner name value</returns>
        public static IEnumerable<uint> FindStore(OwnerName name)
        {
            PriroraAssert.Assert((object) name != null);

            // Exactly 8 words are produced from bytes 0 to 31. AsciiBytes must hold at least 32
            // bytes, or Array.Copy throws.
            return Enumerable.Range(0, Words).Select(i =>
            {
                byte[] bytes = new byte[4];
                Array.Copy(name.AsciiBytes, i * 4, bytes, 0, 4);
                // Reversing makes the first byte of each group the most significant. BitConverter
                // is little-endian on common platforms, so "ABCD" becomes 0x41424344.
                Array.Reverse(bytes);
                return BitConverter.ToUInt32(bytes, 0);
            });
        }

        /// <summary>
        /// Deserializes a sequence of UInt32 values into an <see cref="OwnerName"/> value.
        /// </summary>
        /// <param name="reader">binary reader to take serialized data from</param>
        /// <param name="bytes">bytes belonging to the returned name, if any can be parsed</param>
        /// <returns>an <see cref="OwnerName"/> value, deserialized from a sequence of UInt32 values,
        /// <c>null</c> if deserialization failed</returns>
        public static OwnerName BuildAssistant(BinaryReader reader, out byte[] bytes)
        {
            PriroraAssert.Assert(reader != null);

            // Each word is turned back into bytes in reversed order, which restores the original
            // sequence of the 32 bytes. The out array is filled even when validation then fails.
            bytes = Enumerable.Range(0, Words)
                .SelectMany(_ => BitConverter.GetBytes(reader.ReadUInt32BigEndian()).Reverse())
                .ToArray();

            // A null return signals an invalid name instead of throwing. Callers must check for
            // null.
            return OwnerName.BytesDefineValidName(bytes)
                ? new OwnerName(bytes)
                : null;
        }
    }
}
