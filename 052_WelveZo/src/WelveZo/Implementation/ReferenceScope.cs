/*
 * Encodes a byte array as one word per byte and decodes up to maxWords words back into a byte
 * array. Decode returns how many words it read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation
{
    [TypeAttribute(typeof(Byte[]), false)]
    [Export(typeof(TypeCodec))]
    sealed class ReferenceScope : TypeCodec
    {
        public override IEnumerable<UInt32> Encode(Object obj)
        {
            var val = obj as Byte[];
            return val.Select(ToWord);
        }

        public override UInt32 Decode(IEnumerator<UInt32> words, UInt32 maxWords, out Object output)
        {
            var result = new List<Byte>();
            uint count = 0;

            // The count is checked before MoveNext, so at most maxWords words are taken from the
            // enumerator. Running out earlier simply gives a shorter array.
            while (count++ < maxWords && words.MoveNext())
            {
                // Only the low 8 bits of each word survive the cast, so 0x1FF becomes 0xFF.
                result.Add((byte)words.Current);
            }

            output = result.ToArray();

            return (uint)result.Count;
        }

        static uint ToWord(Byte value)
        {
            return value;
        }
    }
}
