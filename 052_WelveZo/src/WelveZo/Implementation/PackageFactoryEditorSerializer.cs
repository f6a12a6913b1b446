/*
 * Encodes a uint as one word and decodes one big-endian word back into a uint.
 */
using System;
using System.Collections.Generic;
using System.IO;

using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    [Type(typeof(uint))]
    internal sealed class PackageFactoryEditorSerializer : TypeCodec
    {
        public PackageFactoryEditorSerializer() { }

        /// <summary>
        /// The cast unboxes, so a boxed non-uint throws InvalidCastException when the sequence is
        /// enumerated.
        /// </summary>
        public override IEnumerable<uint> Encode(object obj) { yield return (uint)obj; }

        public override object Decode(BinaryReader reader, uint maxWords)
        {
            PriroraAssert.Assert(maxWords >= 1, "At least one word is required to decode UInt32");
            return reader.ReadUInt32BigEndian();
        }
    }
}
