/*
 * Encodes a byte array as one 32-bit word per byte. Decodes by reading big-endian words until the
 * word limit or the end of the stream, keeping the low byte of each word.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    [Type(typeof(byte[]))]
    internal sealed class CommandTypeEditorSerializer : TypeCodec
    {
        public override IEnumerable<uint> Encode(object obj)
        {
            byte[] array = obj as byte[];
            PriroraAssert.Assert(array != null);
            // Evaluated lazily; each word holds a value from 0 to 255, and an empty array yields
            // no words.
            return array.Select(b => (uint) b);
        }

        public override object Decode(BinaryReader reader, uint maxWords)
        {
            List<byte> byteList = new List<byte>();
            uint wordsRead = 0;
            // The post-increment counts a word before it is read, so at most maxWords words are
            // read; a maxWords of 0 gives an empty array.
            while (wordsRead++ < maxWords && reader.BaseStream.Position < reader.BaseStream.Length)
            {
                // The cast drops the upper 24 bits, so 0x00000141 becomes 0x41.
                byteList.Add((byte) BinaryReaderHelpers.ReadUInt32BigEndian(reader));
            }
            return byteList.ToArray();
        }
    }
}
