/*
 * Base for type codecs whose encoding is always empty: Encode yields no words for any object, null
 * included.
 */
using System.Collections.Generic;
using PRIRORA.WelveZo.Implementation.Streaming;
using System.Diagnostics.Contracts;

namespace PRIRORA.WelveZo.Implementation
{
    internal abstract class PageDictionary : TypeCodec
    {
        protected PageDictionary()
        { }

        public override IEnumerable<uint> Encode(object obj)
        {
            yield break;
        }
    }
}
