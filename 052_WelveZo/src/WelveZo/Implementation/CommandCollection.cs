/*
 * Encodes an Int32 as one 32-bit word and decodes one word back into an Int32, for use as an
 * exported TypeCodec. maxWords is never consulted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation
{
    [TypeAttribute(typeof(Int32), false)]
    [Export(typeof(TypeCodec))]
    sealed class CommandCollection : TypeCodec
    {
        public override IEnumerable<UInt32> Encode(Object obj)
        {
            // The int-to-uint cast keeps the bit pattern, so -1 is written as 0xFFFFFFFF and, in
            // an unchecked context, decodes back to -1.
            yield return (uint)((int)obj);
        }

        public override uint Decode(IEnumerator<uint> words, uint maxWords, out object output)
        {
            if(!words.MoveNext())
            {
                // Decode always consumes exactly one word, and throws if none is left.
                throw new InvalidOperationException();
            }

            var val = words.Current;
            output = (int)val;

            return 1;
        }
    }
}
