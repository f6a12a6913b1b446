/*
 * Encodes a float as one word carrying its bit pattern and decodes one word back to a float,
 * throwing InvalidOperationException when no word remains.
 */
using System.Collections.Generic;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;
using System;

namespace PRIRORA.WelveZo.Implementation
{
    [TypeAttribute(typeof(float))]
    internal sealed class SingleCodec : TypeCodec
    {
        public SingleCodec()
        {
        }

        public override IEnumerable<uint> Encode(object obj)
        {
            // Both directions go through BitConverter with the same machine byte order, so the
            // bits round-trip unchanged; 1.0f encodes as 0x3F800000.
            byte[] bytes = BitConverter.GetBytes((float)obj);
            yield return BitConverter.ToUInt32(bytes, 0);
        }

        public override uint Decode(IEnumerator<uint> words, uint maxWords, out object output)
        {
            if (!words.MoveNext())
            {
                throw new InvalidOperationException();
            }
            uint word = words.Current;
            byte[] bytes = BitConverter.GetBytes(word);
            output = BitConverter.ToSingle(bytes, 0);
            return 1u;
        }
    }
}
