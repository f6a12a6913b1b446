/*
 * Converts AnalogueInputMode values to and from single 32-bit words by casting the enum to and
 * from uint, so Decode always consumes and reports exactly one word.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation
{
    [Type(typeof(AnalogueInputMode), false)]
    [Export(typeof(TypeCodec))]
    internal sealed class AnalogueInputModeCodec : TypeCodec
    {
        public override IEnumerable<uint> Encode(object obj)
        {
            yield return (uint)(AnalogueInputMode)obj;
        }

        public override uint Decode(IEnumerator<uint> words, uint maxWords, out object output)
        {
            // An exhausted enumerator throws instead of producing a default mode, so a missing
            // value never decodes silently.
            if (!words.MoveNext())
                throw new InvalidOperationException();

            output = (AnalogueInputMode)words.Current;
            return 1;
        }
    }
}
