using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation.Streaming
{
    /// <summary>
    /// Encodes or decodes a parameter that carries no value.
    /// </summary>
    [Export(typeof(TypeCodec))]
    [TypeAttribute(typeof(void))]
    internal sealed class VoidTypeCodec : TypeCodec
    {
        public override IEnumerable<UInt32> Encode(object obj)
        {
            // Still writes one zero word on encode, so the stream is never empty.
            yield return 0;
        }

        public override uint Decode(IEnumerator<UInt32> words, uint maxWords, out object output)
        {
            output = 0;
            // Reads the one word that encode wrote and reports it; output is a boxed int 0.
            words.MoveNext();
            return 1;
        }
    }
}
