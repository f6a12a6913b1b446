/*
 * Encodes an AnalogueInputMode as one word holding its numeric value. Decoding reads exactly one
 * word back into the enum, ignores maxWords and throws InvalidOperationException when the stream
 * is empty.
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
    internal sealed class AnalogueInputModeCodec : TypeCodec
    {
        public override IEnumerable<uint> Encode(object obj)
        {
            yield return (uint) ((AnalogueInputMode) obj);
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
            // Any word value becomes an enum value, including values with no named member. Words
            // above int.MaxValue wrap to negative values in the default unchecked context.
            output = (AnalogueInputMode) (int) message;
            return 1;
        }
    }
}
