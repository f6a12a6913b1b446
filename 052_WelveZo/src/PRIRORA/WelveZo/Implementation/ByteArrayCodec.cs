/*
 * Encodes a byte array as one word per byte, each word holding the byte in its low 8 bits, and
 * decodes up to maxWords words back into a byte array.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation
{
    [Export(typeof(TypeCodec))]
    [Type(typeof(byte[]), false)]
    internal sealed class ByteArrayCodec : TypeCodec
    {
        public override IEnumerable<uint> Encode(object obj)
        {
            var bytes = obj as byte[];

            var words = bytes.Select(b => (uint)b);
            return words;
        }

        public override uint Decode(IEnumerator<uint> words, uint maxWords, out object output)
        {
            var bytes = new List<byte>();

            uint count = 0;
            // count++ is tested before MoveNext, so at most maxWords words are consumed and
            // maxWords 0 reads nothing and gives an empty array; each word keeps only its low
            // byte.
            while (count++ < maxWords && words.MoveNext())
                bytes.Add((byte)words.Current);

            output = bytes.ToArray();
            // The returned count can be below maxWords when the enumerator ends early.
            return (uint)bytes.Count;
        }
    }
}
