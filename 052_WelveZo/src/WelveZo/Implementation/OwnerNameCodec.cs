/*
 * Converts an owner name to and from eight 32-bit words, packing its bytes four to a word with the
 * first byte in the most significant position.
 */
namespace PRIRORA.WelveZo.Implementation {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using PRIRORA.WelveZo.Ownership;
    using PRIRORA.UtilsLib;
    
    
    internal static class OwnerNameCodec {
        
        public const ushort WordCount = 8;

        /// <summary>
        /// Converts an <see cref="OwnerName"/> to its encoded words.
        /// </summary>
        public static IEnumerable<uint> Encode(OwnerName name) {
            PriroraAssert.Assert(name != null);
            // Select is deferred, so the name's bytes are read only when the result is enumerated.
            // AsciiBytes needs at least 32 bytes, or Array.Copy throws.
            return Enumerable.Range(0, WordCount).Select(index => ReadWord(name, index));
        }
        
        /// <summary>
        /// Tries to decode the next <see cref="OwnerName"/> encoded in this stream.
        /// </summary>
        public static OwnerName Decode(BinaryReader reader, out byte[] nameBytes) {
            PriroraAssert.Assert(reader != null);
            // All 32 bytes are read before validation, so the reader ends past the name even when
            // null is returned, and the raw bytes still reach the caller.
            nameBytes = Enumerable.Range(0, 8).SelectMany(index => ReadWordBytes(reader)).ToArray();
            if ((OwnerName.BytesDefineValidName(nameBytes) == false)) {
                return null;
            }
            return new OwnerName(nameBytes);
        }
        
        private static uint ReadWord(OwnerName name, int index) {
            byte[] word = new byte[4];
            Array.Copy(name.AsciiBytes, (index * 4), word, 0, 4);
            // On a little-endian host the reversal turns bytes [a, b, c, d] into the word a<<24 |
            // b<<16 | c<<8 | d. ReadWordBytes reverses this when reading.
            Array.Reverse(word);
            return BitConverter.ToUInt32(word, 0);
        }
        
        private static IEnumerable<byte> ReadWordBytes(BinaryReader reader) {
            return BitConverter.GetBytes(BinaryReaderHelpers.ReadUInt32BigEndian(reader)).Reverse();
        }
    }
}
