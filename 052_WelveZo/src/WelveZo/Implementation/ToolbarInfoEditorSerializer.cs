/*
 * Stands for the void type on the wire as a single zero word, so the stream layout keeps one word
 * per value.
 */
using System;
using System.Collections.Generic;
using System.IO;

using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    [Type(typeof(void))]
    internal sealed class ToolbarInfoEditorSerializer : TypeCodec
    {
        public ToolbarInfoEditorSerializer() { }

        /// <summary>
        /// Writes zero whatever obj is, and obj is never examined.
        /// </summary>
        public override IEnumerable<uint> Encode(object obj) { yield return 0; }

        /// <summary>
        /// Reads and drops the one zero word that Encode writes.
        /// </summary>
        public override object Decode(BinaryReader reader, uint maxWords) { reader.ReadUInt32BigEndian(); return 0; }
    }
}
