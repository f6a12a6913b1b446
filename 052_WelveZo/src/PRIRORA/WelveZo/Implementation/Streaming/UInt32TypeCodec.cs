using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation.Streaming
{
    /// <summary>
    /// Encodes and decodes a <see cref="uint"/>.
    /// </summary>
    [Export(typeof(TypeCodec))]
    [TypeAttribute(typeof(System.UInt32))]
    internal sealed class UInt32TypeCodec : TypeCodec
    {
        /// <summary>
        /// A boxed uint is taken as is; any other value is unboxed as int.
        /// Negative ints keep their bit pattern, so -1 becomes 0xFFFFFFFF.
        /// </summary>
        public override IEnumerable<System.UInt32> Encode(object obj)
        {
            // No conversion here - like retrieving the data as an
            // int, whereas in C++ we'd retrieve it as a byte array.
            yield return obj is System.UInt32 u ? u : (System.UInt32)(int)obj;
        }

        public override uint Decode(IEnumerator<System.UInt32> words, uint maxWords, out object output)
        {
            // One word is always consumed; an exhausted stream throws.
            if (!words.MoveNext())
            {
                throw new InvalidOperationException();
            }

            var code = words.Current;

            output = code;
            // Reports one word consumed.
            return 1;
        }
    }
}
