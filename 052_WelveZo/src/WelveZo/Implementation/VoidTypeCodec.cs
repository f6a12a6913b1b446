using System;
using System.Collections.Generic;
using System.IO;
using PRIRORA.WelveZo;
using PRIRORA.UtilsLib;
using Streaming = PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation
{
    [Type(typeof(void))]
    sealed class VoidTypeCodec : Streaming.TypeCodec
    {
        /// <summary>
        /// Writes a single zero word as a placeholder.
        /// </summary>
        public override IEnumerable<uint> Encode(object obj)
        {
			yield return 0;
        }

        /// <summary>
        /// Reads and drops the one zero word that Encode writes.
        /// </summary>
        public override object Decode(BinaryReader reader, uint maxWords)
		{
			reader.ReadUInt32BigEndian();
			return 0;
		}
    }
}
