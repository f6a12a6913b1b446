/*
 * Encodes a Single as one word holding its IEEE 754 bit pattern and decodes one word back the same
 * way, always reporting one word consumed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.WelveZo.Implementation.Streaming;


namespace PRIRORA.WelveZo.Implementation
{
    [Export(typeof(TypeCodec))]
    [Type(typeof(Single), false)]
    internal sealed class SingleCodec : TypeCodec
    {
        public override IEnumerable<UInt32> Encode(object obj)
        {
            var s = (Single)obj;

            var bytes = BitConverter.GetBytes(s);
            // GetBytes and ToUInt32 use the same machine byte order, so the word equals the
            // float's raw bits; 1.0f gives 0x3F800000.
            UInt32 word = BitConverter.ToUInt32(bytes, 0);

            yield return word;
        }

        public override UInt32 Decode(IEnumerator<UInt32> words, UInt32 maxWords, out Object output)
        {
            if (!words.MoveNext())
                throw new InvalidOperationException();

            var word = words.Current;
            // The reverse conversion rebuilds the same bytes, so any bit pattern, including NaN
            // payloads, passes through unchanged.
            var bytes = BitConverter.GetBytes(word);

            output = BitConverter.ToSingle(bytes, 0);
            return 1;
        }
    }
}
