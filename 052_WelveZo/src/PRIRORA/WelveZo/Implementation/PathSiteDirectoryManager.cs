using System;
using System.Collections.Generic;
using System.IO;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// Codec for the empty type: writes one filler word and reads it back.
    /// </summary>
    [Type(typeof(void))]
    internal sealed class PathSiteDirectoryManager : TypeCodec
    {
        public PathSiteDirectoryManager()
        {

        }

        public override IEnumerable<UInt32> Encode(object obj)
        {
            // One word is still emitted so the value occupies a slot in the stream.
            yield return 0; //placeholder
        }

        public override object Decode(BinaryReader reader, UInt32 maxWords)
        {
            // The one filler word that Encode writes is read and dropped.
            reader.ReadUInt32();
            return 0; //void
        }
    }
}
