/*
 * Maps Boolean values to one word each, true as 1 and false as 0, and decodes one word back,
 * always reporting one word consumed whatever its value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation
{
    [Export(typeof(TypeCodec))]
    [Type(typeof(Boolean), false)]
    internal sealed class BooleanCodec : TypeCodec
    {
        public override IEnumerable<uint> Encode(object obj)
        {
            yield return (uint)((Boolean)obj ? 1 : 0);
        }

        public override uint Decode(IEnumerator<uint> words, uint maxWords, out object output)
        {
            if (!words.MoveNext())
                throw new InvalidOperationException();

            var word = words.Current;
            output = ToBoolean(word);
            return 1;
        }

        /// <summary>
        /// Only 0 and 1 are recognised; any other word, for example 2, gives null, so Decode then
        /// hands out a null output while still counting one word as read.
        /// </summary>
        private static Object ToBoolean(uint word)
        {
            switch (word)
            {
                case 0:
                    return false;
                case 1:
                    return true;
                default:
                    return null;
            }
        }
    }
}
