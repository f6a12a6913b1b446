/*
 * Sends a bool as the word 1 or 0 and reads it back. Any other word gives a null result instead of
 * an exception.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation
{
    [TypeAttribute(typeof(bool))]
    [Export(typeof(TypeCodec))]
    internal sealed class DockingPaneAttribute : TypeCodec
    {
        public DockingPaneAttribute()
        {
        }

        public override IEnumerable<uint> Encode(object obj)
        {
            var word = (bool)obj ? 1u : 0u;

            yield return word;
        }

        /// <summary>
        /// Always consumes one word and returns 1, even when the word is neither 0 nor 1, so
        /// callers must check output for null.
        /// </summary>
        public override uint Decode(IEnumerator<uint> words, uint maxWords, out object output)
        {
            if (!words.MoveNext())
                throw new InvalidOperationException();

            var word = words.Current;

            output = ToBoolean(word);

            return 1;
        }

        /// <summary>
        /// Only 0 and 1 map to booleans; a word such as 2 produces null.
        /// </summary>
        private static object ToBoolean(uint word)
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
