/*
 * Codec for bool values that writes true as word 1 and false as word 0, and that reads back
 * exactly one word per value.
 */
using System;
using System.Collections.Generic;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// Handles conversion of bool values to and from word streams.
    /// </summary>
    [TypeAttribute(typeof(bool))]
    internal sealed class LineHelperMethodTree : TypeCodec
    {
        public LineHelperMethodTree()
        {}

        /// <summary>
        /// Encodes obj as a single word.
        /// </summary>
        public override IEnumerable<uint> Encode(object obj)
        {
            yield return (uint)((bool) obj ? 1 : 0);
        }

        public override uint Decode(IEnumerator<uint> words, uint maxWords, out object output)
        {
            // Decode ignores maxWords and throws InvalidOperationException when no word is
            // available.
            if (!words.MoveNext())
            {
                throw new InvalidOperationException();
            }

            var last = words.Current;
            output = DecodeValue(last);

            return 1; 
        }

        private static object DecodeValue(uint word)
        {
            switch (word)
            {
                case 0: return false;
                case 1: return true;
            }
            // Any word other than 0 or 1 decodes to null instead of a bool, while Decode still
            // reports one consumed word.
            return null;
        }
    }
}
