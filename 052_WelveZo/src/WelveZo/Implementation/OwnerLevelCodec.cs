/*
 * Writes an owner level as one 32-bit word and reads it back with a big-endian read, with no
 * conversion either way.
 */
using System.Collections.Generic;
using System.IO;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
	internal static class OwnerLevelCodec
	{
		public const ushort SizeInWords = 1;
		
		public static IEnumerable<uint> Encode(uint level)
		{
			yield return (uint)level;
		}

		public static uint Decode(BinaryReader reader)
		{
            PriroraAssert.Assert(reader != null);
			return BinaryReaderHelpers.ReadUInt32BigEndian(reader);
		}
	}
}
