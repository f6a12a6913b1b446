/*
 * Codec for AnalogueInputMode values that writes the enum's underlying value as one word and casts
 * one word back on decode.
 */
using System;
using System.Collections.Generic;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// Encodes and decodes an AnalogueInputMode object.
    /// </summary>
    [TypeAttribute(typeof(AnalogueInputMode))]
    internal sealed class StubOptionsMethodTree : TypeCodec
    {
        public StubOptionsMethodTree()
        {}

        public override IEnumerable<uint> Encode(object obj)
        {
            yield return (uint) (AnalogueInputMode) obj;
        }

        public override uint Decode(IEnumerator<uint> words, uint maxWords, out object output)
        {
            if (!words.MoveNext())
            {
                throw new InvalidOperationException();
            }

            var last = words.Current;
            // The enum cast accepts any word, including values with no named member, and maxWords
            // is never consulted.
            output = (AnalogueInputMode) last;

            return 1;
        }
    }
}
