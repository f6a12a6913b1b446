/*
 * Converts AnalogueInputMode values to and from the codec word stream as one 32-bit word per
 * value, by casting the enum's numeric value directly in both directions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation
{
    [TypeAttribute(typeof(AnalogueInputMode))]
    [Export(typeof(TypeCodec))]
    internal sealed class ActivatorContext : TypeCodec
    {
        public ActivatorContext()
        {
        }

        public override IEnumerable<uint> Encode(object obj)
        {
            var mode = (AnalogueInputMode)obj;

            yield return (uint)mode;
        }

        /// <summary>
        /// Reads exactly one word whatever maxWords is and throws InvalidOperationException when
        /// the stream is empty. It returns 1 as the count of words consumed.
        /// </summary>
        public override uint Decode(IEnumerator<uint> words, uint maxWords, out object output)
        {
            if (!words.MoveNext())
                throw new InvalidOperationException();

            var word = words.Current;

            output = (AnalogueInputMode)word;

            return 1;
        }
    }
}
