/*
 * Encodes a bool as one word, 1 for true and 0 for false, and decodes one word back into a boxed
 * bool.
 */
using System.Collections.Generic;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;
using System;

namespace PRIRORA.WelveZo.Implementation
{
    [TypeAttribute(typeof(bool))]
    internal sealed class BooleanCodec : TypeCodec
    {
        public BooleanCodec()
        {
        }

        public override IEnumerable<uint> Encode(object obj)
        {
            yield return ((bool)obj ? 1u : 0u);
        }

        public override uint Decode(IEnumerator<uint> words, uint maxWords, out object output)
        {
            if (!words.MoveNext())
            {
                throw new InvalidOperationException();
            }
            uint word = words.Current;
            output = BooleanCodec.ToBoolean(word);
            return 1u;
        }

        /// <summary>
        /// Only 0 and 1 map to booleans; any other word, such as 2, yields null, so Decode hands
        /// back a null output instead of throwing while still reporting one word consumed.
        /// </summary>
        private static object ToBoolean(uint word)
        {
            switch (word)
            {
                case 0u:
                    return false;
                case 1u:
                    return true;
                default:
                    return null;
            }
        }
    }
}
