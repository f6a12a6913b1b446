/*
 * Abstract TypeCodec whose Encode yields an empty word sequence for any object passed in.
 */
using System.Collections.Generic;
using PRIRORA.WelveZo.Implementation.Streaming;


namespace PRIRORA.WelveZo.Implementation
{
    internal abstract class BitmapTable
      : TypeCodec
    {
        protected BitmapTable() { }


        public override IEnumerable<uint> Encode(object obj)
        {
            yield break;
        }
    }
}
