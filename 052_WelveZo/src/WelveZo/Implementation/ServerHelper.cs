/*
 * Carries a float as its raw IEEE 754 bits in one word, so 1.0f travels as 0x3F800000 and comes
 * back bit for bit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation
{
    [TypeAttribute(typeof(float))]
    [Export(typeof(TypeCodec))]
    internal sealed class ServerHelper : TypeCodec
    {
        public ServerHelper()
        {
        }

        public override IEnumerable<uint> Encode(object obj)
        {
            var value = (float)obj;
            var bytes = BitConverter.GetBytes(value);
            // GetBytes and ToUInt32 use the same machine byte order, so the word equals the
            // float's bit pattern whatever that order is.
            var word = BitConverter.ToUInt32(bytes, 0);

            yield return word;
        }

        /// <summary>
        /// Reads one word regardless of maxWords, throws on an empty stream, and reports 1 word
        /// consumed.
        /// </summary>
        public override uint Decode(IEnumerator<uint> words, uint maxWords, out object output)
        {
            if (!words.MoveNext())
                throw new InvalidOperationException();

            var word = words.Current;
            var bytes = BitConverter.GetBytes(word);

            output = BitConverter.ToSingle(bytes, 0);

            return 1;
        }
    }
}
