/*
 * Encodes a byte array as one word per byte and decodes up to maxWords words back into bytes,
 * stopping early if the stream ends.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation
{
    [TypeAttribute(typeof (byte[]), false)]
    [Export(typeof (TypeCodec))]
    internal sealed class ByteArrayCodec : TypeCodec
    {
        public override IEnumerable<uint> Encode(object obj)
        {
            var bytes = obj as byte[];
            // A non-byte[] argument makes bytes null, and Select then throws
            // ArgumentNullException.
            return bytes.Select(value => (uint) value);
        }

        public override uint Decode(
            IEnumerator<uint> words,
            uint maxWords,
            out object output
        )
        {
            var data = new List<byte>();
            // The limit is tested before MoveNext, so the enumerator is never moved past maxWords.
            // With maxWords 3 and five words available, three are read and the fourth stays
            // unread. A maxWords of 0 gives an empty array.
            for (uint wordsRead = 0; wordsRead++ < maxWords && words.MoveNext();)
            {
                // The cast keeps only the low 8 bits of each word, so 0x1FF becomes 0xFF.
                data.Add((byte) words.Current);
            }
            output = data.ToArray();
            return (uint) data.Count;
        }
    }
}
