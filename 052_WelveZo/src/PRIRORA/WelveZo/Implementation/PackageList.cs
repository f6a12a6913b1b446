/*
 * A type codec for int values that writes each value as exactly one word and reads it back by
 * casting the word to int. Decode ignores maxWords. It throws InvalidOperationException when no
 * word is left and otherwise reports one consumed word.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.WelveZo.Implementation
{
    [Type(typeof(int))]
    internal sealed class PackageList : Streaming.TypeCodec
    {
        public PackageList() { }

        public override IEnumerable<UInt32> Encode(object obj)
        {
            yield return (UInt32)(int)obj;
        }

        public override UInt32 Decode(IEnumerator<UInt32> words,
                                      UInt32 maxWords,
                                      out object output)
        {
            if (!words.MoveNext())
            {
                throw new System.InvalidOperationException();
            }

            int enumValue = (int)words.Current;
            output = enumValue;

            return 1;
        }
    }
}
