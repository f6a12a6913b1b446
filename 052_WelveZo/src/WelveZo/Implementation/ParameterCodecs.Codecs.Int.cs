/*
 * Stores an int as one word by reinterpreting its bits. Decoding reads one word back, ignores
 * maxWords and throws InvalidOperationException on an empty stream.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation
{
    [TypeAttribute(typeof (int), false)]
    [Export(typeof (TypeCodec))]
    internal sealed class IntCodec : TypeCodec
    {
        public override IEnumerable<uint> Encode(object obj)
        {
            // In the default unchecked context, -1 encodes as 0xFFFFFFFF, and the cast on decode
            // turns it back into -1.
            yield return (uint) ((int) obj);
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
            output = (int) words.Current;
            return 1;
        }
    }
}
