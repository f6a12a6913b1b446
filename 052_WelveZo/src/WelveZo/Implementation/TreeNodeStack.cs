/*
 * Encodes a Single as one word holding its raw bits and decodes one word back the same way, so a
 * value round-trips bit for bit. maxWords is unused.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation
{
    [TypeAttribute(typeof(Single), false)]
    [Export(typeof(TypeCodec))]
    sealed class TreeNodeStack : TypeCodec
    {
        public override IEnumerable<UInt32> Encode(Object obj)
        {
            var val = (float)obj;
            var valBytes = BitConverter.GetBytes(val);
            // Going through bytes reinterprets the bits rather than converting the number, so 1.0f
            // is written as 0x3F800000, not as 1.
            var valUInt = BitConverter.ToUInt32(valBytes, 0);
            yield return valUInt;
        }

        public override UInt32 Decode(IEnumerator<UInt32> words, UInt32 maxWords, out Object output)
        {
            if (!words.MoveNext())
            {
                // Exactly one word is consumed, and an exhausted enumerator throws.
                throw new InvalidOperationException();
            }

            var val = words.Current;
            var valBytes = BitConverter.GetBytes(val);
            output = BitConverter.ToSingle(valBytes, 0);

            return 1;
        }
    }
}
