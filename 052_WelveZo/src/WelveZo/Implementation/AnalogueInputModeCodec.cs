/*
 * Encodes an AnalogueInputMode as one word holding its numeric value and decodes it by casting the
 * next word back to the enum; the type attribute ties this codec to that enum.
 */
using System.Collections.Generic;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;
using System;

namespace PRIRORA.WelveZo.Implementation
{
    [TypeAttribute(typeof(AnalogueInputMode))]
    internal sealed class AnalogueInputModeCodec : TypeCodec
    {
        public AnalogueInputModeCodec()
        {
        }

        public override IEnumerable<uint> Encode(object obj)
        {
            AnalogueInputMode mode = (AnalogueInputMode)obj;
            yield return (uint)mode;
        }

        /// <summary>
        /// Any word value is cast as is, so a number with no named enum member still decodes;
        /// maxWords is not consulted, exactly one word is consumed, and an exhausted stream throws
        /// InvalidOperationException.
        /// </summary>
        public override uint Decode(IEnumerator<uint> words, uint maxWords, out object output)
        {
            if (!words.MoveNext())
            {
                throw new InvalidOperationException();
            }
            uint word = words.Current;
            output = (AnalogueInputMode)word;
            return 1u;
        }
    }
}
