/*
 * Streams a uint as exactly one 32-bit word; Encode unboxes the object, so anything but a boxed
 * uint throws InvalidCastException, and Decode reads the word big-endian.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PRIRORA.WelveZo;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using Streaming = PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation
{
	[Type(typeof(uint))]
	sealed class UInt32TypeCodec : Streaming.TypeCodec
	{
		public override IEnumerable<uint> Encode(object obj)
		{
			yield return (uint)obj;
		}

        public override object Decode(BinaryReader reader, uint maxWords)
		{
			PriroraAssert.Assert(maxWords >= 1, "At least one word is required to decode UInt32");
			return BinaryReaderHelpers.ReadUInt32BigEndian(reader);
		}
    }
}
