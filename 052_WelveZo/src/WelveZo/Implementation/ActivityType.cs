/*
 * Maps an int to a single word and back by reinterpreting its 32 bits, so -1 is sent as 0xFFFFFFFF
 * and is read back as -1.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation
{
    [TypeAttribute(typeof(int))]
    [Export(typeof(TypeCodec))]
    internal sealed class ActivityType : TypeCodec
    {
        public ActivityType()
        {
        }

        public override IEnumerable<uint> Encode(object obj)
        {
            var value = (int)obj;

            yield return (uint)value;
        }

        /// <summary>
        /// Consumes one word regardless of maxWords, throws InvalidOperationException on an empty
        /// stream, and reports 1 word read.
        /// </summary>
        public override uint Decode(IEnumerator<uint> words, uint maxWords, out object output)
        {
            if (!words.MoveNext())
                throw new InvalidOperationException();

            var word = words.Current;

            output = (int)word;

            return 1;
        }
    }
}
