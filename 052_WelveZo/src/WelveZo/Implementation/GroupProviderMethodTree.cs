/*
 * Codec for byte arrays that widens each byte into its own word on encode, and on decode narrows
 * words back to bytes while reading no more than maxWords words.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// Handles Encode/Decode
    /// </summary>
    [TypeAttribute(typeof(byte[]))]
    internal sealed class GroupProviderMethodTree : TypeCodec
    {
        public GroupProviderMethodTree()
        {}

        /// <summary>
        /// Encodes each byte of obj as a single word.
        /// </summary>
        public override IEnumerable<uint> Encode(object obj)
        {
            return (obj as byte[]).Select(value => (uint)value);
        }


        public override uint Decode(IEnumerator<uint> words, uint maxWords, out object output)
        {
            List<byte> bytes = new List<byte>();

            uint position = 0;
            // The post-increment compares before counting up, so with maxWords 3 at most three
            // words are read; if the stream ends first, the array is shorter.
            while (position++ < maxWords && words.MoveNext())
            {
                bytes.Add((byte) words.Current);
            }

            output = bytes.ToArray();

            return (uint)bytes.Count;
        }
    }
}
