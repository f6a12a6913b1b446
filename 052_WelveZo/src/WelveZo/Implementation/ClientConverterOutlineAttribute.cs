/*
 * Converts a byte array to and from words, one 32-bit word per byte: Encode widens each byte to a
 * uint, and Decode narrows each word read back to a byte.
 */
namespace PRIRORA.WelveZo.Implementation
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using PRIRORA.WelveZo;
    using PRIRORA.WelveZo.Implementation.Streaming;
    using PRIRORA.UtilsLib;

    [TypeAttribute(typeof(byte[]))]

    internal sealed class ClientConverterOutlineAttribute : TypeCodec
    {
        public ClientConverterOutlineAttribute()
        {
        }

        public override IEnumerable<uint> Encode(object obj)
        {
            byte[] buffer = obj as byte[];
            PriroraAssert.Assert(buffer != null);
            return buffer.Select(value => (uint)value);
        }

        public override object Decode(BinaryReader reader, uint maxWords)
        {
            List<byte> buffer = new List<byte>();
            uint index = 0;
            // Stops after maxWords words or at end of stream, whichever comes first, so maxWords 0
            // gives an empty array.
            while ((index++ < maxWords) && (reader.BaseStream.Position < reader.BaseStream.Length))
            {
                // Only the low 8 bits survive, so 0x00000141 becomes 0x41.
                buffer.Add((byte)reader.ReadUInt32BigEndian());
            }

            return buffer.ToArray();
        }
    }
}
