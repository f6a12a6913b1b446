/*
 * Encodes a Boolean as one word, 1 for true and 0 for false, and decodes one word back. maxWords
 * is not used.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation
{
    [TypeAttribute(typeof(Boolean), false)]
    [Export(typeof(TypeCodec))]
    sealed class EditorSettings : TypeCodec
    {
        public override IEnumerable<uint> Encode(object obj)
        {
            yield return (uint)((bool)obj ? 1 : 0);
        }

        public override uint Decode(IEnumerator<uint> words, uint maxWords, out object output)
        {
            if (!words.MoveNext())
            {
                // When the enumerator is exhausted, decoding throws instead of producing a value.
                throw new InvalidOperationException();
            }

            var value = words.Current;
            output = DecodeBool(value);

            return 1;
        }

        static object DecodeBool(uint value)
        {
            switch (value)
            {
                case 0:
                    return false;
                case 1:
                    return true;
            }
            // Any word other than 0 or 1 yields null rather than a Boolean, while Decode still
            // reports one word consumed.
            return null;
        }
    }
}
