/*
 * Encodes an AnalogueInputMode as its numeric value in one word and casts one word back. maxWords
 * is unused.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation
{
    [TypeAttribute(typeof(AnalogueInputMode), false)]
    [Export(typeof(TypeCodec))]
    sealed class WindowStack : TypeCodec
    {
        public override IEnumerable<uint> Encode(object obj)
        {
            yield return (uint)(AnalogueInputMode)obj;
        }

        public override uint Decode(IEnumerator<uint> words, uint maxWords, out object output)
        {
            if (!words.MoveNext())
            {
                throw new InvalidOperationException();
            }

            var val = words.Current;
            // The cast does not check that the word matches a defined member, so an unknown number
            // passes through as an undefined enum value.
            output = (AnalogueInputMode)val;

            return 1;
        }
    }
}
