/*
 * Encodes a byte array as one word per byte, each holding the byte value, and decodes up to a word
 * limit back into bytes.
 */
using System.Collections.Generic;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;
using System.Linq;

namespace PRIRORA.WelveZo.Implementation
{
    [TypeAttribute(typeof(byte[]))]
    internal sealed class ByteArrayCodec : TypeCodec
    {
        public ByteArrayCodec()
        {
        }

        public override IEnumerable<uint> Encode(object obj)
        {
            return (obj as byte[]).Select(value => (uint)value);
        }

        public override uint Decode(IEnumerator<uint> words, uint maxWords, out object output)
        {
            List<byte> bytes = new List<byte>();
            uint count = 0u;
            // count is checked before MoveNext, so at most maxWords words are read; a stream that
            // ends early gives a shorter array, and each word is cut to its low byte, so 0x1FF
            // becomes 0xFF.
            while (count++ < maxWords && words.MoveNext())
            {
                bytes.Add((byte)words.Current);
            }
            output = bytes.ToArray();
            return (uint)bytes.Count;
        }
    }
}
