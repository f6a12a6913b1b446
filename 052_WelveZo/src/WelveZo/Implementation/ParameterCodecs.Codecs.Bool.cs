/*
 * Encodes a bool as one word, 1 for true and 0 for false. Decoding reads one word, ignores
 * maxWords and throws InvalidOperationException if no word is left.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation
{
    [TypeAttribute(typeof (bool), false)]
    [Export(typeof (TypeCodec))]
    internal sealed class BoolCodec : TypeCodec
    {
        public override IEnumerable<uint> Encode(object obj)
        {
            yield return (bool) obj ? 1u : 0u;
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
            output = DecodeMessage(message);
            return 1;
        }

        private static object DecodeMessage(uint message)
        {
            switch (message)
            {
                case 0:
                    return false;
                case 1:
                    return true;
                // Any word other than 0 or 1 boxes an empty bool? to null. The output is therefore
                // null rather than false, while one word is still reported as consumed.
                default:
                    return default(bool?);
            }
        }
    }
}
