using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation {
    [Export(typeof(TypeCodec))]
    [PRIRORA.WelveZo.Type(typeof(UInt32), false)]
    sealed class OptionsStream : TypeCodec {
        public override IEnumerable<UInt32> Encode(object obj) {
            // A boxed UInt32 is unboxed directly; a boxed int is unboxed and then cast.
            // Negative ints wrap, so -1 becomes 4294967295.
            yield return obj is UInt32 ? (UInt32)obj : (UInt32)(int)obj;
        }

        public override UInt32 Decode(IEnumerator<UInt32> words, UInt32 maxWords, out object output) {
            // maxWords is not checked; one word is always consumed.
            if (!words.MoveNext()) throw new InvalidOperationException();

            var result = words.Current;
            output = result;

            // Number of words consumed from the enumerator.
            return 1;
        }
    }
}
