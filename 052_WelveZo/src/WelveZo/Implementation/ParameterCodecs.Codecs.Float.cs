/*
 * Carries a float as one word holding its raw IEEE 754 bits. Both directions go through
 * BitConverter with the same machine byte order, so a value such as 1.0f round-trips exactly as
 * 0x3F800000.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation
{
    [TypeAttribute(typeof (float), false)]
    [Export(typeof (TypeCodec))]
    internal sealed class FloatCodec : TypeCodec
    {
        public override IEnumerable<uint> Encode(object obj)
        {
            var encoded = BitConverter.GetBytes((float) obj);
            yield return BitConverter.ToUInt32(encoded, 0);
        }

        public override uint Decode(
            IEnumerator<uint> words,
            uint maxWords,
            out object output
        )
        {
            if (!words.MoveNext())
            {
                throw new InvalidOperationException();
            }
            var message = words.Current;
            // Decoding ignores maxWords, reads exactly one word and throws
            // InvalidOperationException if none is left.
            var buffer = BitConverter.GetBytes(message);
            output = BitConverter.ToSingle(buffer, 0);
            return 1;
        }
    }
}
