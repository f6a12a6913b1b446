/*
 * Converts int values to and from single 32-bit words by reinterpreting bits, so negatives
 * round-trip: -1 encodes as 0xFFFFFFFF and decodes back to -1.
 */
namespace PRIRORA.WelveZo.Implementation
{
    using System;
    using System.Collections.Generic;

    using PRIRORA.WelveZo;
    using PRIRORA.WelveZo.Implementation.Streaming;

    /// <summary>
    /// Codec for parameter values that are 32-bit integers.
    /// </summary>
    [Type(typeof(int))]
    sealed class StubFactory : TypeCodec
    {
        public StubFactory()
        {
        }

        public override IEnumerable<uint> Encode(object obj)
        {
            // Unboxing throws if obj is not a boxed int.
            yield return unchecked((uint)(int)obj);
        }

        public override uint Decode(IEnumerator<uint> words, uint maxWords, out object output)
        {
            // An empty enumerator throws; otherwise exactly one word is consumed and 1 is
            // returned.
            if (!words.MoveNext()) throw new InvalidOperationException();
            uint word = words.Current;
            output = unchecked((int)word);
            return 1;
        }
    }
}
