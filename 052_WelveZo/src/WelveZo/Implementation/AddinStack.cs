/*
 * Carries a byte array as one word per byte: encoding widens each byte and decoding keeps only the
 * low 8 bits of each word.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation
{
    [TypeAttribute(typeof(byte[]))]
    [Export(typeof(TypeCodec))]
    internal sealed class AddinStack : TypeCodec
    {
        public AddinStack()
        {
        }

        public override IEnumerable<uint> Encode(object obj)
        {
            // A null or non-byte[] argument becomes null here, and Select then throws
            // ArgumentNullException.
            var bytes = obj as byte[];

            return bytes.Select(x => (uint)x);
        }

        public override uint Decode(IEnumerator<uint> words, uint maxWords, out object output)
        {
            var result = new List<byte>();
            var count = 0u;

            // The limit is tested before MoveNext, so no word past maxWords is consumed, and
            // maxWords 0 yields an empty array without reading.
            while (count++ < maxWords && words.MoveNext())
                result.Add((byte)words.Current);

            output = result.ToArray();

            return (uint)result.Count;
        }
    }
}
